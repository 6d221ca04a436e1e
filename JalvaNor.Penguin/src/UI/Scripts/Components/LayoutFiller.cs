/*
 * A ContentSizeFitter that sizes its own RectTransform to its min or preferred layout size, but
 * never below containerToFill's height. On each axis that is not Unconstrained it drives sizeDelta
 * through a DrivenRectTransformTracker; Unconstrained axes are tracked without being driven. The
 * tracker is cleared in SetLayoutHorizontal, which the layout system calls before
 * SetLayoutVertical, so the entries for both axes build up within a single pass.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts.Components 
{
    public class LayoutFiller : ContentSizeFitter
    {
        [SerializeField]
        private RectTransform containerToFill;

        private RectTransform m_Rect;

        /// <summary>
        /// Records which properties this component drives; cleared on disable to release them.
        /// </summary>
        private DrivenRectTransformTracker m_Tracker;

        /// <summary>
        /// Fetched lazily and cached on first use.
        /// </summary>
        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_Tracker.Clear();
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            FitMode fitting = (axis == 0 ? horizontalFit : verticalFit);
            if (fitting == FitMode.Unconstrained)
            {
                // Keep a reference to the tracked transform, but don't control its properties:
                m_Tracker.Add(this, rectTransform, DrivenTransformProperties.None);
                return;
            }

            // The container's height is the floor on either axis; a preferred size of 300 with a
            // container 500 high gives 500.
            m_Tracker.Add(this, rectTransform, (axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY));

            // Set size to min or preferred size
            if (fitting == FitMode.MinSize)
                rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, Mathf.Max(LayoutUtility.GetMinSize(m_Rect, axis), containerToFill.rect.height));
            else
                rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, Mathf.Max(LayoutUtility.GetPreferredSize(m_Rect, axis), containerToFill.rect.height));
        }

        public override void SetLayoutHorizontal()
        {
            m_Tracker.Clear();
            HandleSelfFittingAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }
    }
}
