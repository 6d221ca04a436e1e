/*
 * Turns pointer input on a 2D collider into UnityEvents for enter, exit, down, up, click and hold;
 * down, click and hold also carry the world hit position. Every handler returns early while
 * Interactable is false. A click is accepted only after a down on this component. It is then
 * redirected to the nearest interactable CMInteractable under the pointer, found by a 2D ray cast,
 * or kept here if none qualifies.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public class CMInteractable : CMComponent, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler, IPointerClickHandler, IDragHandler
    {
        [Header("Events")]
        public CMGameObjectEvent OnEnter = new CMGameObjectEvent();
        public CMGameObjectEvent OnExit = new CMGameObjectEvent();
        public CMGameObjectEvent OnPointerDown = new CMGameObjectEvent();
        public CMGameObjectEvent OnPointerUp = new CMGameObjectEvent();
        public CMGameObjectEvent OnPointerClick = new CMGameObjectEvent();
        public CMTapEvent OnPointerClickPosition = new CMTapEvent();
        public CMTapEvent OnPointerDownPosition = new CMTapEvent();
        public CMTapEvent OnPointerHoldPosition = new CMTapEvent();

        /// <summary>
        /// Inspector switch; Interactable also requires the component itself to be enabled.
        /// </summary>
        [SerializeField] private bool interactable = true;

        /// <summary>
        /// Set on pointer down and cleared on click, so a click whose down was not handled here is
        /// dropped.
        /// </summary>
        private bool hasDown;

        public bool Interactable
        {
            get => enabled && interactable;
            set => interactable = value;
        }

        protected override void RequireComponentCheck()
        {
            if (GetComponent<Collider2D>() == null)
            {
                throw new MissingComponentException(
                    gameObject.name + " is missing " + typeof(Collider2D).FullName);
            }
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }

            OnEnter.Invoke(gameObject);
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }

            OnExit.Invoke(gameObject);
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (!Interactable)
            {
                // Marks the event as used when input is refused.
                eventData.Use();
                return;
            }

            hasDown = true;
            OnPointerDown.Invoke(gameObject);
            OnPointerDownPosition.Invoke(gameObject, eventData.pointerCurrentRaycast.worldPosition);
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }

            OnPointerUp.Invoke(gameObject);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }

            if (!hasDown)
            {
                return;
            }

            hasDown = false;
            // The click goes to the closest interactable under the pointer, which may be another
            // object overlapping this one.
            GetSelectedInteractable(eventData).PointerClick(eventData.pointerCurrentRaycast.worldPosition);
        }

        /// <summary>
        /// Public so another CMInteractable can forward a click here; it skips the Interactable and
        /// hasDown checks.
        /// </summary>
        public void PointerClick(Vector3 clickPosition)
        {
            OnPointerClick.Invoke(gameObject);
            OnPointerClickPosition.Invoke(gameObject, clickPosition);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }

            // Fires on every drag movement while the pointer is held, reporting where the pointer
            // ray currently hits.
            OnPointerHoldPosition.Invoke(gameObject, eventData.pointerCurrentRaycast.worldPosition);
        }

        private CMInteractable GetSelectedInteractable(PointerEventData eventData)
        {
            Vector3 position = eventData.pointerCurrentRaycast.worldPosition;
            // Starts the ray at z -10 and casts toward +z, so it meets the 2D colliders at the
            // pointer's x and y that lie beyond that depth.
            position.z = -10;

            var hitResults = Physics2D.GetRayIntersectionAll(new Ray(position, Vector3.forward));

            float shortestDistance = float.MaxValue;
            CMInteractable shortestInteractable = null;

            foreach (var hit in hitResults)
            {
                // Keeps the closest hit whose object has an interactable CMInteractable;
                // non-interactable hits do not block ones behind them.
                if (hit.distance < shortestDistance)
                {
                    var interactable = hit.transform.GetComponent<CMInteractable>();
                    if (interactable != null && interactable.Interactable)
                    {
                        shortestDistance = hit.distance;
                        shortestInteractable = interactable;
                    }
                }
            }

            // With no qualifying hit, the click stays on this component.
            if (!shortestInteractable)
            {
                return this;
            }

            return shortestInteractable;
        }
    }
}
