/*
 * Plays a tap sound when the pointer goes down on the sibling CMInteractable and a release sound
 * when it comes up, each switchable by a public flag. Listeners are attached in OnEnable and
 * detached in OnDisable, so a disabled button stays silent and re-enabling does not stack
 * duplicate subscriptions.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public class CMButtonAudio : CMComponent
    {
        public bool PlayDown = true;
        public bool PlayUp = true;
        
        /// <summary>
        /// Runs from the base OnEnable and Reset; throwing here stops OnEnable before it looks up
        /// the interactable.
        /// </summary>
        protected override void RequireComponentCheck()
        {
            if (GetComponent<CMInteractable>() == null)
            {
                throw new MissingComponentException(
                    gameObject.name + " is missing " + typeof(CMInteractable).FullName);
            }
        }

        protected override void OnEnable()
        {
            // Must come first so the dependency check throws before GetComponent could return
            // nothing.
            base.OnEnable();
            var interactable = GetComponent<CMInteractable>();
            interactable.OnPointerDown.AddListener(PointerDown);
            interactable.OnPointerUp.AddListener(PointerRelease);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            var interactable = GetComponent<CMInteractable>();
            interactable.OnPointerDown.RemoveListener(PointerDown);
            interactable.OnPointerUp.RemoveListener(PointerRelease);
        }

        private void PointerDown(GameObject arg0)
        {
            if (PlayDown)
            {
                AudioManager.Instance.PlayAudio(Sounds.Instance.ButtonTap, 0);
            }
        }

        private void PointerRelease(GameObject arg0)
        {
            if (PlayUp)
            {
                AudioManager.Instance.PlayAudio(Sounds.Instance.ButtonRelease, 0);
            }
        }
    }
}
