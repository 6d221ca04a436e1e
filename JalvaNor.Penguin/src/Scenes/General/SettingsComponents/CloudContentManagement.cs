/*
 * Shows the user's cloud catalog items on a settings screen, sorted into categories by license and
 * product type, and lets the user download a selection. CloudContentManagement builds one view per
 * item, sums the sizes of the selected views for a confirmation popup, and hands the chosen items
 * to one shared CloudDownload. CloudDownload first activates every item, then refreshes the
 * activation list once all activations have reported, then downloads each item that activated. Two
 * counters track outstanding activations and downloads, and OnEnd fires when the download counter
 * reaches zero. The screen switches between a default behaviour and a downloading behaviour on the
 * OnBegin and OnEnd events.
 */
using UnityEngine;
using System.Collections.Generic;
using JalvaNor.Penguin.Managers;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Penguin.Source.Controllers;
using UnityEngine.UI;
using UnityEngine.Events;
using JalvaNor.Penguin.Scenes.General.Popup;
using System;
using JalvaNor.Penguin.Source.Model;
using System.ComponentModel;
using JalvaNor.Penguin.Source.Download;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Utils;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents {
    public class CloudContentManagement : ContentManagement {

        #region UnityEditorVariables

        /// <summary>
        /// Made visible only by the default behaviour's Setup; Awake and that behaviour's Cleanup
        /// hide it.
        /// </summary>
        [SerializeField] private GameObject selectAllContainer;
		[SerializeField] private GameObject downloadingContainer;
		[SerializeField] private CanvasGroup itemContainer;

        [Header("Buttons")]
        [SerializeField] private Button downloadSelectionButton;
        [SerializeField] private Button cancelDownloadButton;

        [Header("Content categories")]
        [SerializeField] private ContentManagementCategory purchased;
        [SerializeField] private ContentManagementCategory borrowed;
        [SerializeField] private ContentManagementCategory demo;
        [SerializeField] private ContentManagementCategory updates;
        [SerializeField] private ContentManagementCategory pb;
        [SerializeField] private ContentManagementCategory avi;

        [Header("Offline mode")]
        [SerializeField] private GameObject offlineModeView;

        #endregion

        /// <summary>
        /// Guards AddDownloadListeners and ClearDownloadListeners so the handlers are attached to
        /// cloudDownload at most once, even if OnEnable runs again without OnDisable in between.
        /// </summary>
        bool isSubscribed = false;

        #region UnityEvents

        /// <summary>
        /// Every control starts hidden, and the offline view follows AppController's offline flag.
        /// The default behaviour's Setup is what shows the select-all container and the download
        /// button.
        /// </summary>
        protected override void Awake() {
			base.Awake();

			this.selectAllContainer.gameObject.SetActive(false);
			this.downloadingContainer.gameObject.SetActive(false);
			this.downloadSelectionButton.gameObject.SetActive(false);
			this.cancelDownloadButton.gameObject.SetActive(false);
			this.offlineModeView.gameObject.SetActive(AppController.Instance.OfflineModus);

            SetBehaviour(new CloudContentManagementDefaultBehaviour(this));
		}

		/// <summary>
		/// Button and download listeners are attached on enable and removed on disable, so a
		/// disabled screen receives no clicks or download events.
		/// </summary>
		protected override void OnEnable() {
			base.OnEnable();

            this.downloadSelectionButton.onClick.AddListener(this.RequestDownloadSelection);
            this.cancelDownloadButton.onClick.AddListener(this.RequestCancelDownload);

            this.AddDownloadListeners();
		}

		protected override void OnDisable() {
			base.OnDisable();

            this.downloadSelectionButton.onClick.RemoveListener(this.RequestDownloadSelection);
            this.cancelDownloadButton.onClick.RemoveListener(this.RequestCancelDownload);

            this.ClearDownloadListeners();
		}

		#endregion

		#region private Load...

		/// <summary>
		/// Add order matters: Selection concatenates views category by category in this order, so
		/// in a mixed selection purchased items are activated first and subscription items last.
		/// </summary>
		protected override void LoadBehaviours() {
			this.categories.Add(this.purchased);
			this.categories.Add(this.borrowed);
			this.categories.Add(this.demo);
			this.categories.Add(this.updates);
			this.categories.Add(this.pb);
			this.categories.Add(this.avi);
		}

		/// <summary>
		/// In offline mode no item views are built.
		/// </summary>
		protected override void LoadContent() {
            if(AppController.Instance.OfflineModus)
                return;
            
			var items = CatalogManager.Instance.GetSettingsContentDownloadList();
            var listDownloads = new List<WapitiCatalogItem>();

			foreach (var item in items) {
				this.InstantiateItemView(item);
                // An item whose product already has a download in ProductDownloadController is
                // collected, so that once all views exist the shared CloudDownload runs again for
                // those items.
                if (ProductDownloadController.GetProductDownload(item.ProductKey) != null)
                    listDownloads.Add(item);
            }

            AnyValueChangedEvent(false);

            if(listDownloads.Count > 0) {
                StartDownload(listDownloads);
            }
        }

        /// <summary>
        /// Picks one category per item, and the first match wins. An available update beats any
        /// license; next comes the license, then subscription eligibility. Example: a borrowed item
        /// with UpdateAvailable lands in updates, not borrowed. Items that match no case, such as a
        /// purchased non-Book or a subscribed item of another book type, get no view and no toggle
        /// listener.
        /// </summary>
        protected override void InstantiateItemView(WapitiCatalogItem item) {

            SettingsContentItemView instance = null;

			// The current activation's license takes precedence; LicenseToActivate only counts
			// when there is no activation or its license is null.
			var license = item.Activation?.License ?? item.LicenseToActivate;
			var product = item.Product;

			if (item.UpdateAvailable) {

				instance = this.updates.Create();

			} else if (license != null) {

				switch (license.Type) {

					case WapitiLicense.WapitiLicenseType.Purchased:

						// Purchased items are shown only when the product type is Book. Other
						// purchased items get no view.
						if (product.ProductType == WapitiProduct.WapitiProductType.Book) {
							instance = this.purchased.Create();
						}

						break;

					case WapitiLicense.WapitiLicenseType.Borrowed:
						instance = this.borrowed.Create();
						break;

					case WapitiLicense.WapitiLicenseType.Demo:
						instance = this.demo.Create();
						break;

					case WapitiLicense.WapitiLicenseType.Subscribed:
						switch (product.BookType) {

							case WapitiProduct.WapitiProductBookType.Picture:
								instance = this.pb.Create();
								break;
							
							case WapitiProduct.WapitiProductBookType.Avi:
								instance = this.avi.Create();
								break;
						}
						break;
				}

			} else if (item.CanActivateWithSubscription) {

				switch (product.BookType) {

					case WapitiProduct.WapitiProductBookType.Picture:
						instance = this.pb.Create();
						break;

					case WapitiProduct.WapitiProductBookType.Avi:
						instance = this.avi.Create();
                        break;
                }
            }

			if (instance == null) {
				return;
			}

			instance.SetData(item);
            instance.RefreshData();

            // Views that carry a CloudItem are given the one shared cloudDownload through
            // Subscribe.
            var cloudItem = instance.GetComponent<CloudItem>();
			if (cloudItem != null) {
				cloudItem.Subscribe(this.cloudDownload);
			}
			instance.Toggle.onValueChanged.AddListener(this.AnyValueChangedEvent);
		}

        /// <summary>
        /// Makes the download button interactable exactly when anySelected is true.
        /// </summary>
        protected override void AnySelected(bool anySelected) {
            this.downloadSelectionButton.GetComponent<ContentManagementInteractable>().SetInteractable(anySelected);
        }

		#endregion

		#region private Button EventHandlers

		/// <summary>
		/// One CloudDownload per screen, reused for every run. Begin resets its per-run state, and
		/// the readonly field keeps item subscriptions pointing at the same object.
		/// </summary>
		private readonly CloudDownload cloudDownload = new CloudDownload();

		/// <summary>
		/// Sums GetFileSize(true) over all categories. There are three outcomes: without internet,
		/// a notice with only a continue button; on mobile data, a warning that includes the total
		/// size; otherwise a plain confirmation with the size. Only the last two offer
		/// DownloadSelection. Example: 120 MB in purchased plus 30 MB in demo shows 150 MB in the
		/// formatted text.
		/// </summary>
		private void RequestDownloadSelection() {
			long fileSize = 0;
			foreach (var category in this.categories) {
                fileSize += category.GetFileSize(true);
			}

			// The no-internet case is tested first, so the carrier branch is only reached when
			// ConnectionController reports a connection.
			if (!ConnectionController.HasInternet()) {
				PopupView.Show(
					LanguageManager.Instance.GetLocalisedString("settings.content.confirmation.selection.download.title"),
					LanguageManager.Instance.GetLocalisedString("settings.content.confirmation.selection.download.notreachable.desc"),
					LanguageManager.Instance.GetLocalisedString("popup.continue")
				);
			} else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
				PopupView.Show(
					LanguageManager.Instance.GetLocalisedString("settings.content.confirmation.selection.download.title"),
					string.Format(LanguageManager.Instance.GetLocalisedString("settings.content.confirmation.selection.download.carrier.desc"), FileSize.Format(fileSize)),
					LanguageManager.Instance.GetLocalisedString("popup.cancel"), null,
					LanguageManager.Instance.GetLocalisedString("popup.download"), this.DownloadSelection
				);
			} else {
				PopupView.Show(
					LanguageManager.Instance.GetLocalisedString("settings.content.confirmation.selection.download.title"),
					string.Format(LanguageManager.Instance.GetLocalisedString("settings.content.confirmation.selection.download.desc"), FileSize.Format(fileSize)),
					LanguageManager.Instance.GetLocalisedString("popup.cancel"), null,
					LanguageManager.Instance.GetLocalisedString("popup.download"), this.DownloadSelection
				);
			}
		}

		/// <summary>
		/// CancelDownload runs only if the user picks yes; no does nothing.
		/// </summary>
		private void RequestCancelDownload() {
			PopupView.Show(
				LanguageManager.Instance.GetLocalisedString("settings.content.confirmation.download.cancel.title"),
				LanguageManager.Instance.GetLocalisedString("settings.content.confirmation.download.cancel.desc"),
				LanguageManager.Instance.GetLocalisedString("popup.no"), null,
				LanguageManager.Instance.GetLocalisedString("popup.yes"), this.CancelDownload
			);
		}

		/// <summary>
		/// Downloads the data behind every selected view, then logs analytics. When select-all is
		/// on, one "all" event is sent; otherwise one event goes out per category whose own toggle
		/// is on. Example: with the purchased and demo toggles on, two events carry their
		/// NamedType. Items picked while their category toggle is off add no event.
		/// </summary>
		private void DownloadSelection() {
			var items = new List<WapitiCatalogItem>();
			var selectedItems = this.Selection();
			foreach (var selectedItem in selectedItems) { 
				items.Add(selectedItem.GetData());
			}

			// Begin raises OnBegin synchronously, so the downloading behaviour may already be set
			// when the analytics below are sent.
			this.StartDownload(items);

			if (this.selectAllToggle.Toggle.isOn) {
				PenguinAnalytics.Custom("contentmanagement_download", new Dictionary<string, object>() {
					{"type", "all"}
				});
			} else {
				foreach (var category in this.categories) {
					if (category.Toggle.Toggle.isOn) {
						PenguinAnalytics.Custom("contentmanagement_download", new Dictionary<string, object>() {
							{"type", category.NamedType}
						});
					}
				}
			}
		}

		/// <summary>
		/// Every run, whether started from a selection or resumed from LoadContent, goes through
		/// here.
		/// </summary>
		private void StartDownload(List<WapitiCatalogItem> items) {
			this.cloudDownload.Begin(items);
		}

		#endregion

		#region private Listeners

		private void AddDownloadListeners() {
            if(this.isSubscribed) {
                return;
            }

            this.cloudDownload.OnCompleteDownload += this.CloudDownload_OnCompleteDownload;
            this.cloudDownload.OnBegin += this.CloudDownload_OnBegin;
            this.cloudDownload.OnEnd += this.CloudDownload_OnEnd;

            this.isSubscribed = true;
        }

		private void ClearDownloadListeners() {
            if(!this.isSubscribed) {
                return;
            }

            this.cloudDownload.OnCompleteDownload -= this.CloudDownload_OnCompleteDownload;
            this.cloudDownload.OnBegin -= this.CloudDownload_OnBegin;
            this.cloudDownload.OnEnd -= this.CloudDownload_OnEnd;

            this.isSubscribed = false;
        }

        /// <summary>
        /// Each finished item triggers a reload of local bundles and then, in its callback, a
        /// refresh of catalog items. This happens per item, not once per run.
        /// </summary>
        private void CloudDownload_OnCompleteDownload(CloudDownload sender, WapitiCatalogItem wapitiCatalogItem) {
			CatalogManager.Instance.ReloadLocalBundles(() => {
				CatalogManager.Instance.UpdateCatalogItems();
            });
        }

		/// <summary>
		/// Keeps the screen awake for the whole run. The downloading behaviour also stops taps from
		/// reaching item views.
		/// </summary>
		private void CloudDownload_OnBegin(CloudDownload sender) {
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			EventController.ContentManagementDownload(true);
			this.SetBehaviour(new CloudContentManagementDownloadingBehaviour(this));
		}

		/// <summary>
		/// Restores system sleep and resets the CloudItem behaviour of each still-selected view.
		/// Failures are reported in one popup, then the screen returns to the default behaviour.
		/// Fails counts every failure event of the run, activation or download, so two failed items
		/// still show a single popup.
		/// </summary>
		private void CloudDownload_OnEnd(CloudDownload sender) {
			Screen.sleepTimeout = SleepTimeout.SystemSetting;

			foreach (var selectedItem in Selection()) {
				selectedItem.GetComponent<CloudItem>().ResetBehaviour();
            }


            if (sender.Fails > 0) {
				PopupView.Show(
					LanguageManager.Instance.GetLocalisedString("settings.content.failed.download.title"),
					LanguageManager.Instance.GetLocalisedString("settings.content.failed.download.desc"),
					LanguageManager.Instance.GetLocalisedString("popup.continue")
				);
			}

			this.SetBehaviour(new CloudContentManagementDefaultBehaviour(this));
			EventController.ContentManagementDownload(false);
		}

		/// <summary>
		/// Stop zeroes Fails before OnEnd is invoked directly here, so a cancelled run never shows
		/// the failure popup, even if items had failed earlier.
		/// </summary>
		private void CancelDownload() {
            if(cloudDownload != null) {
                cloudDownload.Stop();
                this.CloudDownload_OnEnd(cloudDownload);
            }

            this.SetBehaviour(new CloudContentManagementDefaultBehaviour(this));
		}

		#endregion

		#region Common functionalities

		/// <summary>
		/// Concatenates the selections in the category order set by LoadBehaviours.
		/// </summary>
		protected override List<SettingsContentItemView> Selection() {
			var items = new List<SettingsContentItemView>();
			foreach (var category in this.categories) {
				items.AddRange(category.Selection);
			}

			return items;
		}

		/// <summary>
		/// After the categories are emptied, every toggle is cleared through select-all.
		/// </summary>
		protected override void ClearAllContent() {
			foreach (var category in this.categories) {
				category.Clear();
			}

			this.selectAllToggle.SetAllTogglesValues(false);
		}

		protected override void CheckAllSizes() {
			foreach (var category in this.categories) {
				category.UpdateFileSizeLabel();
			}
		}

		/// <summary>
		/// Default state: select-all and the download button are visible. Cleanup hides them again.
		/// </summary>
		private class CloudContentManagementDefaultBehaviour : ContentManagementBehaviour {

			protected CloudContentManagement View {
				get;
			}

			public CloudContentManagementDefaultBehaviour(CloudContentManagement view) {
				this.View = view;
			}

			public override void Setup() {
				this.View.selectAllContainer.gameObject.SetActive(true);
				this.View.downloadSelectionButton.gameObject.SetActive(true);
			}

			public override void Cleanup() {
				this.View.selectAllContainer.gameObject.SetActive(false);
				this.View.downloadSelectionButton.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Downloading state: the progress container and cancel button are shown, and
		/// blocksRaycasts is turned off on the item container so items cannot be toggled during a
		/// run. Cleanup restores input.
		/// </summary>
		private class CloudContentManagementDownloadingBehaviour : ContentManagementBehaviour {

			protected CloudContentManagement View {
				get;
			}

			public CloudContentManagementDownloadingBehaviour(CloudContentManagement view) {
				this.View = view;
			}

			public override void Setup() {
				this.View.downloadingContainer.gameObject.SetActive(true);
				this.View.cancelDownloadButton.gameObject.SetActive(true);
				this.View.itemContainer.blocksRaycasts = false;
			}

			public override void Cleanup() {
				this.View.downloadingContainer.gameObject.SetActive(false);
				this.View.cancelDownloadButton.gameObject.SetActive(false);
				this.View.itemContainer.blocksRaycasts = true;
			}
		}

		#endregion
	}

	/// <summary>
	/// Runs one batch: activate each item, refresh activations, then download each activated item.
	/// It raises per-item events, with OnBegin and OnEnd around the batch. Begin replaces the list
	/// and counters, so only one batch is tracked at a time.
	/// </summary>
	public class CloudDownload {

		private const string TAG = "CloudDownload";

		#region public Events

		/// <summary>
		/// OnBegin fires at the start of every Begin, even for an empty list. OnEnd fires when the
		/// download counter reaches zero, when the activation refresh fails, or at once for an
		/// empty list.
		/// </summary>
		public event Action<CloudDownload> OnBegin;
		public event Action<CloudDownload> OnEnd;

		public event Action<CloudDownload, WapitiCatalogItem> OnBeginDownload;
        public event Action<CloudDownload, WapitiCatalogItem, float> OnProgressDownload;
        public event Action<CloudDownload, WapitiCatalogItem> OnCancelDownload;
        public event Action<CloudDownload, WapitiCatalogItem> OnCompleteDownload;
		public event Action<CloudDownload, WapitiCatalogItem> OnFailedDownload;
        /// <summary>
        /// Number of OnFailedDownload events since the last Begin or Stop, counted by the handler
        /// attached in the constructor.
        /// </summary>
        public int Fails { get; private set; }

        #endregion

		#region private Variables

		/// <summary>
		/// The list passed to Begin; download callbacks are also mapped back to these items by
		/// product key.
		/// </summary>
		private List<WapitiCatalogItem> downloadingItems;
		/// <summary>
		/// Activations not yet reported. When this reaches zero, the activation list is refreshed
		/// and downloads start.
		/// </summary>
		private int runningActivations;
		/// <summary>
		/// Items whose download has not yet completed, been cancelled or been written off after a
		/// failed activation. OnEnd fires when this reaches zero.
		/// </summary>
		private int runningDownloads;
		/// <summary>
		/// Items whose activation reported an exception; they are skipped when downloads start.
		/// </summary>
		private readonly HashSet<WapitiCatalogItem> failedActivations = new HashSet<WapitiCatalogItem>();
		
		#endregion
				
		public CloudDownload() {
			// Attached in the constructor, before any outside subscriber, so Fails is already
			// incremented when their handlers run.
			this.OnFailedDownload += (download, item) => Fails++;
		}

		/// <summary>
		/// Example: three items set both counters to 3. Each activation result lowers the
		/// activation counter, and the third result triggers the refresh and the downloads.
		/// </summary>
		public void Begin(List<WapitiCatalogItem> list) {
			this.downloadingItems = list;
			this.Fails = 0;
			this.failedActivations.Clear();
			// Raised before the empty check, so listeners enter the downloading state even when
			// the call ends at once with OnEnd.
			this.OnBegin?.Invoke(this);

			if (list == null || list.Count == 0) {
				PLog.Error(TAG, "list is null or empty, what are we doing here?", "Begin");
				this.OnEnd?.Invoke(this);
				return;
			}

			this.runningDownloads = this.downloadingItems.Count;
			this.runningActivations = this.downloadingItems.Count;

			foreach (var catalogItem in this.downloadingItems) {
				this.Activate(catalogItem, this.ActivateComplete);
        	}
		}

		/// <summary>
		/// Cancels every download in ProductDownloadController, not only this batch's, and zeroes
		/// Fails. It raises no OnEnd itself.
		/// </summary>
		public void Stop() {
            ProductDownloadController.CancelAllDownloads();
            this.Fails = 0;
        }

		/// <summary>
		/// Checks membership in the list from the last Begin.
		/// </summary>
		public bool IsScheduled(WapitiCatalogItem item) {
            return this.downloadingItems.Contains(item);
        }

		#region Activate

		/// <summary>
		/// Items already activated and not awaiting an update complete at once with no exception.
		/// Otherwise subscription activation is preferred over LicenseToActivate. An item with
		/// neither is counted as a failed activation.
		/// </summary>
		private void Activate(WapitiCatalogItem wapitiCatalogItem, UnityAction<WapitiCatalogItem, ServiceException> onActivationComplete) {
			if (wapitiCatalogItem == null) {
				PLog.Error(TAG, "wapitiCatalogItem is null!", "Activate");
				this.CheckRunningActivations();
				this.OnFailedDownload?.Invoke(this, wapitiCatalogItem);
				return;
			}
		
			if (wapitiCatalogItem.Activation != null && !wapitiCatalogItem.UpdateAvailable) {
				onActivationComplete.Invoke(wapitiCatalogItem, null);
				return;
			}

			if (wapitiCatalogItem.CanActivateWithSubscription) {
				wapitiCatalogItem.ActivateWithSubscription(e => onActivationComplete?.Invoke(wapitiCatalogItem, e), false);
			} else if (wapitiCatalogItem.LicenseToActivate != null) {
				wapitiCatalogItem.ActivateWithSpecificLicense(wapitiCatalogItem.LicenseToActivate, e => onActivationComplete?.Invoke(wapitiCatalogItem, e), false);
			} else {
				PLog.Error(TAG, "There is no license to activate!", "Activate");
				this.CheckRunningActivations();
				this.OnFailedDownload?.Invoke(this, wapitiCatalogItem);
			}
		}

		/// <summary>
		/// The item is recorded as failed before the counter drops, because the last drop starts
		/// the download loop, which must already skip it. A failed item will never download, so the
		/// download counter is lowered here as well. Example: with three items and one failure,
		/// downloads go from 3 to 2, and the two successful downloads bring it to 0, firing OnEnd.
		/// </summary>
		private void ActivateComplete(WapitiCatalogItem catalogItem, ServiceException exception) {
			if (exception != null) {
				this.failedActivations.Add(catalogItem);
			}
			this.CheckRunningActivations();

			if (exception != null) {
				this.OnFailedDownload?.Invoke(this, catalogItem);
				this.CheckRunningDownloads();
				return;
			}
		}
		#endregion

		#region Download

		private void Download(WapitiCatalogItem wapitiCatalogItem) {

			if (wapitiCatalogItem == null) {
                PLog.Error(TAG, "wapitiCatalogItem parameter is null!", "Download");
                this.OnFailedDownload?.Invoke(this, null);
                this.CheckRunningDownloads();
                return;
            }

            // If there is an update available, we first request to delete the bundle
            if (wapitiCatalogItem.UpdateAvailable) {
                // Deleting the old bundle by UpdateKey and clearing Bundle sends the item down the
                // fresh-download branch below.
                CatalogManager.Instance.DeleteBundle(wapitiCatalogItem.UpdateKey);
                wapitiCatalogItem.Bundle = null;
            }

            if (wapitiCatalogItem.Bundle == null) {

                // The handlers attached here are removed again in the complete and cancel
                // callbacks.
                IProductDownload download = ProductDownloadController.DownloadProduct(wapitiCatalogItem.Activation);
                download.Complete += this.OnProductDownloadComplete;
                download.Cancelled += this.OnProductDownloadCancelled;
                download.Progress += this.OnProductDownloadProgress;
                download.Start += this.OnProductDownloadStart;

            } else {
                // An already present bundle counts as complete without downloading.
                UnityThread.ExecuteInUpdate(() => {
                    this.OnCompleteDownload?.Invoke(this, wapitiCatalogItem);
                    this.CheckRunningDownloads();
                });
            }
        }

        /// <summary>
        /// Each download callback goes through UnityThread.ExecuteInUpdate before raising an event,
        /// and the item is found by the download's product key.
        /// </summary>
        private void OnProductDownloadStart(IProductDownload sender) {
            UnityThread.ExecuteInUpdate(() => this.OnBeginDownload?.Invoke(this, this.GetCatalogItemForDownload(sender)));
        }

        /// <summary>
        /// Detaches all four handlers, then reports failure or success (success also sends a
        /// product_download analytics event) and lowers the download counter once.
        /// </summary>
        private void OnProductDownloadComplete(IProductDownload sender, ServiceException exception) {
            UnityThread.ExecuteInUpdate(() => {
                sender.Complete -= this.OnProductDownloadComplete;
                sender.Cancelled -= this.OnProductDownloadCancelled;
                sender.Progress -= this.OnProductDownloadProgress;
                sender.Start -= this.OnProductDownloadStart;

                WapitiCatalogItem item = this.GetCatalogItemForDownload(sender);
                if (exception != null) {
                    this.OnFailedDownload?.Invoke(this, item);
                } else {
                    PenguinAnalytics.Custom("product_download", PenguinAnalytics.GetCatalogItemAnalyticsData(item));
                    this.OnCompleteDownload?.Invoke(this, item);
                }

                this.CheckRunningDownloads();
            });
        }

        /// <summary>
        /// A cancel lowers the download counter like a completion, so cancelled items still let the
        /// batch reach OnEnd.
        /// </summary>
        private void OnProductDownloadCancelled(IProductDownload sender) {
            UnityThread.ExecuteInUpdate(() => {
                sender.Complete -= this.OnProductDownloadComplete;
                sender.Cancelled -= this.OnProductDownloadCancelled;
                sender.Progress -= this.OnProductDownloadProgress;

                this.OnCancelDownload?.Invoke(this, this.GetCatalogItemForDownload(sender));
                this.CheckRunningDownloads();
            });
        }

        private void OnProductDownloadProgress(IProductDownload sender, float progress) {
            UnityThread.ExecuteInUpdate(() => 
				this.OnProgressDownload?.Invoke(this, this.GetCatalogItemForDownload(sender), progress)
			);
        }
		#endregion

		#region private Methods

		/// <summary>
		/// When this reaches zero, activations are fetched once for the batch; if that fails, OnEnd
		/// fires and no download starts. Otherwise each item that is not in failedActivations and
		/// has a Product gets the most valued activation for its product key. The third argument is
		/// the negation of whether a subscription exists for the item's book type.
		/// LicenseToActivate is then cleared and Download starts.
		/// </summary>
		private void CheckRunningActivations() {
			this.runningActivations--;
			PLog.Info($"Activation complete, {this.runningActivations} activations remaining.");
			if (this.runningActivations == 0) {

				PLog.Info(TAG, "Activations complete, refreshing activations...", "CheckRunningActivations");
				ActivationsManager.Instance.GetActivations(ex => {
					if (ex != null) {
						PLog.Exception(TAG, "Failed to list activations.", ex, "CheckRunningActivations");
						this.OnEnd?.Invoke(this);
						return;
					}

					PLog.Info(TAG, "Refreshing activations complete, starting downloads...", "CheckRunningActivations");

					foreach (var catalogItem in this.downloadingItems) {
						if (this.failedActivations.Contains(catalogItem)) {
							continue;
						}
						if (catalogItem.Product == null) {
							PLog.Error(TAG, "WapitiCatalogItem.", "CheckRunningActivations");
							continue;
						}

						var hasSubscription = ActivationsManager.Instance.HasSubscription(catalogItem.BookType);
						catalogItem.Activation = ActivationsManager.Instance.GetMostValuedActivationByProductKey(catalogItem.Product.Key, true, !hasSubscription, true);
						catalogItem.LicenseToActivate = null;
						this.Download(catalogItem);
                    }
				});
			}
		}

		/// <summary>
		/// Each item must reach this exactly once for the count to hit zero and raise OnEnd.
		/// </summary>
		private void CheckRunningDownloads() {
			this.runningDownloads--;
			PLog.Info($"Download complete, {this.runningDownloads} downloads remaining.");
			if (this.runningDownloads == 0) {
				PLog.Info("All downloads complete!");
				this.OnEnd?.Invoke(this);
			}
		}

		/// <summary>
		/// Matches on the ProductKey of the download viewed as IDownload; List.Find returns null
		/// when nothing matches.
		/// </summary>
		private WapitiCatalogItem GetCatalogItemForDownload(IProductDownload download) {
			return this.downloadingItems.Find(item => item.ProductKey == (download as IDownload)?.ProductKey);
		}
		#endregion
	}
}
