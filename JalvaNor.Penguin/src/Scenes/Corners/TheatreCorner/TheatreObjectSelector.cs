/*
 * A fixed number of item slots forms a scrolling vertical wheel that shows a longer, looping list
 * of TheatreObject. Awake creates the slots spaced evenly over the view height. Move shifts them
 * vertically and wraps any slot past the top or bottom edge to the other side while stepping
 * index. It then bends each slot's x and scale along a sine curve, so the centre slot stands out
 * most. UpdateData assigns data to slots in sibling order, starting at index and wrapping around
 * the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreObjectSelector : MonoBehaviour, IScrollHandler, IDragHandler
    {
        #region Properties

        /// <summary>
        /// Copied to each item only in Awake, so it must be set before Awake runs for the items to
        /// get it.
        /// </summary>
        public string ObjectType { get; set; }

        #endregion

        #region Editor variables

        [SerializeField]
        private DraggableObjectUIItem prefab;

        [SerializeField]
        private int itemsToShow = 7;

        [SerializeField]
        private Vector2 itemSize = Vector2.one;

        [SerializeField]
        private Vector2 positionLimit = new Vector2(-50F, 140F);

        [SerializeField]
        private Vector2 scaleLimit = new Vector2(0.7F, 1F);

        #endregion

        #region Private variables

        private List<TheatreObject> data = new List<TheatreObject>();

        private int index = 0;
        private float canvasScale = 1F;

        #endregion

        #region Event handlers

        private void Awake()
        {
            // Pointer deltas are divided by the canvas x scale, which turns screen pixels into the
            // canvas units used by anchoredPosition.
            canvasScale = GetComponentInParent<Canvas>().transform.localScale.x;

            Vector2 viewSize = GetComponent<RectTransform>().sizeDelta;

            for (int i = 0; i < itemsToShow; i++)
            {
                DraggableObjectUIItem item = Instantiate(prefab);
                item.GetComponent<RectTransform>().sizeDelta = itemSize;
                item.transform.SetParent(transform);
                item.transform.ResetTransform();
                item.name = $"Content item ({i + 1})";
                item.ObjectType = ObjectType;
                float x = 0F;
                // Spreads the items top to bottom. For example, with 7 items and a view height of
                // 700, item 0 sits at y 300, item 3 at 0 and item 6 at -300.
                float y = -1F * ((i + 0.5F) - (itemsToShow / 2F)) / (itemsToShow / 2F) * (viewSize.y / 2F);
                item.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);

                // Dragging an item scrolls the wheel unless that item has started a drag preview.
                item.OnDragEvent += (uiItem, eventData) =>
                {
                    if (uiItem.DraggingPreview == null)
                    {
                        Move(eventData.delta / canvasScale);
                    }
                };
            }

            if (data.Count > 0)
            {
                UpdateData();
            }

            // A zero move applies the curve layout to the new items without shifting them.
            Move(Vector2.zero);
        }

        #endregion

        #region Public methods

        public void LoadData(List<TheatreObject> list)
        {
            // Keeps a reference to the caller's list instead of a copy.
            data = list;
            UpdateData();
        }

        public void OnScroll(PointerEventData eventData)
        {
            Move(eventData.scrollDelta / canvasScale);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Move(eventData.delta / canvasScale);
        }

        public void Move(Vector2 delta)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform child = transform.GetChild(i).GetComponent<RectTransform>();
                child.anchoredPosition += Vector2.zero.Set(y: delta.y);
            }

            Vector2 fullSize = GetComponent<RectTransform>().sizeDelta;

            int offset = 0;

            bool hasReachedEnd = false;

            // move outside bounds to the opposite side
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform rt = transform.GetChild(i).transform as RectTransform;

                // A slot past the top drops by the full height, moves to the end of the sibling
                // order and advances index by one. The loop index is stepped back because the next
                // child has shifted into this position.
                if (rt.anchoredPosition.y > fullSize.y / 2F)
                {
                    rt.anchoredPosition -= Vector2.zero.Set(y: fullSize.y);
                    // Adding data.Count before the modulo keeps the result non-negative; for
                    // example, index 9 with 10 items becomes 0.
                    index = (index + data.Count + 1) % data.Count;

                    rt.SetAsLastSibling();
                    i--;
                    hasReachedEnd = true;
                }
                else if (rt.anchoredPosition.y < -fullSize.y / 2F)
                {
                    rt.anchoredPosition += Vector2.zero.Set(y: fullSize.y);
                    index = (index + data.Count - 1) % data.Count;

                    // Slots wrapping from the bottom are inserted at the front in turn, using
                    // offset, so several of them in one move keep their order.
                    rt.SetSiblingIndex(offset);
                    offset++;
                    hasReachedEnd = true;
                }
            }

            // move relative to center
            for (int i = 0; i < transform.childCount; i++)
            {
                RectTransform rt = transform.GetChild(i).transform as RectTransform;
                // normalized runs from 0 at the bottom edge to 1 at the top, so the sine term is 0
                // at both edges and 1 at the centre. With the default limits, x runs from -50 at
                // the edges to 140 at the centre, and scale from 0.7 to 1.
                float normalized = Mathf.InverseLerp(-fullSize.y / 2, fullSize.y / 2, rt.anchoredPosition.y);
                rt.anchoredPosition = rt.anchoredPosition.Set(x: (positionLimit.y - positionLimit.x) * Mathf.Sin(normalized * Mathf.PI) + positionLimit.x);
                rt.localScale = Vector3.one * Mathf.Clamp(Mathf.Sin(normalized * Mathf.PI), scaleLimit.x, scaleLimit.y);
            }

            if (hasReachedEnd)
            {
                UpdateData();
            }
        }

        [ContextMenu("Snap")]
        public void Snap()
        {
            // Picks the middle child (index 3 of 7) and shifts all slots so that child sits at y
            // 0.
            RectTransform center = transform.GetChild(Mathf.FloorToInt((transform.childCount - 1) / 2F)).transform as RectTransform;
            Move(Vector2.zero.Set(y: -center.anchoredPosition.y));
        }

        #endregion

        private void UpdateData()
        {
            // Because wrapping keeps sibling order in step with index, child i always shows the
            // item i places after index, wrapping past the end of the list.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).GetComponent<DraggableObjectUIItem>().Data = data[(index + i) % data.Count];
            }
        }
    }
}
