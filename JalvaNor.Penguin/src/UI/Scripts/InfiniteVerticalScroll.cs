/*
 * Vertical axis variant of InfiniteScroll: sizes, positions and offsets are read along y without
 * negation, and the sign hook returns 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts
{
    public class InfiniteVerticalScroll : InfiniteScroll
    {
        public override void SetPivot(bool active)
        {
            // Active pins content's top edge and inactive centres it; content's position is left
            // untouched.
            content.pivot = active
                ? new Vector2(0.5f, 1)
                : new Vector2(0.5f, 0.5f);
        }

        /// <summary>
        /// Needs a LayoutElement on the item and a VerticalLayoutGroup on content.
        /// </summary>
        protected override float GetSize(RectTransform item)
            => item.GetComponent<LayoutElement>().minHeight +
               content.GetComponent<VerticalLayoutGroup>().spacing;

        protected override float GetDimension(Vector2 vector) => vector.y;

        protected override Vector2 GetVector(float value) => new Vector2(0, value);

        protected override float GetPos(RectTransform item)
            => item.localPosition.y + content.localPosition.y;

        protected override int OneOrMinusOne() => 1;
    }
}
