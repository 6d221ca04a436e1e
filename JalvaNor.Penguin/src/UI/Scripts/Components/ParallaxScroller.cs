/*
 * Moves its own RectTransform vertically in step with a ScrollRect's vertical position, scaled by
 * multiplier and shifted by offset. The listener is added in OnEnable and removed in OnDisable,
 * and currentScroll keeps the last value so the Offset setter and OnEnable can reapply it without
 * a scroll event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts.Components 
{
    public class ParallaxScroller : MonoBehaviour 
    {
        [SerializeField]
        private ScrollRect scroller;

        [SerializeField]
        private float multiplier = 1f;

        [SerializeField]
        private Vector2 offset = Vector2.zero;

        private Vector2 currentScroll = Vector2.zero;

        private RectTransform t;

        public Vector2 Offset 
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;

                // Reapplies at once; it depends on t, which is set in OnEnable.
                ScrollChanged(currentScroll);
            }
        }

        private void OnEnable()
        {
            t = transform as RectTransform;

            if(scroller != null) {
                scroller.onValueChanged.AddListener(ScrollChanged);
            }

            ScrollChanged(currentScroll);
        }

        private void OnDisable()
        {
            if(scroller != null) {
                scroller.onValueChanged.RemoveListener(ScrollChanged);
            }
        }

        private void ScrollChanged(Vector2 scroll) 
        {
            currentScroll = scroll;

            ApplyScroll();
        }

        private void ApplyScroll() 
        {
            // At the top (y = 1) only offset applies; at y = 0 with viewport 800, content 2000 and
            // multiplier 0.5 the shift is (800 − 2000) × 1 × −0.5 = 600 upward.
            t.anchoredPosition = offset + Vector2.up * (scroller.viewport.rect.height - scroller.content.rect.height) * (1f - currentScroll.y) * -multiplier;
        }

        /// <summary>
        /// Reads the position straight from the ScrollRect, for content that moved without raising
        /// onValueChanged.
        /// </summary>
        public void UpdateScroll()
        {
            currentScroll = scroller.normalizedPosition;    

            ApplyScroll();
        }
    }

}
