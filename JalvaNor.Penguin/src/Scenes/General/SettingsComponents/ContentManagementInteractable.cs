/*
 * Pushes one interactable flag to inspector-bound UnityEvents and to the required CanvasGroup,
 * which also holds the current state that Toggle flips.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    [RequireComponent(typeof(CanvasGroup))]
    public class ContentManagementInteractable : MonoBehaviour
    {
        public UnityEventBool OnInteractable;
        public UnityEventBool OnInteractableInverse;
        public UnityEventBool OnInteractableEnabled;
        public UnityEventBool OnInteractableDisabled;

        public void SetInteractable(bool interactable)
        {
            OnInteractable?.Invoke(interactable);
            OnInteractableInverse?.Invoke(!interactable);

            // Only one of these two fires per call and each always carries the same value, so
            // listeners can bind to a fixed enable or disable action.
            if (interactable) OnInteractableEnabled?.Invoke(true);
            else OnInteractableDisabled?.Invoke(false);
            
            GetComponent<CanvasGroup>().interactable = interactable;
        }

        public bool GetInteractable()
        {
            return GetComponent<CanvasGroup>().interactable;
        }

        [ContextMenu("Toggle")]
        public void Toggle()
        {
            SetInteractable(!GetInteractable());
        }
    }
}
