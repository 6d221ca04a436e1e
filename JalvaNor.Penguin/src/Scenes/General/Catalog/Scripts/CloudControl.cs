/*
 * Resizes a header to fit the first two children of a content container: 80 plus the first child's
 * height, plus 32, plus the second child's height.
 */
using System.Collections;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
    public class CloudControl : MonoBehaviour
    {
        [SerializeField]
        private RectTransform content;

        [SerializeField]
        private RectTransform headerItem;

        public void UpdateSize()
        {
            // With fewer than two children there is nothing to measure, so the header keeps its
            // size.
            if (this.content.childCount < 2) {
                return;
            }

            this.StartCoroutine(UpdateSizeRoutine());
        }

        private IEnumerator UpdateSizeRoutine()
        {
            // Waiting for the end of the frame lets layout settle the children's heights before
            // they are read. For example, heights 100 and 50 give 262.
            yield return new WaitForEndOfFrame();
            var size = 80f;
            size += ((RectTransform)content.GetChild(0)).rect.height;
            size += 32f;
            size += ((RectTransform)content.GetChild(1)).rect.height;
            this.headerItem.sizeDelta = new Vector2(0, size);
        }
    }
}
