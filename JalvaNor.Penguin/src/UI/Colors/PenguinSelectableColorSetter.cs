/*
 * Copies a shared ColorBlockReference onto the object's Button colours, both on validation in the
 * editor and again at Awake.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Colors {

    [RequireComponent(typeof(Selectable))]
    public class PenguinSelectableColorSetter : MonoBehaviour {

        [Header("Button colors")]
        [SerializeField]
        private ColorBlockReference colorBlockReference;

        private void OnValidate() {
            UpdateColor();
        }

        private void Awake() {
            UpdateColor();
        }

        private void UpdateColor() {
            if (GetComponent<Button>() != null) {
                // Only Button is handled; other Selectable kinds are left unchanged.
                GetComponent<Button>().colors = colorBlockReference;
            }
        }
    }
}
