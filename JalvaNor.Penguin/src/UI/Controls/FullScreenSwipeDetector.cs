/*
 * Turns raw touches into four-way swipe events, with distances measured as fractions of the
 * screen. Update feeds each touch's start and current or end position into DetectSwipe, which
 * checks the distance threshold, picks the dominant axis and passes a direction to SendSwipe.
 * SendSwipe uses the fired flag and the previous direction to decide whether to raise the
 * per-instance UnityEvent and, when enabled, the shared static event. The position and flag fields
 * are shared by all touches, so several fingers at once overwrite each other's values.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.UI.Controls
{
    public class FullScreenSwipeDetector : MonoBehaviour
    {
        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check even when
        /// nothing has subscribed.
        /// </summary>
        public static event Action<SwipeData> OnSwipe = a => { return; };

        [SerializeField]
        private bool useStaticEvent = false;

        /// <summary>
        /// When true, one touch may fire more than one swipe while it moves; otherwise only its
        /// first swipe is sent.
        /// </summary>
        [SerializeField]
        private bool allowMultipleSwipeEvents = false;
        /// <summary>
        /// Only matters when multiple events are allowed: it lets the same direction repeat back to
        /// back.
        /// </summary>
        [SerializeField]
        private bool allowSameMultipleSwipeEvents = false;
        [SerializeField]
        private bool detectSwipeOnlyAfterRelease = false;

        /// <summary>
        /// Compared against movement divided by screen size, so 0.1 means a tenth of the screen
        /// width or height.
        /// </summary>
        [SerializeField]
        [Tooltip("This is in viewport space")]
        [Range(0.05f,1f)]
        private float minDistance = .1f;

        public SwipeAction OnSwiped;

        /// <summary>
        /// touchEndPosition holds the current point while the finger moves and the end point once
        /// it is released.
        /// </summary>
        private Vector2 touchEndPosition = Vector2.zero;
        private Vector2 touchStartPosition = Vector2.zero;

        private bool swipeEventFired = false;
        private SwipeDirection previousDirection;

        void Update()
        {
            foreach (Touch touch in UnityEngine.Input.touches)
            {
                if (touch.phase == TouchPhase.Began)
                {
                    // A new touch clears the fired flag, so its first swipe always gets through
                    // SendSwipe.
                    swipeEventFired = false;
                    touchStartPosition = touch.position;
                    touchEndPosition = touch.position;
                }

                //Detects Swipe while finger is still moving on screen
                if (!detectSwipeOnlyAfterRelease)
                {
                    if (touch.phase == TouchPhase.Moved)
                    {
                        touchEndPosition = touch.position;
                        DetectSwipe();
                    }
                }

                //Detects swipe after finger is released from screen
                if (touch.phase == TouchPhase.Ended)
                {
                    // Release is checked even if a swipe already fired during the move; SendSwipe
                    // filters out the repeat.
                    touchEndPosition = touch.position;
                    DetectSwipe();
                }
            }
        }

        void DetectSwipe()
        {
            if (SwipeDistanceCheckMet())
            {
                if (IsVerticalSwipe())
                {
                    var direction = touchEndPosition.y - touchStartPosition.y > 0 ? SwipeDirection.Up : SwipeDirection.Down;
                    SendSwipe(direction);
                }
                else
                {
                    var direction = touchEndPosition.x - touchStartPosition.x > 0 ? SwipeDirection.Right : SwipeDirection.Left;
                    SendSwipe(direction);
                }
            }
        }

        /// <summary>
        /// Equal vertical and horizontal movement counts as horizontal, because the comparison is
        /// strict.
        /// </summary>
        bool IsVerticalSwipe()
        {
            return VerticalMovementDistance() > HorizontalMovementDistance();
        }

        /// <summary>
        /// Example: on a 1000×2000 screen with minDistance 0.1, a 150 px drag to the right gives
        /// 0.15 and passes, while 150 px up gives 0.075 and does not.
        /// </summary>
        bool SwipeDistanceCheckMet()
        {
            return VerticalMovementDistance() > minDistance ||
                   HorizontalMovementDistance() > minDistance;
        }

        float VerticalMovementDistance()
        {
            // Dividing each coordinate by Screen.height before subtracting gives the pixel
            // difference as a fraction of the height.
            return Mathf.Abs(touchEndPosition.y / Screen.height - touchStartPosition.y / Screen.height);
        }

        float HorizontalMovementDistance()
        {
            return Mathf.Abs(touchEndPosition.x / Screen.width - touchStartPosition.x / Screen.width);
        }

        void SendSwipe(SwipeDirection direction)
        {
            // The first swipe of a touch always passes; later ones need multiple events allowed
            // and either repeats allowed or a new direction.
            if ((allowMultipleSwipeEvents && (allowSameMultipleSwipeEvents || direction != previousDirection)) ||
                !swipeEventFired)
            {
                SwipeData swipeData = new SwipeData()
                {
                    Direction = direction,
                    StartPosition = touchStartPosition,
                    EndPosition = touchEndPosition
                };
                print("swipe");
                if (useStaticEvent)
                {
                    OnSwipe(swipeData);
                }

                OnSwiped?.Invoke(swipeData);
                // These two values are what the condition above reads for the next swipe of the
                // same touch.
                swipeEventFired = true;
                previousDirection = direction;
            }
        }
    }

    /// <summary>
    /// Payload for both events: start and end points in screen pixels plus the chosen direction.
    /// </summary>
    [Serializable]
    public class SwipeData
    {
        public Vector2 StartPosition;
        public Vector2 EndPosition;
        public SwipeDirection Direction;
    }

    /// <summary>
    /// A concrete subclass lets the generic event be serialized and wired up in the Inspector.
    /// </summary>
    [Serializable]
    public class SwipeAction : UnityEvent<SwipeData>
    {
    }
}
