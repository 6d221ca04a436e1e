/*
 * A screen overlay follows the selected TheatreMoveable and offers buttons that scale, rotate,
 * mirror or delete it. Assigning Movable shows the overlay and schedules an automatic hide, and
 * assigning null hides it. Each button acts on the current movable and then restarts that timer.
 * Only one pending hide coroutine is kept: Show cancels it and Hide replaces it. While Recording
 * is true, the overlay cannot be shown, and turning recording on hides it.
 */
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Util;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreMovableManipulator : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        #region Properties

        /// <summary>
        /// The setter drives visibility: null hides the overlay (through the coroutine path), and
        /// any other value shows it and starts the auto-hide countdown.
        /// </summary>
        public TheatreMoveable Movable
        {
            get
            {
                return movable;
            }

            set
            {
                movable = value;

                if (movable == null)
                {
                    Hide(0f);
                    return;
                }

                ShowAutoHide();
            }
        }

        public bool Recording
        {
            get
            {
                return recording;
            }

            // Turning recording off does not reshow the overlay; it only allows Show and
            // ShowAutoHide to work again.
            set
            {
                recording = value;

                if (recording)
                {
                    this.Hide(0f);
                }
            }
        }

        #endregion

        #region Editor variables

        [Header("View")]
        [SerializeField]
        private UiItem uiItem;

        [Header("Buttons")]
        [SerializeField]
        private Button scaleDown;
        [SerializeField]
        private Button scaleUp;
        [SerializeField]
        private Button rotateLeft;
        [SerializeField]
        private Button rotateRight;
        [SerializeField]
        private Button mirrorX;
        [SerializeField]
        private Button mirrorY;
        [SerializeField]
        private Button delete;

        /// <summary>
        /// AutoHide is the delay in seconds, passed to WaitForSeconds, between the last show or
        /// button action and the overlay hiding.
        /// </summary>
        [Header("Settings")]
        public float AutoHide;

        #endregion

        #region Private variables

        private TheatreMoveable movable;
        private bool recording;

        /// <summary>
        /// Holds the single pending hide, or null when none is pending, so a new Show or Hide can
        /// stop it first.
        /// </summary>
        private Coroutine hideCoroutine;

        #endregion

        #region Event handlers

        /// <summary>
        /// Listeners are added here and removed in OnDisable with the same method groups, so
        /// re-enabling does not stack duplicate handlers.
        /// </summary>
        private void OnEnable()
        {
            scaleDown.onClick.AddListener(ScaleDown);
            scaleUp.onClick.AddListener(ScaleUp);

            rotateLeft.onClick.AddListener(RotateLeft);
            rotateRight.onClick.AddListener(RotateRight);

            mirrorX.onClick.AddListener(MirrorX);
            mirrorY.onClick.AddListener(MirrorY);

            delete.onClick.AddListener(Delete);
        }

        private void OnDisable()
        {
            scaleDown.onClick.RemoveListener(ScaleDown);
            scaleUp.onClick.RemoveListener(ScaleUp);

            rotateLeft.onClick.RemoveListener(RotateLeft);
            rotateRight.onClick.RemoveListener(RotateRight);

            mirrorX.onClick.RemoveListener(MirrorX);
            mirrorY.onClick.RemoveListener(MirrorY);

            delete.onClick.RemoveListener(Delete);
        }

        private void Update()
        {
            if (movable != null && transform.position != movable.transform.position)
            {
                // Converts the movable's world position to screen coordinates with the main
                // camera, so the overlay tracks the object every frame while it moves.
                Vector3 pos = Camera.main.WorldToScreenPoint(movable.transform.position);
                uiItem.transform.position = pos;
            }
        }

        #endregion

        #region Public methods

        private void PressBackground()
        {
            Hide(0f);
        }

        /// <summary>
        /// Every button handler follows this pattern: do nothing without a movable, otherwise
        /// change it and restart the auto-hide countdown.
        /// </summary>
        private void ScaleDown()
        {
            if (movable != null)
            {
                // A negative step shrinks the object; TheatreMoveable.Scale clamps the result to
                // its scale limits.
                movable.Scale(-TheatreMoveable.SCALE_STEP);
                ShowAutoHide();
            }
        }

        private void ScaleUp()
        {
            if (movable != null)
            {
                movable.Scale(TheatreMoveable.SCALE_STEP);
                ShowAutoHide();
            }
        }

        private void RotateLeft()
        {
            if (movable != null)
            {
                movable.Rotate(-TheatreMoveable.ROTATE_STEP);
                ShowAutoHide();
            }
        }

        private void RotateRight()
        {
            if (movable != null)
            {
                movable.Rotate(TheatreMoveable.ROTATE_STEP);
                ShowAutoHide();
            }
        }

        private void MirrorX()
        {
            if (movable != null)
            {
                movable.MirrorX();
                ShowAutoHide();
            }
        }

        private void MirrorY()
        {
            if (movable != null)
            {
                movable.MirrorY();
                ShowAutoHide();
            }
        }

        private void Delete()
        {
            if (movable != null)
            {
                // Destroy takes effect at the end of the frame, but clearing Movable right away
                // hides the overlay and stops later button presses from reaching the object.
                Destroy(movable.gameObject);
                Movable = null;
                PenguinAnalytics.Custom("theatre_delete_asset", null);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Cancels any pending hide, so the overlay stays up until the next Hide call.
        /// </summary>
        public void Show()
        {
            if (!recording)
            {
                uiItem.SetVisibility(true);

                if (hideCoroutine != null)
                {
                    StopCoroutine(hideCoroutine);
                    hideCoroutine = null;
                }
            }
        }

        public void ShowAutoHide()
        {
            if (!recording)
            {
                // The order matters: Show stops pending hides, so calling Hide first would have
                // its new countdown cancelled at once.
                Show();
                Hide(AutoHide);
            }
        }

        public void Toggle()
        {
            if (uiItem.Visible)
            {
                Hide(0f);
            }
            else
            {
                if (!recording)
                {
                    ShowAutoHide();
                }
            }
        }

        /// <summary>
        /// Even with zero time the hide runs inside the coroutine after a yield, not within this
        /// call.
        /// </summary>
        public void Hide(float time)
        {
            if (hideCoroutine != null)
            {
                StopCoroutine(hideCoroutine);
                hideCoroutine = null;
            }

            hideCoroutine = StartCoroutine(HideCoroutine(time));
        }

        private IEnumerator HideCoroutine(float time)
        {
            yield return new WaitForSeconds(time);

            uiItem.SetVisibility(false);
            // Clearing the handle once done lets Show and Hide tell that nothing is pending.
            hideCoroutine = null;
        }

        #endregion
    }
}
