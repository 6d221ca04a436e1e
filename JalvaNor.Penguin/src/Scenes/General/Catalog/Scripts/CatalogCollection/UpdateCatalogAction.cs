/*
 * Coroutine that syncs a control provider's item controls with a collection. It reuses controls
 * whose item matches, creates the missing ones, orders all of them by collection index, and then
 * releases or hides the leftovers. Progress is counted in loadingBundles, which ControlLoaded
 * decrements. OnComplete fires once, when the count reaches zero or BundlesToComplete controls
 * have loaded. With WaitForCompletion, new and reused controls are shown together at completion
 * instead of one by one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Source.Model;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection {
	public class UpdateCatalogAction {
		public bool WaitForCompletion;
		public bool Animate;
		public bool DisableHidden;
		public Action OnComplete;
		public int BundlesToComplete;

		private bool loading;
		public bool IsDone => !loading;
		private int loadingBundles;

		private readonly IControlProvider controlProvider;
		private readonly ICollectionProvider collectionProvider;
		public bool ReleaseUnused = true;

		private readonly List<CatalogItemControl> showControls = new List<CatalogItemControl>();
		private int loadedControls;

		public UpdateCatalogAction(ICollectionProvider collectionProvider, IControlProvider controlProvider) {
			this.collectionProvider = collectionProvider;
			this.controlProvider = controlProvider;
		}

		public IEnumerator UpdateRoutine() {
			loading = true;
			showControls.Clear();
			loadingBundles = 0;
			loadedControls = 0;

			// The routine itself holds one bundle, released by the final ControlLoaded call, so
			// completion by count waits for the loop to finish. Example: 2 new controls raise it
			// to 3, their callbacks take it to 1, and the final call takes it to 0.
			loadingBundles++;

			// Working on a copy lets matched controls be removed without touching the provider's
			// list. Whatever remains after the loop is unused.
			List<CatalogItemControl> currentControls = new List<CatalogItemControl>(controlProvider.Controls);

			IList<ICatalogItem> catalogItems = collectionProvider.GetCollection();

			for(int i = 0; i < catalogItems.Count; i++) {
				ICatalogItem item = catalogItems[i];
				CatalogItemControl control = currentControls.Find(c => c.ItemEquals(item));

				if(control == null) {
					control = controlProvider.GetControlInstance(item);
					control.transform.SetSiblingIndex(i);
					loadingBundles++;
					// ProcessData receives ControlLoaded as its callback, and each call settles
					// the bundle added just above.
					yield return control.ProcessData(item, ControlLoaded);
					if(!WaitForCompletion) {
						yield return control.RefreshState(null);
						if(Animate) {
							control.Show();
						} else {
							control.InstantShow();
						}
					} else {
						showControls.Add(control);
					}
				} else {
					currentControls.Remove(control);
					control.transform.SetSiblingIndex(i);
					yield return control.RefreshState(item);
					if(!WaitForCompletion) {
						if(Animate) {
							control.Show();
						} else {
							control.InstantShow();
						}
					} else {
						showControls.Add(control);
					}
				}
			}

			foreach(CatalogItemControl control in currentControls) {

				if(ReleaseUnused) {
					controlProvider.ReleaseControl(control);
				} else {
					control.UiItem.DeactivateOnHide = DisableHidden;
					control.UiItem.SetInstantVisibility(false);
				}
			}

			if(WaitForCompletion) {
				foreach(CatalogItemControl control in controlProvider.Controls) {
					yield return control.RefreshState(null);
				}
			}

			ControlLoaded();
		}

		private void ControlLoaded() {
			loadedControls++;
			loadingBundles--;
			// After completion, late callbacks only adjust the counters.
			if(!loading) {
				return;
			}

			// Example: with BundlesToComplete 10 and 30 new controls, completion comes on the
			// tenth load callback while the rest are still loading.
			if(loadingBundles <= 0 || (BundlesToComplete > 0 && loadedControls >= BundlesToComplete)) {
				loading = false;

				LoadComplete();
				// Without WaitForCompletion each control was already shown inside the loop.
				if(!WaitForCompletion) {
					return;
				}

				if(Animate) {
					foreach(CatalogItemControl control in showControls) {
						control.UiItem.SetVisibility(true);
					}
				} else {
					foreach(CatalogItemControl control in showControls) {
						control.UiItem.SetInstantVisibility(true);
					}
				}
			}
		}

		private void LoadComplete() {
			OnComplete?.Invoke();
		}
	}
}
