/*
 * Reports horizontal swipes on a UI element through the EventSystem drag callbacks. OnBeginDrag
 * arms a flag, and CompleteDrag fires at most once per drag: as soon as the drag passes minDrag
 * when executeOnComplete is set, otherwise at the end of the drag. Direction depends only on x, so
 * a vertical drag still reports left or right.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.UI.Scripts.Components
{
    public class SwipeDetector : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
    {
        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the old field names.
        /// </summary>
        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("onSwipe")]
        public DragDirectionEvent OnSwipe = new DragDirectionEvent();
        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("onSwipeLeft")]
        public UnityEvent OnSwipeLeft = new UnityEvent();
        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("onSwipeRight")]
        public UnityEvent OnSwipeRight = new UnityEvent();
        /// <summary>
        /// Distance in screen pixels from the press point, measured in any direction.
        /// </summary>
        [SerializeField]
        float minDrag = 1.0f;
        [SerializeField]
        bool executeOnComplete;

        bool dragging;

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if ((eventData.position - eventData.pressPosition).magnitude > minDrag)
            {
                // When set, the swipe fires during the drag once the threshold is passed, and the
                // end-drag call then finds the flag cleared and does nothing.
                if (executeOnComplete)
                {
                    CompleteDrag(eventData);
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if ((eventData.position - eventData.pressPosition).magnitude > minDrag)
            {
                CompleteDrag(eventData);
            }
        }

        void CompleteDrag(PointerEventData eventData)
        {
            // The flag stops a single drag from firing twice.
            if (dragging == false)
            {
                return;
            }
            dragging = false;
            // Equal x positions count as Left.
            var direction = eventData.position.x > eventData.pressPosition.x ? MoveDirection.Right : MoveDirection.Left;
            OnSwipe.Invoke(direction);
            switch (direction)
            {
                case MoveDirection.Left:
                    OnSwipeLeft.Invoke();
                    break;
                case MoveDirection.Right:
                    OnSwipeRight.Invoke();
                    break;
            }
        }

        [System.Serializable]
        public class DragDirectionEvent : UnityEvent<MoveDirection>
        { }
    }
}
