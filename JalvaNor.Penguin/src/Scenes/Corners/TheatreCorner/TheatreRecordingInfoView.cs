/*
 * Rebuilds a row of background thumbnails from the container's first child, then fades in the view
 * once base loading completes.
 */
using System.Collections;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner {
    public class TheatreRecordingInfoView : SimpleView {
        [SerializeField] private UiItemBase view;
        [SerializeField] private UiItemSequential backgroundThumbnailsContainer;

        protected override IEnumerator Load() {
            UiItem background = backgroundThumbnailsContainer.transform.GetChild(0).GetComponent<UiItem>();
            // The first child serves as a template: other children are removed, it is cloned
            // background_count times (default 5) and is then destroyed, leaving only the clones.
            backgroundThumbnailsContainer.transform.DestroyAllChildrenBut(background.transform);
            
            int backgroundCount = ViewData.GetMeta("background_count", 5);
            for (int i = 0; i < backgroundCount; i++) {
                UiItem backgroundThumbnail = Instantiate(background, background.transform.parent);
                backgroundThumbnailsContainer.Add(backgroundThumbnail);
            }
            Destroy(background.gameObject);
            view.SetInstantVisibility(false);
            
            yield return base.Load();
            
            view.SetVisibility(true);
        }
    }
}
