/*
 * Pop-up for picking a brush size. Show moves it level with the chosen brush, highlights that
 * brush's current step and hides it again after hideDelay seconds. SelectSize writes the 1-based
 * step into the brush's CurrentScale, raises OnSizeChanged and restarts the hide timer. Show must
 * run first, because SelectSize uses the brush that Show stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.UI.Animation;
using UnityEngine;
using UnityEngine.UI;
using Coroutine = UnityEngine.Coroutine;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts
{
    public class SizeSelect : MonoBehaviour
    {
        [SerializeField]
        private UiItemBase uiItem;
        [SerializeField]
        private Color defaultColor = Color.black;
        [SerializeField]
        private float hideDelay = 3f;
        [SerializeField]
        private List<Image> scaleImages;

        public bool IsVisible => uiItem.Visible;

        private RectTransform rectTransform;

        private BrushToggle currentBrush;

        public Action OnSizeChanged;
        
        /// <summary>
        /// The pending auto-hide is kept so that a new StartClose, Hide or HideInstant can stop it.
        /// </summary>
        Coroutine closeRoutine;

        private void Awake()
        {
            rectTransform = this.transform as RectTransform;
        }

        public void Show(BrushToggle brush)
        {
            // Hiding first means a brush that cannot scale leaves the pop-up closed, though it
            // still becomes currentBrush.
            uiItem.SetVisibility(false);
            currentBrush = brush;
            if (!brush.CanScale)
            {
                return;
            }

            var position = rectTransform.position;
            // Only the world y position is copied, so the pop-up stays in its column and lines up
            // with the brush.
            position.y             = currentBrush.transform.position.y;
            rectTransform.position = position;
            
            UpdateVisual();
            uiItem.SetVisibility(true);
            StartClose(hideDelay);
        }

        public void Hide()
        {
            if (closeRoutine != null)
            {
                StopCoroutine(closeRoutine);
                closeRoutine = null;
            }
            uiItem.SetVisibility(false);
        }

        public void HideInstant()
        {
            if (closeRoutine != null)
            {
                StopCoroutine(closeRoutine);
                closeRoutine = null;
            }
            uiItem.SetInstantVisibility(false);
        }
        
        
        /// <summary>
        /// The size uses CurrentScale's 1-based numbering, so 1 selects the first entry of the
        /// brush's scales.
        /// </summary>
        public void SelectSize(int size)
        {
            currentBrush.CurrentScale = size;
            UpdateVisual();
            OnSizeChanged?.Invoke();
            StartClose(hideDelay);
        }

        public void UpdateVisual()
        {
            if (currentBrush == null)
            {
                return;
            }
            
            for (int i = 0; i < scaleImages.Count; i++)
            {
                // Image i lights up for step i + 1. With CurrentScale 3, the image at index 2
                // takes the brush's view color and the rest use defaultColor. A CurrentScale
                // outside the image range leaves every image at the default.
                scaleImages[i].color = i == currentBrush.CurrentScale - 1 ? currentBrush.ViewColor : defaultColor;
            }
        }
        
        void StartClose(float duration)
        {
            if (closeRoutine != null)
            {
                // Stopping the old routine before starting a new one keeps a single hide timer
                // running.
                StopCoroutine(closeRoutine);
            }

            closeRoutine = StartCoroutine(CloseRoutine(duration));
        }
        
        IEnumerator CloseRoutine(float duration)
        {
            yield return new WaitForSeconds(duration);
            Hide();
        }
    }
}
