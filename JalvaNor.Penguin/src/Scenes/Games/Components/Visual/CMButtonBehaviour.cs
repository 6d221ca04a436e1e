/*
 * Gives a CMInteractable button press feedback: pressing shrinks it to 90% of its scale and plays
 * a tap sound, and releasing restores the saved scale and plays a release sound, with the sounds
 * only when UseAudio is set. A CMShadowBehaviour, when set, switches between its pressed and
 * normal states.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components.Visual
{
    public class CMButtonBehaviour : CMComponent
    {
        public bool UseAudio = true;

        private CMInteractable interactable = null;
        private Vector3 startScale;
        private CMShadowBehaviour shadow = null;

        protected override void RequireComponentCheck()
        {
            interactable = this.Require<CMInteractable>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Listeners are added on each enable and removed in OnDisable, so each press is
            // handled once.
            interactable.OnPointerDown.AddListener(Pressed);
            interactable.OnPointerUp.AddListener(Released);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            interactable.OnPointerDown.RemoveListener(Pressed);
            interactable.OnPointerUp.RemoveListener(Released);
        }

        private void Pressed(GameObject go)
        {
            // Saved before shrinking so Released restores the exact size: 1 becomes 0.9 and
            // returns to 1.
            startScale = transform.localScale;
            transform.localScale *= .9f;

            if (UseAudio)
                AudioManager.Instance.PlayAudio(Sounds.Instance.ButtonTap);

            if (shadow != null)
                shadow.SetPressed();
        }

        private void Released(GameObject go)
        {
            transform.localScale = startScale;

            if (UseAudio)
                AudioManager.Instance.PlayAudio(Sounds.Instance.ButtonRelease);

            if (shadow != null)
                shadow.SetNormal();
        }
    }
}
