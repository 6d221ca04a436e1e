using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts
{
    /// <summary>
    /// Makes a ScrollRect's list endless. An item that has scrolled a whole length past the start
    /// of the view moves to the end, and the last item moves to the front when a gap opens at the
    /// start; the content is shifted back by that item's length, so nothing visibly jumps. The
    /// subclasses give the axis.
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public abstract class InfiniteScroll : MonoBehaviour
    {
        /// <summary>
        /// Raised by Init for every item of the loop, the copies it makes included.
        /// </summary>
        public event Action<GameObject> OnCreate;

        /// <summary>
        /// While false, nothing is moved and the list scrolls as a plain ScrollRect.
        /// </summary>
        public bool Active { get; set; } = true;

        private bool initialized;

        private ScrollRect ScrollRect => GetComponent<ScrollRect>();

        protected RectTransform content => ScrollRect.content;

        public abstract void SetPivot(bool active);

        /// <summary>
        /// The length the item takes along the axis, spacing included.
        /// </summary>
        protected abstract float GetSize(RectTransform item);

        /// <summary>
        /// The component of the vector along the axis.
        /// </summary>
        protected abstract float GetDimension(Vector2 vector);

        /// <summary>
        /// The move of the content that scrolls the list forward by value.
        /// </summary>
        protected abstract Vector2 GetVector(float value);

        /// <summary>
        /// How far the item's middle has passed the start of the view; negative while it is short of it.
        /// </summary>
        protected abstract float GetPos(RectTransform item);

        /// <summary>
        /// The sign of a forward scroll along the axis of the content's local position.
        /// </summary>
        protected abstract int OneOrMinusOne();

        /// <summary>
        /// Takes the content's children into the loop. Too few to wrap without a gap are copied
        /// in order until the row covers the view and one item more.
        /// </summary>
        public void Init()
        {
            var scrollRect = ScrollRect;
            // Clamped or elastic movement would pull the content back at the ends of the row.
            scrollRect.movementType = ScrollRect.MovementType.Unrestricted;

            int count = content.childCount;
            float length = 0f, longest = 0f;
            for (int i = 0; i < count; i++)
            {
                var item = (RectTransform)content.GetChild(i);
                length += GetSize(item);
                longest = Mathf.Max(longest, GetSize(item));
                OnCreate?.Invoke(item.gameObject);
            }

            var view = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
            float needed = GetDimension(view.rect.size) + longest;
            for (int i = 0; count > 0 && longest > 0f && length < needed; i = (i + 1) % count)
            {
                var copy = Instantiate((RectTransform)content.GetChild(i), content, false);
                length += GetSize(copy);
                OnCreate?.Invoke(copy.gameObject);
            }

            initialized = true;
        }

        /// <summary>
        /// Forgets the loop until the next Init; the items themselves stay.
        /// </summary>
        public void Clear()
        {
            initialized = false;
        }

        private void LateUpdate()
        {
            if (!initialized || !Active || content.childCount < 2)
                return;

            // One item per frame: the layout places the moved item on its next pass. The band
            // between 0 and one length keeps an item from moving back and forth.
            var first = (RectTransform)content.GetChild(0);
            float pos = GetPos(first);
            if (pos > GetSize(first))
            {
                float size = GetSize(first);
                first.SetAsLastSibling();
                content.localPosition -= (Vector3)GetVector(size);
            }
            else if (pos < 0f)
            {
                var last = (RectTransform)content.GetChild(content.childCount - 1);
                float size = GetSize(last);
                last.SetAsFirstSibling();
                content.localPosition += (Vector3)GetVector(size);
            }
        }
    }
}
