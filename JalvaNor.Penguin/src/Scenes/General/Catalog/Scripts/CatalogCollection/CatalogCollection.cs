/*
 * Shows a catalog collection as a grid of item controls and serves as their control provider for
 * UpdateCatalogAction. UpdateView and Search each stop any running update coroutine and start a
 * new action. UpdateView runs it over the provider's full collection, and Search runs it over a
 * cached list of keyword matches. Both raise OnUpdate with the item count so sibling components
 * can resize or show placeholders. Controls made by GetControlInstance are tracked in a list that
 * the action reads to reuse, hide or release them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection {
	public class CatalogCollection : MonoBehaviour, ICatalogCollection, ISearchable, IControlProvider {
		private const string TAG = "CatalogCollection";

		[Header("Prefab References")]
		[SerializeField]
		private RectTransform container = default;

		[Header("Project references")]
		[SerializeField]
		private CatalogItemControl controlPrefab = default;

		private Coroutine updateRoutine;
		public ICollectionProvider CollectionProvider { get; set; }

		public event CatalogCollectionUpdated OnUpdate;

		public void Clear() {
			container.DestroyAllChildren();
		}

		public void UpdateView(bool instant, Action onComplete) {
			// Passing instant twice makes an instant update also wait for its controls and show
			// them together at completion, while an animated update shows each control as it
			// loads.
			UpdateView(instant, instant, onComplete);
		}

		private void UpdateView(bool instant, bool waitForCompletion, Action onComplete) {
			// Unity's overloaded == reports a destroyed component as null, so calls that arrive on
			// a destroyed object stop here.
			if(this == null) {
				PLog.Warning(TAG, "this == null, object not properly disposed of", nameof(UpdateView));
				return;
			}

			gameObject.SetActive(true);
			// Stopping the previous coroutine first keeps two actions from walking and releasing
			// the same control list at once.
			StopUpdate();

			UpdateCatalogAction updateAction = new UpdateCatalogAction(CollectionProvider, this) {
				WaitForCompletion = waitForCompletion,
				Animate = !instant,
				DisableHidden = false,
				ReleaseUnused = true,
				OnComplete = onComplete
			};

			int collectionCount = CollectionProvider.GetCollection().Count;
			OnUpdate?.Invoke(collectionCount);

			// No coroutine starts for an empty collection, so onComplete is called directly after
			// hiding the object; listeners have already been told the count is 0.
			if(collectionCount <= 0) {
				gameObject.SetActive(false);
				onComplete?.Invoke();
				return;
			}

			GridLayoutGroup grid = container.GetComponent<GridLayoutGroup>();
			if(grid != null) {
				// The action finishes early once this many controls have loaded. Example: parent
				// width 1000, cell width 180 plus spacing 20 gives 5 columns, and constraintCount
				// 2 makes 10.
				updateAction.BundlesToComplete = Mathf.FloorToInt(((RectTransform)container.parent).rect.width / (grid.cellSize.x + grid.spacing.x)) * grid.constraintCount;
			}
			updateRoutine = StartCoroutine(updateAction.UpdateRoutine());
		}

		public void SetInteractable(bool interactable) {
		}

		public void SetVisibility(bool visible, bool instant) {
		}

		public int Search(SearchData searchData) {
			StopUpdate();
			List<ICatalogItem> searchResults = new List<ICatalogItem>();
			foreach(ICatalogItem catalogItem in CollectionProvider.GetCollection()) {
				if(searchData.IsMatch(catalogItem.Keywords)) {
					searchResults.Add(catalogItem);
				}
			}

			// Search results appear without animation. Non-matching controls are hidden and
			// deactivated rather than destroyed, so the update run by CancelSearch can match them
			// again by item.
			UpdateCatalogAction updateAction = new UpdateCatalogAction(new CachedCollectionProvider(searchResults), this) {
				WaitForCompletion = false,
				Animate = false,
				ReleaseUnused = false,
				DisableHidden = true,
				OnComplete = null
			};

			OnUpdate?.Invoke(searchResults.Count);
			updateRoutine = StartCoroutine(updateAction.UpdateRoutine());
			return searchResults.Count;
		}

		public void CancelSearch() {
			// Restores the full collection with animation, and each control appears as soon as it
			// is ready.
			UpdateView(false, false, null);
		}

		private void StopUpdate() {
			if(updateRoutine != null) {
				StopCoroutine(updateRoutine);
				updateRoutine = null;
			}
		}

		private readonly List<CatalogItemControl> controls = new List<CatalogItemControl>();
		public IEnumerable<CatalogItemControl> Controls => controls;

		public CatalogItemControl GetControlInstance(ICatalogItem item) {
			CatalogItemControl instance = Instantiate(controlPrefab, container);
			controls.Add(instance);
			return instance;
		}

		public void ReleaseControl(CatalogItemControl control) {
			if(control != null) {
				controls.Remove(control);
				Destroy(control.gameObject);
			}
		}
	}
}
