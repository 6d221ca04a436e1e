/*
 * Receives a dragged object passing over or released on this GameObject and forwards it to
 * UnityEvents. Enter and exit report the dragged GameObject, and a drop reports the dragged
 * CMDraggable together with this target.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public class CMDropTarget : CMComponent, IDropHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Events")]
        public CMGameObjectEvent OnEnter = new CMGameObjectEvent();
        public OnDroppedEvent OnDropped = new OnDroppedEvent();
        public CMGameObjectEvent OnExit = new CMGameObjectEvent();

        private Collider2D collider2D;

        public Collider2D Collider2D =>
            collider2D
                ? collider2D
                : collider2D = GetComponent<Collider2D>();

        protected override void RequireComponentCheck()
        {
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            // Enter fires only while a drag is in progress, since pointerDrag is null otherwise.
            if (!enabled || eventData.pointerDrag == null)
            {
                return;
            }

            OnEnter.Invoke(eventData.pointerDrag);
        }

        void IDropHandler.OnDrop(PointerEventData eventData)
        {
            // Drops from objects without a CMDraggable are ignored.
            if (eventData.pointerDrag == null || eventData.pointerDrag.GetComponent<CMDraggable>() == null)
            {
                return;
            }

            OnDropped.Invoke(eventData.pointerDrag.GetComponent<CMDraggable>(), this);
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (eventData.pointerDrag == null)
            {
                return;
            }

            OnExit.Invoke(eventData.pointerDrag);
        }
    }

    /// <summary>
    /// Serializable so the two-argument drop event can be wired in the Inspector.
    /// </summary>
    [System.Serializable]
    public class OnDroppedEvent : UnityEngine.Events.UnityEvent<CMDraggable, CMDropTarget>
    {
        
    }
}
