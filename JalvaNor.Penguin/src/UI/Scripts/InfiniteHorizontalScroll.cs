/*
 * Horizontal axis variant of InfiniteScroll: sizes, positions and offsets are read along x and
 * negated, and the sign hook returns -1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts
{
    public class InfiniteHorizontalScroll : InfiniteScroll
    {
        public override void SetPivot(bool active)
        {
            content.pivot = active
                                ? new Vector2(0, 0.5f)
                                : new Vector2(0.5f, 0.5f);
            // Also recentres content after the pivot change.
            content.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Needs a LayoutElement on the item and a HorizontalLayoutGroup on content; the size is
        /// the minimum width plus spacing.
        /// </summary>
        protected override float GetSize(RectTransform item)
            => item.GetComponent<LayoutElement>().minWidth + content.GetComponent<HorizontalLayoutGroup>().spacing;

        protected override float GetDimension(Vector2 vector) => vector.x;

        protected override Vector2 GetVector(float value) => new Vector2(-value, 0);

        protected override float GetPos(RectTransform item)
            => -item.localPosition.x - content.localPosition.x;

        protected override int OneOrMinusOne() => -1;
    }
}
