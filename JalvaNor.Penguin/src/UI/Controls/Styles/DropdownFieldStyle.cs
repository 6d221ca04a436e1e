/*
 * A data-only asset, made from the Styles menu, holding the sprites, colors and font for a
 * dropdown field; it has no logic of its own. Each ColorBlockReference yields a ColorBlock through
 * Value, and each ColorReference yields a Color.
 */
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Styles
{
    /// <summary>
    /// Custom style asset for dropdown fields.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/Dropdown style")]
    public class DropdownFieldStyle : ScriptableObject
    {
        public ColorBlockReference InteractableColorsBackground;
        public ColorBlockReference InteractableColorsOutline;

        [Header("Chevron")]

        public Sprite ChevronSprite;
        public ColorReference ChevronColor;

        [Header("Background")]

        public Sprite BackgroundSprite;
        /// <summary>
        /// Background, outline and item each carry one color per state (normal, focused, invalid
        /// and disabled), while the chevron and checkmark carry a single color.
        /// </summary>
        public ColorReference BackgroundNormal;
        public ColorReference BackgroundFocused;
        public ColorReference BackgroundInvalid;
        public ColorReference BackgroundDisabled;

        [Header("Outline")]

        public Sprite OutlineSprite;
        public Sprite DropdownOutlineSprite;
        public ColorReference OutlineNormal;
        public ColorReference OutlineFocused;
        public ColorReference OutlineInvalid;
        public ColorReference OutlineDisabled;

        [Header("Item")]

        public Sprite ItemSprite;
        public ColorReference ItemNormal;
        public ColorReference ItemFocused;
        public ColorReference ItemInvalid;
        public ColorReference ItemDisabled;

        [Header("Checkmark")]

        public Sprite CheckmarkSprite;
        public ColorReference CheckmarkNormal;

        [Header("Text")]

        public ColorReference TextColor;
        public TMP_FontAsset FontAsset;
    }
}
