/*
 * Colours a graphic with one of two colour references to match a sibling Toggle's state, once in
 * Awake and again on each value change.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts.Components
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleColor : MonoBehaviour
    {
        [SerializeField]
        private Graphic graphic;
        [SerializeField]
        private ColorReference activeColor;
        [SerializeField]
        private ColorReference inactiveColor;

        void Awake()
        {
            Toggle toggle = GetComponent<Toggle>();
            // Reached only if the required Toggle is missing; the component then disables itself
            // instead of throwing.
            if (toggle == null)
            {
                enabled = false;
            }
            else
            {
                toggle.onValueChanged.AddListener(SetActive);
                SetActive(toggle.isOn);
            }
        }

        void SetActive(bool active)
        {
            // Value is read on each change, so edits to the referenced colours show at the next
            // toggle.
            graphic.color = active ? activeColor.Value : inactiveColor.Value;
        }
    }
}
