/*
 * Pushes a TextStyle's font and color onto the TextMeshProUGUI on the same GameObject, once in
 * Awake for the serialized style and again whenever Style is assigned.
 */
using JalvaNor.Penguin.UI.Controls.Styles;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls
{
    public class PenguinTextStyleSetter : MonoBehaviour
    {
        [SerializeField]
        private TextStyle textStyle;

        public TextStyle Style {
            get {
                return textStyle;
            }
            set {
                textStyle = value;
                UpdateStyle();
            }
        }

        private void Awake () {
            UpdateStyle();
        }

        private void UpdateStyle () {
            if (Style == null) {
                return;
            }

            // If there is no style or no TextMeshProUGUI on this object, the update does nothing.
            TextMeshProUGUI textMesh = GetComponent<TextMeshProUGUI>();

            if (textMesh == null) {
                return;
            }

            textMesh.font = Style.FontAsset;
            textMesh.color = Style.Color;
        }
    }
}
