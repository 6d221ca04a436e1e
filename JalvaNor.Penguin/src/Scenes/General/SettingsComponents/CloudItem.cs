/*
 * Shows the download state of one catalog item row in the settings list by switching between four
 * nested display behaviours. Subscribe hooks the row to a shared CloudDownload whose events carry
 * the catalog item they concern. Each handler ignores events for other items by comparing against
 * View.GetData(). Scheduling, start, cancel and failure swap the behaviour through SetBehaviour,
 * progress stretches the bar, and completion removes the row from its category. Awake hides every
 * container and installs the default behaviour that later swaps clean up.
 */
using JalvaNor.Penguin.Source.Model;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    [RequireComponent(typeof(SettingsContentItemView))]
    public class CloudItem : MonoBehaviour
    {
        /// <summary>
        /// Each of these containers is switched on and off by the nested behaviours below;
        /// subTextContainer is the only one two behaviours share (default and scheduled).
        /// </summary>
        [SerializeField] private GameObject toggleContainer;
        [SerializeField] private GameObject scheduledContainer;
        [SerializeField] private GameObject downloadingContainer;
        [SerializeField] private GameObject failedContainer;

        [SerializeField] private GameObject subTextContainer;
        [SerializeField] private GameObject failedTextContainer;

        [SerializeField] private GameObject progressContainer;
        [SerializeField] private RectTransform progressBar;

        /// <summary>
        /// The behaviour whose containers are showing; after Awake it is never null, because
        /// SetBehaviour ignores null.
        /// </summary>
        private CloudItemBehaviour currentBehaviour;
        /// <summary>
        /// Kept so OnDestroy can unsubscribe and CheckProgressVisual can detach itself; Subscribe
        /// overwrites it, so only the latest download is remembered.
        /// </summary>
        private CloudDownload cachedCloudDownload;

        /// <summary>
        /// Looked up on each access; RequireComponent on the class keeps the component present on
        /// this object.
        /// </summary>
        private SettingsContentItemView View => GetComponent<SettingsContentItemView>();

        private void Awake()
        {
            // Everything starts hidden so the default behaviour's Setup alone decides what is
            // visible; with no current behaviour yet, SetBehaviour skips Cleanup.
            toggleContainer.SetActive(false);
            scheduledContainer.SetActive(false);
            downloadingContainer.SetActive(false);
            failedContainer.SetActive(false);

            subTextContainer.SetActive(false);
            progressContainer.SetActive(false);
            failedTextContainer.SetActive(false);

            SetBehaviour(new CloudItemDefaultBehaviour(this));
        }

        /// <summary>
        /// Unsubscribe reads the cached download, so an item that was never subscribed has nothing
        /// to unsubscribe from.
        /// </summary>
        private void OnDestroy()
        {
            if (cachedCloudDownload != null) Unsubscribe(cachedCloudDownload);
        }

        public void Subscribe(CloudDownload cloudDownload)
        {
            cachedCloudDownload = cloudDownload;
            // OnProgressDownload gets two handlers: SetProgress updates the bar on every report,
            // while CheckProgressVisual stays attached only until its first report for this row.
            cloudDownload.OnBegin += ScheduleDownload;
            cloudDownload.OnBeginDownload += StartDownloading;
            cloudDownload.OnProgressDownload += SetProgress;
            cloudDownload.OnCancelDownload += CancelDownload;
            cloudDownload.OnFailedDownload += FailedDownload;
            cloudDownload.OnCompleteDownload += CompleteDownload;
            cloudDownload.OnProgressDownload += CheckProgressVisual;
        }
        
        public void Unsubscribe(CloudDownload cloudDownload)
        {
            // Expects the same download that was passed to Subscribe; removing CheckProgressVisual
            // after it already detached itself does nothing for C# delegates.
            cloudDownload.OnBegin -= ScheduleDownload;
            cloudDownload.OnBeginDownload -= StartDownloading;
            cloudDownload.OnProgressDownload -= SetProgress;
            cloudDownload.OnCancelDownload -= CancelDownload;
            cloudDownload.OnFailedDownload -= FailedDownload;
            cloudDownload.OnCompleteDownload -= CompleteDownload;
            cloudDownload.OnProgressDownload -= CheckProgressVisual;
        }

        public void ResetBehaviour()
        {
            // Public way back to the idle look; the current behaviour's Cleanup runs first.
            SetBehaviour(new CloudItemDefaultBehaviour(this));
        }

        private void ScheduleDownload(CloudDownload cloudDownload)
        {
            // OnBegin carries no item, so the row asks the download whether its own data is the
            // one scheduled.
            if (!cloudDownload.IsScheduled(View.GetData())) return;
            
            SetBehaviour(new CloudItemScheduledBehaviour(this));
        }

        private void StartDownloading(CloudDownload cloudDownload, WapitiCatalogItem wapitiCatalogItem)
        {
            // Every download event reaches every subscribed row, so each item handler returns
            // early unless the event's item is this row's data.
            if (wapitiCatalogItem != View.GetData()) return;
            
            SetBehaviour(new CloudItemDownloadingBehaviour(this));
        }

        private void CancelDownload(CloudDownload cloudDownload, WapitiCatalogItem wapitiCatalogItem)
        {
            if (wapitiCatalogItem != View.GetData()) return;
            
            SetBehaviour(new CloudItemDefaultBehaviour(this));
        }

        private void FailedDownload(CloudDownload cloudDownload, WapitiCatalogItem wapitiCatalogItem)
        {
            if (wapitiCatalogItem != View.GetData()) return;
            
            SetBehaviour(new CloudItemFailedBehaviour(this));
        }

        private void CompleteDownload(CloudDownload cloudDownload, WapitiCatalogItem wapitiCatalogItem)
        {
            if (wapitiCatalogItem != View.GetData()) return;
            
            // Remove destroys this row's game object immediately, so nothing on this component
            // should be used after this call.
            View.Category.Remove(View);
        }

        private void SetProgress(CloudDownload cloudDownload, WapitiCatalogItem wapitiCatalogItem, float progress)
        {
            if (wapitiCatalogItem != View.GetData()) return;
            
            // Only the right anchor moves, so progress is a 0 to 1 fraction; with anchorMin.x at
            // 0, a progress of 0.25 fills a quarter of the parent's width.
            progressBar.anchorMax = new Vector2(progress, 1);
        }

        private void CheckProgressVisual(CloudDownload cloudDownload, WapitiCatalogItem wapitiCatalogItem, float progress)
        {
            if (wapitiCatalogItem != View.GetData()) return;
                
            // A row that missed OnBeginDownload still switches to downloading once positive
            // progress arrives for its item; the type check avoids rerunning Setup, which would
            // reset the bar to zero.
            if (progress > 0 && currentBehaviour.GetType() != typeof(CloudItemDownloadingBehaviour))
            {
                SetBehaviour(new CloudItemDownloadingBehaviour(this));
            }
            
            // Detaches after the first report for this item, whatever its value: a first report of
            // 0 means no switch, and later reports are not checked here.
            cachedCloudDownload.OnProgressDownload -= CheckProgressVisual;
        }
        
        /// <summary>
        /// Cleanup runs before Setup because behaviours share containers: going from default to
        /// scheduled, the reverse order would let the default Cleanup hide subTextContainer right
        /// after the scheduled Setup showed it. A null behaviour leaves the current one in place.
        /// </summary>
        private void SetBehaviour(CloudItemBehaviour behaviour)
        {
            if (behaviour == null) return;
            
            currentBehaviour?.Cleanup();
            behaviour.Setup();
            currentBehaviour = behaviour;
        }

        private class CloudItemDefaultBehaviour : CloudItemBehaviour
        {
            public CloudItemDefaultBehaviour(CloudItem view) : base(view) { }
            public override void Setup()
            {
                View.toggleContainer.SetActive(true);
                View.subTextContainer.SetActive(true);
            }
            public override void Cleanup()
            {
                View.toggleContainer.SetActive(false);
                View.subTextContainer.SetActive(false);
            }
        }
        
        private class CloudItemScheduledBehaviour : CloudItemBehaviour
        {
            public CloudItemScheduledBehaviour(CloudItem view) : base(view) { }
            public override void Setup()
            {
                View.scheduledContainer.SetActive(true);
                View.subTextContainer.SetActive(true);
            }
            public override void Cleanup()
            {
                View.scheduledContainer.SetActive(false);
                View.subTextContainer.SetActive(false);
            }
        }
        
        private class CloudItemDownloadingBehaviour : CloudItemBehaviour
        {
            public CloudItemDownloadingBehaviour(CloudItem view) : base(view) { }
            public override void Setup()
            {
                View.downloadingContainer.SetActive(true);
                View.progressContainer.SetActive(true);
                // Each entry into downloading restarts the bar at zero width, and SetProgress
                // grows it from there.
                View.progressBar.anchorMax = new Vector2(0, 1);
            }
            public override void Cleanup()
            {
                View.downloadingContainer.SetActive(false);
                View.progressContainer.SetActive(false);
            }
        }
        
        private class CloudItemFailedBehaviour : CloudItemBehaviour
        {
            public CloudItemFailedBehaviour(CloudItem view) : base(view) { }
            public override void Setup()
            {
                View.failedContainer.SetActive(true);
                View.failedTextContainer.SetActive(true);
            }
            public override void Cleanup()
            {
                View.failedContainer.SetActive(false);
                View.failedTextContainer.SetActive(false);
            }
        }
    }
}
