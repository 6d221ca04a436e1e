/*
 * Data read by PenguinTextButton.SetStyle: the sliced background sprite, the font, the background
 * color block for the Button and the text color block for the label states.
 */
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Styles
{
    /// <summary>
    /// Custom style asset for PenguinTextButtons.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/Button style")]
    public class TextButtonStyle : ScriptableObject
    {
        public ColorBlockReference InteractableColorsBackground;
        public ColorBlockReference InteractableColorsText;

        public Sprite backgroundSprite;
		public TMP_FontAsset fontAsset;
    }
}
