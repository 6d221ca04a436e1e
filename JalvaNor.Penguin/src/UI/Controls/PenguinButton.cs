/*
 * Extends the UI button with sounds and state events. DoStateTransition is the hub: on each visual
 * state change it plays a release or hover sound, cancels a pending hover sound on press, raises
 * the matching state event and records the state for the next call. Clicks add a tap sound. Each
 * sound is named by a string that is looked up by reflection as a property of the Sounds instance
 * and handed to AudioManager.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Selectable = UnityEngine.UI.Selectable;

namespace JalvaNor.Penguin.UI.Controls
{
    public class PenguinButton : UnityEngine.UI.Button
    {
        /// <summary>
        /// These are property names on Sounds; an empty name turns that sound off.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private string tapPropertyName = "ButtonTap";
        [SerializeField]
        [HideInInspector]
        private string hoverPropertyName = "";
        [SerializeField]
        [HideInInspector]
        private string releasePropertyName = "";


        /// <summary>
        /// Holds the state from the last transition, so a release (Pressed to Normal or
        /// Highlighted) can be told apart from a plain hover.
        /// </summary>
        private Selectable.SelectionState previousState;
        private Coroutine hoverRoutine;

        public string TapAudio { get => tapPropertyName; set => tapPropertyName = value; }

        public event UnityAction OnStateNormal;
        public event UnityAction OnStateHighlighted;
        public event UnityAction OnStatePressed;
        public event UnityAction OnStateDisabled;

        protected override void DoStateTransition(Selectable.SelectionState state, bool instant)
        {
            // The base transition runs first, so the visual change happens whatever the sound
            // handling does.
            base.DoStateTransition(state, instant);

            switch (state)
            {
                case Selectable.SelectionState.Normal:
                    if (previousState == Selectable.SelectionState.Pressed)
                    {
                        PlayReleaseAudio();
                    }

                    OnStateNormal?.Invoke();
                    break;
                case Selectable.SelectionState.Highlighted:
                    if (previousState == Selectable.SelectionState.Pressed)
                    {
                        PlayReleaseAudio();
                    }
                    else
                    {
                        // Play Audio
                        PlayHoverAudio();
                    }

                    OnStateHighlighted?.Invoke();
                    break;
                case Selectable.SelectionState.Pressed:
                    // A hover sound waiting for the next frame is dropped, so a press that follows
                    // right away does not play both sounds.
                    CancelHoverAudio();
                    OnStatePressed?.Invoke();

                    break;
                case Selectable.SelectionState.Disabled:
                    OnStateDisabled?.Invoke();
                    break;
            }

            // This must come after the switch, because the cases compare against the prior state.
            previousState = state;
        }

        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerClick(eventData);

            // Play Audio
            PlayTapAudio();
        }

        private void PlayTapAudio()
        {
            if (currentSelectionState == Selectable.SelectionState.Disabled || string.IsNullOrEmpty(tapPropertyName)) return;

            // The lookup happens by name at runtime; an unknown name gives null and nothing plays,
            // and a property that is not an AudioClip passes a null clip to PlayAudio.
            PropertyInfo propInfo = typeof(Sounds).GetProperty(tapPropertyName);

            if (propInfo != null)
            {
                var audioClip = propInfo.GetValue(Sounds.Instance) as AudioClip;
                AudioManager.Instance.PlayAudio(audioClip);
            }
        }

        private void PlayHoverAudio()
        {
            if (currentSelectionState == Selectable.SelectionState.Disabled || string.IsNullOrEmpty(hoverPropertyName)) return;

            // The hover sound is delayed through a coroutine so that a press in the meantime can
            // cancel it.
            hoverRoutine = StartCoroutine(PlayHoverAudioRoutine());

        }

        private IEnumerator PlayHoverAudioRoutine()
        {
            // Waits one frame before playing.
            yield return null;

            PropertyInfo propInfo = typeof(Sounds).GetProperty(hoverPropertyName);

            if (propInfo != null)
            {
                var audioClip = propInfo.GetValue(Sounds.Instance) as AudioClip;
                AudioManager.Instance.PlayAudio(audioClip);
            }

            // Clearing the handle tells CancelHoverAudio there is nothing left to stop.
            hoverRoutine = null;
        }

        private void CancelHoverAudio()
        {
            if (hoverRoutine != null)
            {
                StopCoroutine(hoverRoutine);
                hoverRoutine = null;
            }
        }

        private void PlayReleaseAudio()
        {
            if (currentSelectionState == Selectable.SelectionState.Disabled || string.IsNullOrEmpty(releasePropertyName)) return;

            PropertyInfo propInfo = typeof(Sounds).GetProperty(releasePropertyName);

            if (propInfo != null)
            {
                var audioClip = propInfo.GetValue(Sounds.Instance) as AudioClip;
                AudioManager.Instance.PlayAudio(audioClip);
            }
        }

        /// <summary>
        /// Disables the button and jumps straight to the disabled look without the usual
        /// transition.
        /// </summary>
        public void DisableInstant()
        {
            interactable = false;
            DoStateTransition(Selectable.SelectionState.Disabled, true);
        }

        /// <summary>
        /// Applies the current state again, instantly, for example after colours or sprites have
        /// changed.
        /// </summary>
        public void InstantUpdate()
        {
            DoStateTransition(currentSelectionState, true);
        }
    }
}
