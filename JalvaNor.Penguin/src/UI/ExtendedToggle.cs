/*
 * Extends a UI Toggle: it shows one graphic while on and another while off, and raises onToggleOn
 * or onToggleOff on each change of value.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI
{
    [RequireComponent(typeof(Toggle))]
    public class ExtendedToggle : MonoBehaviour
    {
        [SerializeField] private Graphic enabledGraphic;
        [SerializeField] private Graphic disabledGraphic;

        public UnityEvent onToggleOn = new UnityEvent();
        public UnityEvent onToggleOff = new UnityEvent();

        private void OnEnable()
        {
            GetComponent<Toggle>().onValueChanged.AddListener(OnValueChanged);
            // Applied once on enable so the graphics match the current state; this also fires one
            // of the two events each time the component is enabled.
            OnValueChanged(GetComponent<Toggle>().isOn);
        }
        
        private void OnDisable()
        {
            GetComponent<Toggle>().onValueChanged.RemoveListener(OnValueChanged);
        }

        private void OnValueChanged(bool isOn)
        {
            if (enabledGraphic != null)
            {
                enabledGraphic.gameObject.SetActive(isOn);
            }

            if (disabledGraphic != null)
            {
                disabledGraphic.gameObject.SetActive(!isOn);
            }

            if (isOn)
            {
                onToggleOn?.Invoke();
            }
            else
            {
                onToggleOff?.Invoke();
            }
        }

        public void SwitchState()
        {
            // Setting isOn raises the Toggle's onValueChanged when the value actually changes, and
            // that runs OnValueChanged.
            GetComponent<Toggle>().isOn = !GetComponent<Toggle>().isOn;
        }
        
    }
}
