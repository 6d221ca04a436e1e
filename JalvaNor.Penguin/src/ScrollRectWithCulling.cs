/*
 * Extends ScrollRect so that each horizontal scroll update tells every content child whether it
 * lies inside the visible band. The decision is delivered by calling OnHide or OnShow on the
 * ICullable registered under that child's RectTransform instance ID. Culling runs only once
 * Cullables holds as many entries as content has children.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectWithCulling : ScrollRect
{
    public interface ICullable
    {
        void OnHide();
        void OnShow();
    }

    public Dictionary<int, ICullable> Cullables = new Dictionary<int, ICullable>();

    private const float PADDING = 0.01f;

    protected override void SetNormalizedPosition(float value, int axis)
    {
        base.SetNormalizedPosition(value, axis);

        if (axis != 0 || Cullables.Count != content.childCount)
            return;

        float contentWidth = content.sizeDelta.x;
        float viewportWidth = this.GetComponent<RectTransform>().rect.width;

        for (int i = 0; i < content.childCount; i++)
        {
            RectTransform rt = content.GetChild(i) as RectTransform;
            float posX   = Mathf.Abs(rt.anchoredPosition.x);
            // For a content width of 2000, a value of 0.5 and a viewport of 800, the visible band
            // is 580 to 1420.
            float minPos = ((contentWidth - viewportWidth) * (value)          - (PADDING * contentWidth));
            // PADDING widens the band by 1% of the content width on each side, 20 units for a
            // 2000-wide content, so items just past either edge still count as shown.
            float maxPos = ((contentWidth - viewportWidth) * (value)  + (PADDING * contentWidth) + viewportWidth);

            // Only a child's anchored x is tested against the band; its width is not considered.
            if (posX < minPos || posX > maxPos)
                Cullables[rt.GetInstanceID()].OnHide();
            else
                Cullables[rt.GetInstanceID()].OnShow();
        }

    }
}
