/*
 * Invisible UI hit area: a Graphic that draws nothing yet still receives raycasts, and turns
 * pointer events into one OnClick event. With requireUp set, OnClick fires on a full
 * press-and-release click; otherwise it fires on press. When the object is selected in the editor,
 * its rectangle is outlined in red.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts.Components
{
    public class ClickZone : Graphic, IPointerClickHandler, IPointerDownHandler
    {
        [SerializeField] private bool requireUp = true;

        public bool Interactable
        {
            // Turning this off stops raycasts, so the zone no longer gets pointer events.
            get => raycastTarget;
            set => raycastTarget = value;
        }
        
        public UnityEvent OnClick = new UnityEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (requireUp)
            {
                OnClick.Invoke();
            }
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!requireUp)
            {
                OnClick.Invoke();
            }
        }
        
        /// <summary>
        /// Left empty, so the Graphic builds no mesh and draws nothing.
        /// </summary>
        protected override void UpdateGeometry()
        {}

        void OnDrawGizmosSelected()
        {
            if (!this.gameObject.activeInHierarchy) return;
            RectTransform t = transform as RectTransform;
 
            Vector3[] v = new Vector3[4];
            t.GetWorldCorners(v);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(v[0], v[1]);
            Gizmos.DrawLine(v[1], v[2]);
            Gizmos.DrawLine(v[2], v[3]);
            Gizmos.DrawLine(v[3], v[0]);
        }
    }
}
