/*
 * Recolors a PenguinToggle's label and graphic from separate on and off colors and, in play mode,
 * plays the toggle sound, as its override of ToggleStyle's ApplyStyleInternal.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Styles
{
    /// <summary>
    /// Custom toggle style. Simple style that sets the graphic's colors
	/// on and off.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/Toggle Button style")]
    public class ToggleButtonStyle : ToggleStyle
    {
		public ColorReference InteractableColorsBackgroundOn;
		public ColorReference InteractableColorsBackgroundOff;

		public ColorReference InteractableColorsTextOn;
		public ColorReference InteractableColorsTextOff;

        protected override void ApplyStyleInternal(PenguinToggle toggle, bool instant)
        {
            if (toggle.isOn)
            {
				// Each color is applied only when both the target and its reference are set, so
				// leaving a reference empty keeps that element's current color.
				if (toggle.Label != null && InteractableColorsTextOn != null)
				{
					toggle.Label.color = InteractableColorsTextOn.Value;
				}

				if (toggle.Graphic != null && InteractableColorsBackgroundOn != null)
                {
                	toggle.Graphic.color = InteractableColorsBackgroundOn.Value;
				}
            }
            else
            {
				if (toggle.Label != null && InteractableColorsTextOff != null)
				{
					toggle.Label.color = InteractableColorsTextOff.Value;
				}

				if (toggle.Graphic != null && InteractableColorsBackgroundOff != null)
                {
                	toggle.Graphic.color = InteractableColorsBackgroundOff.Value;
				}
            }

            // With UseOnSoundOnly set, the off-state returns early and only the on-sound plays.
            if (toggle.UseSound && Application.isPlaying)
            {
                // PenguinToggle.Awake sets UseSound only after its first style application, so
                // that first pass through here makes no sound.
                if (toggle.UseOnSoundOnly && !toggle.isOn)
                {
                    return;
                }

                AudioManager.Instance.PlayAudio(toggle.isOn ? Sounds.Instance.ToggleOn : Sounds.Instance.ToggleOff);
            }
        }
    }
}
