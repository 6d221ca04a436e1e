/*
 * Moves a GameObject with the pointer during a drag and reports begin, move, end and off-screen
 * release through UnityEvents. OnBeginDrag records the start position, the camera depth and the
 * pointer offset; OnDrag places the object at the pointer plus that offset; OnEndDrag resets
 * state. The dragging flag gates every later handler, so a refused drag produces no further
 * events.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public class CMDraggable : CMComponent, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerUpHandler
    {
        [Header("Events")] 
        public CMGameObjectEvent OnBeginDrag = new CMGameObjectEvent();
        public CMGameObjectEvent OnDrag = new CMGameObjectEvent();
        public CMGameObjectEvent OnEndDrag = new CMGameObjectEvent();
        public CMGameObjectEvent OnOffscreenDrop = new CMGameObjectEvent();

        private Vector3 startPosition;

        /// <summary>
        /// World position captured at the start of the most recent drag.
        /// </summary>
        public Vector3 StartPosition
        {
            get { return startPosition; }
        }

        private Vector3 offsetToMouse;
        private float zDistanceToCamera;
        private bool dragging;
        private Camera cam;
        private Collider2D collider2D;

        /// <summary>
        /// Cached on first use; Unity's null test on the field makes it look the collider up again
        /// if the cached one was destroyed.
        /// </summary>
        public Collider2D Collider2D =>
            collider2D
                ? collider2D
                : collider2D = GetComponent<Collider2D>();

        protected override void RequireComponentCheck()
        {
            if (GetComponent<Collider2D>() == null)
            {
                throw new MissingComponentException(
                    gameObject.name + " is missing " + typeof(Collider2D).FullName);
            }
            
            if (GetComponent<CMInteractable>() == null)
            {
                throw new MissingComponentException(
                    gameObject.name + " is missing " + typeof(CMInteractable).FullName);
            }
        }

        private void Start()
        {
            cam = Camera.main;
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            // Clearing pointerDrag cancels the drag for this gesture, so the event system sends no
            // further drag events for this object.
            if (!enabled || !GetComponent<CMInteractable>().Interactable)
            {
                eventData.pointerDrag = null;
                return;
            }
            dragging = true;
            startPosition = transform.position;
            // Depth used to map screen points back onto the object's plane; e.g. the object at z 0
            // and the camera at z -10 give 10.
            zDistanceToCamera = Mathf.Abs(startPosition.z - cam.transform.position.z);
            // Keeps the grab point under the finger instead of snapping the object's pivot to it.
            offsetToMouse = startPosition -
                            cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y,
                                zDistanceToCamera));
            
            //Disable the Collider for the duration of the drag to allow dropping on self.
            Collider2D.enabled = false;
            
            OnBeginDrag.Invoke(gameObject);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (!dragging)
            {
                return;
            }
            // While more than one finger is down the object stays where it was.
            if (Input.touchCount > 1)
            {
                return;
            }

            transform.position =
                cam.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, zDistanceToCamera)) +
                offsetToMouse;
            
            OnDrag.Invoke(gameObject);
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            if (!dragging)
            {
                return;
            }
            dragging = false;
            offsetToMouse = Vector3.zero;
            Collider2D.enabled = true;
            
            OnEndDrag.Invoke(gameObject);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!dragging)
            {
                return;
            }

            // A release at or beyond any screen edge counts as off screen, including x exactly 0.
            if (eventData.position.x <= 0 || eventData.position.x >= Screen.width ||
                eventData.position.y <= 0 || eventData.position.y >= Screen.height)
            {
                // The end-drag handler then runs directly; dragging becomes false, so the event
                // system's own later end-drag call returns early.
                OnOffscreenDrop?.Invoke(gameObject);
                ((IEndDragHandler)this).OnEndDrag(eventData);
            }
        }
    }
}
