/*
 * Drives the look of the record button from the recorder's state: circle size and colour, the stop
 * icon's scale, the overlay's fill, and which tap sound the button plays. SetState tweens every
 * change over duration, and TimeUpdate shows recording progress by filling the overlay. Awake
 * applies defaultState once the button reference is resolved, and onClick lets other code listen
 * for taps.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.UI.Controls;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    [RequireComponent(typeof(PenguinButton))]
    public class TheatreRecordButton : MonoBehaviour
    {
        /// <summary>
        /// Applied by Awake, so the button shows this state before any recorder calls SetState.
        /// </summary>
        [SerializeField] private TheatreRecorder.State defaultState;

        [Header("References")]
        [SerializeField] private Image circle;
        [SerializeField] private Image overlay;
        [SerializeField] private RectTransform stopIcon;
        [SerializeField] private PenguinButton button;
        [SerializeField, AudioString] private string stopAudio;
        [SerializeField, AudioString] private string startAudio;

        [Header("Settings")]
        [SerializeField] private float duration = 1;
        [SerializeField] private Vector2 circleRecordingSize = Vector2.zero;
        [SerializeField] private Vector2 circleReadySize = Vector2.zero;
        [SerializeField] private Color circleRecordingColor = Color.white;
        [SerializeField] private Color circleReadyColor = Color.white;

        /// <summary>
        /// The button fallback lookup runs before SetState, as every state but Prepared assigns
        /// button.TapAudio.
        /// </summary>
        private void Awake()
        {
            if(button == null)
            {
                button = GetComponent<PenguinButton>();
            }
            SetState(defaultState);
        }

        public void TimeUpdate(float currentTime, float maxTime)
        {
            // Fill is the fraction of time used: 3 of 12 seconds gives 0.25. A zero maxTime gives
            // 0 rather than dividing by zero.
            overlay.fillAmount = maxTime != 0 ? currentTime / maxTime : 0;
        }

        public void SetState(TheatreRecorder.State state)
        {
            // Stopping earlier tweens on the circle first ends the endless colour pulse started by
            // Recording; otherwise it would keep fighting the new colour tween.
            circle.DOKill();
            circle.rectTransform.DOKill();

            switch (state)
            {
                // Prepared only empties the overlay; the circle, stop icon and tap sound stay as
                // the previous state left them.
                case TheatreRecorder.State.Prepared:
                    overlay.DOFillAmount(0, duration);
                    break;

                case TheatreRecorder.State.Ready:
                case TheatreRecorder.State.Finished:
                    circle.rectTransform.DOSizeDelta(circleReadySize, duration);
                    circle.DOColor(circleReadyColor, duration);
                    stopIcon.DOScale(Vector3.zero, duration);
                    overlay.DOFillAmount(1, duration);
                    button.TapAudio = startAudio;
                    break;

                case TheatreRecorder.State.Recording:
                    circle.rectTransform.DOSizeDelta(circleRecordingSize, duration);
                    // A loop count of -1 repeats forever, so the colour swings between ready and
                    // recording colours until the next SetState kills it.
                    circle.DOColor(circleRecordingColor, duration).SetLoops(-1, LoopType.Yoyo);
                    stopIcon.DOScale(Vector3.one, duration);
                    button.TapAudio = stopAudio;
                    break;
            }
        }

        /// <summary>
        /// Editor context-menu entries for previewing the two main looks without running a
        /// recording.
        /// </summary>
        [ContextMenu("Ready state")]
        private void SetReadyState()
        {
            SetState(TheatreRecorder.State.Ready);
        }

        [ContextMenu("Recording state")]
        private void SetRecordingState()
        {
            SetState(TheatreRecorder.State.Recording);
        }

        /// <summary>
        /// Exposes the underlying button's click event so listeners can subscribe through this
        /// component.
        /// </summary>
        public Button.ButtonClickedEvent onClick
        {
            get { return button.onClick; }
        }
    }
}
