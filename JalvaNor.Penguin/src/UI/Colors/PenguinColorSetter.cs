/*
 * Applies a shared ColorReference colour to whichever Image, RawImage or TextMeshProUGUI sits on
 * the same GameObject. OnValidate detects the component kind in the editor and stores it in the
 * hidden serialized type. Awake and SetColorReference reuse that stored kind to apply the current
 * colour.
 */
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Color = UnityEngine.Color;

namespace JalvaNor.Penguin.UI.Colors {

    public class PenguinColorSetter : MonoBehaviour {
        private enum PenguinColorSetterType {
            Image,
            RawImage,
            TmpUgui,
            None
        }

        /// <summary>
        /// Serialized so the kind found in the editor is available at runtime without detecting it
        /// again. Hidden because OnValidate sets it.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private PenguinColorSetterType type = PenguinColorSetterType.None;

        [FormerlySerializedAs("ColorReference")]
        [SerializeField]
        private ColorReference colorReference;

        private void OnValidate() {

            // Checks run in the order Image, RawImage, TextMeshProUGUI, and the first one found
            // wins. None means nothing is coloured.
            if (GetComponent<Image>() != null) type = PenguinColorSetterType.Image;

            else if (GetComponent<RawImage>() != null) type = PenguinColorSetterType.RawImage;

            else if (GetComponent<TextMeshProUGUI>() != null) type = PenguinColorSetterType.TmpUgui;

            else type = PenguinColorSetterType.None;

            UpdateColor();
        }

        private void Awake() {
            UpdateColor();
        }

        private void UpdateColor() {
            // Without a reference or a detected target there is nothing to colour, so the call
            // returns without change.
            if (colorReference == null || type == PenguinColorSetterType.None) return;

            Color color = colorReference.Value;
            SetColor(color);
        }

        private void SetColor(Color color) {
            switch (type) {
                case PenguinColorSetterType.Image:
                    GetComponent<Image>().color = color;
                    break;

                case PenguinColorSetterType.RawImage:
                    var image = GetComponent<RawImage>();
                    image.color = color;
                    break;

                case PenguinColorSetterType.TmpUgui:
                    var tmp = GetComponent<TextMeshProUGUI>();
                    tmp.color = color;
                    break;
            }
        }

        public void SetColorReference(ColorReference value) {
            colorReference = value;
            UpdateColor();
        }
    }
}
