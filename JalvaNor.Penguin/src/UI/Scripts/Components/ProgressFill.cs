/*
 * Shows progress by setting anchorMax.x to the fraction, so 0.25 puts the bar's right anchor a
 * quarter of the way across its parent; the pivot sits at the left middle and values are not
 * clamped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts.Components 
{
    public class ProgressFill : Progress
    {   
        [SerializeField]
        private RectTransform progressImage;
        
        public override void SetProgress(float progress)
        {   
            if(progressImage == null) {
                return;
            }

            progressImage.pivot = Vector2.up * 0.5f;
            progressImage.anchoredPosition = Vector2.zero;
            progressImage.anchorMax = new Vector2(progress, 1f);
        }
    }
}
