/*
 * Shows progress by setting an Image's fillAmount, which Unity clamps to the range 0 to 1; nothing
 * happens when no image is assigned.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI
{
    public class ProgressBar : Scripts.Components.Progress
    {
        /// <summary>
        /// Keeps values that were saved under the field name "progress".
        /// </summary>
        [FormerlySerializedAs("progress")] [SerializeField] protected Image progressImage;

        public override void SetProgress(float progress)
        {
            if (progressImage != null)
            {
                progressImage.fillAmount = progress;
            }
        }
    }
}
