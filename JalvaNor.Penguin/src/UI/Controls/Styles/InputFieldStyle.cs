/*
 * A data-only asset, made from the Styles menu, holding the sprites, per-state colors and font for
 * an input field, with no logic of its own.
 */
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Styles
{
    /// <summary>
    /// Custom style asset for input fields.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/Inputfield style")]
    public class InputFieldStyle : ScriptableObject
    {
        public ColorBlockReference InteractableColorsBackground;
        public ColorBlockReference InteractableColorsOutline;

        [Header("Background")]

        public Sprite BackgroundSprite;
        public ColorReference BackgroundNormal;
        public ColorReference BackgroundFocused;
        public ColorReference BackgroundInvalid;
        public ColorReference BackgroundDisabled;

        [Header("Outline")]

        public Sprite OutlineSprite;
        public ColorReference OutlineNormal;
        public ColorReference OutlineFocused;
        public ColorReference OutlineInvalid;
        public ColorReference OutlineDisabled;

        [Header("Text")]

        public ColorReference TextColor;
        /// <summary>
        /// Besides the normal text color, the text has a separate invalid color and a placeholder
        /// color, matching the invalid state that the background and outline also carry.
        /// </summary>
        public ColorReference TextColorInvalid;
        public ColorReference PlaceholderColor;
        public TMP_FontAsset FontAsset;
    }
}
