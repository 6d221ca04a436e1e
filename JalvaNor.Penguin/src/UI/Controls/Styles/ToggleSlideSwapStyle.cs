using JalvaNor.Penguin.Audio;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using AudioManager = JalvaNor.Penguin.Source.Managers.AudioManager;
using Sounds = JalvaNor.Penguin.Audio.Sounds;

namespace JalvaNor.Penguin.UI.Controls.Styles
{
    /// <summary>
    /// Swaps sprites and colours for on and off and slides the knob, which is kept square at the
    /// toggle's height.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/Toggle Slide Image swap style")]
    public class ToggleSlideSwapStyle : ToggleStyle
    {
        private const float transitionDuration = .4f;

        [Header("On")]
        [SerializeField] private Sprite visualImageOn;
        [SerializeField] private ColorReference visualColorOn;
        [SerializeField] private Sprite backImageOn;
        [SerializeField] private ColorReference backColorOn;
        [SerializeField] [AudioString] private string onAudio;

        [Header("Off")]
        [SerializeField] private Sprite visualImageOff;
        [SerializeField] private ColorReference visualColorOff;
        [SerializeField] private Sprite backImageOff;
        [SerializeField] private ColorReference backColorOff;
        [SerializeField] [AudioString] private string offAudio;

        protected override void ApplyStyleInternal(PenguinToggle toggle, bool instant)
        {
            // This style has no text, so any label left by another style is cleared.
            toggle.Label.text = "";

            // Visual must carry an Image component or the colour and sprite steps below fail.
            Image visualImage = toggle.Visual.GetComponent<Image>();

            if (toggle.isOn)
            {
                Vector2 pivot = new Vector2(1f, 0.5f);
                if (instant)
                {
                    toggle.Visual.pivot = pivot;
                    toggle.Visual.anchorMin = new Vector2(1f, 0f);
                    toggle.Visual.anchorMax = new Vector2(1f, 1f);
                    // Width equals the toggle's height and zero height delta fills the track, so a
                    // toggle 60 high gets a 60 by 60 knob.
                    toggle.Visual.sizeDelta = new Vector2(((RectTransform)toggle.transform).rect.height, 0f);

                    toggle.Background.color = backColorOn;
                    visualImage.color = visualColorOn;
                }
                else
                {
                    toggle.Visual.DOPivot(pivot, transitionDuration);
                    toggle.Visual.DOAnchorMin(new Vector2(1f, 0f), transitionDuration);
                    toggle.Visual.DOAnchorMax(new Vector2(1f, 1f), transitionDuration);
                    toggle.Visual.DOSizeDelta(new Vector2(((RectTransform)toggle.transform).rect.height, 0f), transitionDuration);

                    // When animated, only colours fade; sprites below switch at once on either
                    // path.
                    toggle.Background.DOColor(backColorOn, transitionDuration);
                    visualImage.DOColor(visualColorOn, transitionDuration);
                }

                ((Image)toggle.Background).sprite = backImageOn;
                visualImage.sprite = visualImageOn;
            }
            else
            {
                Vector2 pivot = new Vector2(0f, 0.5f);
                if (instant)
                {
                    toggle.Visual.pivot = pivot;
                    toggle.Visual.anchorMin = new Vector2(0f, 0f);
                    toggle.Visual.anchorMax = new Vector2(0f, 1f);
                    toggle.Visual.sizeDelta = new Vector2(((RectTransform)toggle.transform).rect.height, 0f);

                    // Off mirrors on: anchors on the left edge, same square size.
                    toggle.Background.color = backColorOff;
                    visualImage.color = visualColorOff;
                }
                else
                {
                    toggle.Visual.DOPivot(pivot, transitionDuration);
                    toggle.Visual.DOAnchorMin(new Vector2(0f, 0f), transitionDuration);
                    toggle.Visual.DOAnchorMax(new Vector2(0f, 1f), transitionDuration);
                    toggle.Visual.DOSizeDelta(new Vector2(((RectTransform)toggle.transform).rect.height, 0f), transitionDuration);

                    toggle.Background.DOColor(backColorOff, transitionDuration);
                    visualImage.DOColor(visualColorOff, transitionDuration);
                }

                ((Image)toggle.Background).sprite = backImageOff;
                visualImage.sprite = visualImageOff;
            }

            // Toggle sound
            if (toggle.UseSound && Application.isPlaying)
            {
                // UseOnSoundOnly silences the switch to off.
                if (toggle.UseOnSoundOnly && !toggle.isOn) return;
                
                // onAudio and offAudio are resolved by name through Sounds at play time.
                AudioManager.Instance.PlayAudio(
                toggle.isOn ? Sounds.Instance.GetAudio(onAudio) : Sounds.Instance.GetAudio(offAudio));
            }
        }
    }
}
