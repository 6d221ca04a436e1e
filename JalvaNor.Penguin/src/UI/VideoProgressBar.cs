/*
 * Drives a scrubbable progress bar for a VideoPlayer. Each frame, Update passes the current frame
 * position to the base ProgressBar and refreshes the elapsed and total time labels. Pointer down
 * and drag on the bar seek the player. The horizontal pointer position inside progressImage is
 * mapped to a 0–1 fraction and then to a frame index.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.UI
{
    public class VideoProgressBar : ProgressBar, IDragHandler, IPointerDownHandler
    {
        [SerializeField] protected VideoPlayer videoPlayer;
        [SerializeField] protected TextMeshProUGUI lblTimeCurrent;
        [SerializeField] protected TextMeshProUGUI lblTimeTotal;

        void Update()
        {
            // frameCount is zero until a clip is known, so progress is only updated once it is
            // positive.
            if (videoPlayer.frameCount > 0) SetProgress(videoPlayer.frame, videoPlayer.frameCount);

            if (videoPlayer.clip != null)
            {
                SetCurrentText(TimeSpan.FromSeconds(videoPlayer.time).ToString(GetTimeFormat(videoPlayer.clip.length)));
                SetTotalText(TimeSpan.FromSeconds(videoPlayer.clip.length).ToString(GetTimeFormat(videoPlayer.clip.length)));
            }
            else
            {
                SetCurrentText("--:--");
                SetTotalText("--:--");
            }
        }

        void IDragHandler.OnDrag(PointerEventData eventData) { TrySkip(eventData); }
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) { TrySkip(eventData); }

        private void SetCurrentText(string text)
        {
            if (lblTimeCurrent != null) lblTimeCurrent.text = text;
        }

        private void SetTotalText(string text)
        {
            if (lblTimeTotal != null) lblTimeTotal.text = text;
        }

        /// <summary>
        /// Clips longer than an hour (3600 s) get an hours field, so 4000 s shows 01:06:40. Both
        /// labels are formatted from the clip length, so they always share one format.
        /// </summary>
        private string GetTimeFormat(double length)
        {
            if (length > 3600) return @"hh\:mm\:ss";
            else return @"mm\:ss";
        }

        private void TrySkip(PointerEventData eventData)
        {
            // A null camera is what this call takes for a Screen Space Overlay canvas. When it
            // returns false, no seek happens.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(progressImage.rectTransform, eventData.position, null, out Vector2 lp))
            {
                // InverseLerp clamps, so a drag past either end gives 0 or 1. For example, xMin
                // -100, xMax 100 and x 50 give 0.75.
                float pct = Mathf.InverseLerp(progressImage.rectTransform.rect.xMin, progressImage.rectTransform.rect.xMax, lp.x);
                Skip(pct);
            }
        }

        private void Skip(float pct)
        {
            // The product is truncated toward zero. For example, 0.999 of 400 frames gives frame
            // 399, and 0.75 gives frame 300.
            float f = (float)videoPlayer.frameCount * pct;
            videoPlayer.frame = (long)f;
        }
    }
}
