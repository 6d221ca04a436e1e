/*
 * Colors a PenguinRadioButton for its on or off state and, in play mode, plays the toggle sound.
 * PenguinRadioButton calls it in Awake, on every value change and whenever its Style is set.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Styles
{
#pragma warning disable 618
    /// <summary>
    /// Custom radiobutton style. Simple style that sets the graphic's colors
	/// on and off.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/Radiobutton style")]
    public class RadioButtonStyle : ScriptableObject
    {
        public ColorReference ColorOn;
        public ColorReference ColorOff;

        public void ApplyStyle(PenguinRadioButton toggle, bool instant)
        {
            if (toggle.isOn)
            {
                toggle.Background.color = ColorOn.Value;
                toggle.Graphic.color = ColorOn.Value;
            }
            else
            {
                // The off state recolors only the background, and the graphic keeps whatever color
                // it last had.
                toggle.Background.color = ColorOff.Value;
            }

            // PenguinRadioButton.Awake applies the style before setting UseSound to true, so that
            // first call plays no sound.
            if (toggle.UseSound && Application.isPlaying)
            {
                if (toggle.UseOnSoundOnly && toggle.isOn)
                {
                    return;
                }

				AudioManager.Instance.PlayAudio(toggle.isOn ? Sounds.Instance.ToggleOn : Sounds.Instance.ToggleOff);
            }
        }
    }
#pragma warning restore 618
}
