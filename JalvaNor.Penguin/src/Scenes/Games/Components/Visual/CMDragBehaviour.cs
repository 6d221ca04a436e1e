/*
 * Adds drag feedback to a CMDraggable: beginning a drag plays the tap sound and raises the shadow,
 * and ending it plays the release sound and returns the shadow to normal.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components.Visual
{
    public class CMDragBehaviour : CMComponent
    {
        private CMDraggable interactable = null;
        private CMShadowBehaviour shadow = null;

        protected override void RequireComponentCheck()
        {
            interactable = this.Require<CMDraggable>();
            // The shadow is optional; without one only the sounds play.
            shadow = GetComponent<CMShadowBehaviour>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // If no draggable was stored, no listeners are added, and OnDisable skips removal the
            // same way.
            if (interactable == null)
                return;

            interactable.OnBeginDrag.AddListener(Pickup);
            interactable.OnEndDrag.AddListener(Drop);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (interactable == null)
                return;

            interactable.OnBeginDrag.RemoveListener(Pickup);
            interactable.OnEndDrag.RemoveListener(Drop);
        }

        private void Pickup(GameObject go)
        {
            // Sounds always play here; there is no audio toggle like the button behaviour's
            // UseAudio.
            AudioManager.Instance.PlayAudio(Sounds.Instance.ButtonTap);
            if (shadow != null)
                shadow.SetHigh();
        }

        private void Drop(GameObject go)
        {
            AudioManager.Instance.PlayAudio(Sounds.Instance.ButtonRelease);
            if (shadow != null)
                shadow.SetNormal();
        }
    }
}
