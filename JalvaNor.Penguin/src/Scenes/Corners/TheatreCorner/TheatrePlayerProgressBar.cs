/*
 * Lets the player scrub a theatre recording by pressing or dragging on a progress bar. The pointer
 * position becomes a 0 to 1 fraction along the inherited progressImage, which is passed to
 * OnRequestSkip.
 */
using System;
using DG.Tweening;
using JalvaNor.Penguin.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatrePlayerProgressBar: ProgressBar, IDragHandler, IPointerDownHandler
    {
        public Action<float> OnRequestSkip;

        public void OnDrag(PointerEventData eventData)
        {
            TrySkip(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            TrySkip(eventData);
        }

        private void TrySkip(PointerEventData eventData)
        {
            // A null camera suits a screen-space overlay canvas, and points that cannot be mapped
            // are ignored. InverseLerp clamps its result: with xMin -100 and xMax 100, a local x
            // of 50 gives 0.75, and any point past the right edge gives 1.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(progressImage.rectTransform, eventData.position, null, out Vector2 localPoint))
            {
                var pct = Mathf.InverseLerp(progressImage.rectTransform.rect.xMin, progressImage.rectTransform.rect.xMax, localPoint.x);
                Skip(pct);
            }
        }

        private void Skip(float pct)
        {
            OnRequestSkip?.Invoke(pct);
        }
    }
}
