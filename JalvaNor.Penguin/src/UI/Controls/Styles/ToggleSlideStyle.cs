using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using AudioManager = JalvaNor.Penguin.Source.Managers.AudioManager;
using Sounds = JalvaNor.Penguin.Audio.Sounds;

namespace JalvaNor.Penguin.UI.Controls.Styles
{
    /// <summary>
    /// Slides the knob to one side, moves the label into the opposite half, sets the background
    /// colour and plays a sound. Colour and label change at once; only the knob is tweened.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/Toggle Slide style")]
    public class ToggleSlideStyle : ToggleStyle
    {
        private const float transitionDuration = .4f;

        public string OnKey = "On";
        public string OffKey = "Off";

        public float borderOffset = 10f;

        public ColorBlockReference InteractableColors;

        public ColorReference BackgroundColorOn;
        public ColorReference BackgroundColorOff;
        
        protected override void ApplyStyleInternal(PenguinToggle toggle, bool instant)
        {
            // Set label
            RectTransform labelRect = toggle.Label.transform as RectTransform;
            // The knob is placed by making pivot, anchorMin and anchorMax one point, so it sits
            // flush with the left or right edge of the track.
            if (toggle.isOn)
            {
                toggle.Label.text = LanguageManager.Instance.GetLocalisedString(OnKey);
                toggle.Background.color = BackgroundColorOn.Value;

                // When on, switch to right and move out left.
                Vector2 anchorMin = new Vector2(0f, 0f);
                // The label fills the left half while on, so it never sits under the knob on the
                // right.
                Vector2 anchorMax = new Vector2(.5f, 1f);
                labelRect.anchorMin = anchorMin;
                labelRect.anchorMax = anchorMax;
                labelRect.pivot = new Vector2(0f, 0.5f);
                labelRect.anchoredPosition = new Vector2(borderOffset, 0f);
                // Negative width takes borderOffset off the half, so with 10 the label starts 10
                // in and loses 10 of width.
                labelRect.sizeDelta = new Vector2(-borderOffset, 0f);

                // Visual
                Vector2 pivot = new Vector2(1f, 0.5f);
                if (instant)
                {
                    toggle.Visual.pivot = pivot;
                    toggle.Visual.anchorMin = pivot;
                    toggle.Visual.anchorMax = pivot;
                }
                else
                {
                    // The three tweens share transitionDuration, so pivot and anchors stay equal
                    // all through the slide and the knob stays on the edge.
                    toggle.Visual.DOPivot(pivot, transitionDuration);
                    toggle.Visual.DOAnchorMin(pivot, transitionDuration);
                    toggle.Visual.DOAnchorMax(pivot, transitionDuration);
                }
            }
            else
            {
                toggle.Label.text = LanguageManager.Instance.GetLocalisedString(OffKey);
                toggle.Background.color = BackgroundColorOff.Value;

                // When off, switch to left and move out right.
                Vector2 anchorMin = new Vector2(.5f, 0f);
                // Mirror of the on case: the label fills the right half while the knob is on the
                // left.
                Vector2 anchorMax = new Vector2(1f, 1f);
                labelRect.anchorMin = anchorMin;
                labelRect.anchorMax = anchorMax;
                labelRect.pivot = new Vector2(1f, 0.5f);
                labelRect.anchoredPosition = new Vector2(-borderOffset, 0f);
                labelRect.sizeDelta = new Vector2(-borderOffset, 0f);

                Vector2 pivot = new Vector2(0f, 0.5f);
                if (instant)
                {
                    toggle.Visual.pivot = pivot;
                    toggle.Visual.anchorMin = pivot;
                    toggle.Visual.anchorMax = pivot;
                }
                else
                {
                    toggle.Visual.DOPivot(pivot, transitionDuration);
                    toggle.Visual.DOAnchorMin(pivot, transitionDuration);
                    toggle.Visual.DOAnchorMax(pivot, transitionDuration);
                }
            }

            // Toggle sound
            if (toggle.UseSound && Application.isPlaying)
            {
                // With UseOnSoundOnly set, turning off is silent and only turning on plays a
                // sound.
                if (toggle.UseOnSoundOnly && !toggle.isOn) return;
                
                AudioManager.Instance.PlayAudio(
                    toggle.isOn ? Sounds.Instance.ToggleOn : Sounds.Instance.ToggleOff);
            }
        }
    }
}
