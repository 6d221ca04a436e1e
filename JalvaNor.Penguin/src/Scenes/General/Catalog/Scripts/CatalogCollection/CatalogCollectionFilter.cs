/*
 * Catalog grid that keeps one collection provider per filter name and shows the one for the
 * current Filter. FilterTapped switches the filter and runs an animated update in which existing
 * controls fade out together and the new filter's collection then fades in. StopUpdate bumps a
 * version counter, so a fade-out that finishes after a newer update has started does not trigger a
 * stale fade-in. Search merges every provider's items without duplicates. Filter changes,
 * including the "search" pseudo-filter, go out through OnFilterChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection {
	public class CatalogCollectionFilter : MonoBehaviour, ICatalogCollection, ISearchable, IControlProvider, ICatalogFilter {
		private const string TAG = "CatalogCollectionFilter";

		[Header("Prefab References")]
		[SerializeField]
		private RectTransform container = default;

		[Header("Project References")]
		[SerializeField]
		private CatalogItemControl controlPrefab = default;

		[Header("Filters")]
		[SerializeField]
		private List<string> filters;

		private Coroutine updateRoutine;

		/// <summary>
		/// Each StopUpdate increments this counter. Callbacks compare it against the value they
		/// captured to see whether a newer update replaced them.
		/// </summary>
		private int updateVersion;

		private string currentFilter;

		public UnityEventString OnFilterChanged;

		public event CatalogCollectionUpdated OnUpdate;

		public void FilterTapped(string filter) {
			SetFilter(filter);
			UpdateView(false, null);
		}

		private readonly List<CatalogItemControl> controls = new List<CatalogItemControl>();
		private readonly Dictionary<string, ICollectionProvider> collectionProviders = new Dictionary<string, ICollectionProvider>();

		public ICollectionProvider CollectionProvider {
			// A filter with no registered provider yields null. Dictionary lookups throw on a null
			// key, so Filter must be set before this property is read or assigned.
			get => collectionProviders.ContainsKey(Filter) ? collectionProviders[Filter] : null;
			set {
				// The setter adds or replaces the provider stored under the current Filter, so the
				// filter must be selected before its provider is assigned.
				if(collectionProviders.ContainsKey(Filter)) {
					collectionProviders[Filter] = value;
				} else {
					collectionProviders.Add(Filter, value);
				}
			}
		}

		public void Clear() {
			container.DestroyAllChildren();
		}

		public void UpdateView(bool instant, Action onComplete) {
			if(this == null) {
				PLog.Warning(TAG, "this == null, object not properly disposed of", nameof(UpdateView));
				return;
			}

			StopUpdate();
			// Example: tap filter A, then tap B before A's fade-out ends. B's StopUpdate raises
			// the version from 1 to 2, so A's callback sees 1 != 2 and skips its AnimateIn.
			int version = updateVersion;

			// An instant update skips the fade-out and waits until all controls are ready before
			// showing them.
			if(!instant) {
				AnimateOut(() => {
					if(version == updateVersion) {
						AnimateIn(false, onComplete);
					}
				});
			} else {
				AnimateIn(true, onComplete);
			}
		}

		public void SetInteractable(bool interactable) {
		}

		public void SetVisibility(bool visible, bool instant) {
		}

		public int Search(SearchData searchData) {
			StopUpdate();
			// "search" reaches listeners as a filter name so placeholders can switch text. Filter
			// itself is left unchanged, so CancelSearch can announce it again.
			OnFilterChanged?.Invoke("search");
			List<ICatalogItem> searchResults = new List<ICatalogItem>();
			foreach(ICollectionProvider collectionProvider in collectionProviders.Values) {
				foreach(ICatalogItem catalogItem in collectionProvider.GetCollection()) {
					// The Contains check drops an item that belongs to several filters, so it
					// appears once. The check scans the result list for each match.
					if(searchData.IsMatch(catalogItem.Keywords) && !searchResults.Contains(catalogItem)) {
						searchResults.Add(catalogItem);
					}
				}
			}

			UpdateCatalogAction updateAction = new UpdateCatalogAction(new CachedCollectionProvider(searchResults), this) {
				WaitForCompletion = false,
				Animate = false,
				DisableHidden = false,
				ReleaseUnused = true,
				OnComplete = null
			};

			updateRoutine = StartCoroutine(updateAction.UpdateRoutine());
			OnUpdate?.Invoke(searchResults.Count);
			return searchResults.Count;
		}

		public void CancelSearch() {
			OnFilterChanged?.Invoke(Filter);
			// Re-shows the current filter's collection with animation and no fade-out, and each
			// control appears as it loads.
			AnimateIn(false, false, null);
		}

		public string Filter {
			get => currentFilter;
			// Every assignment raises the event, even when the value is unchanged.
			// MyCollectionPlaceholderControl ignores repeats itself.
			set {
				currentFilter = value;
				OnFilterChanged?.Invoke(currentFilter);
			}
		}

		public IList<string> Filters => filters;

		public void SetFilter(string filter) {
			Filter = filter;
		}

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

		private void StopUpdate() {
			updateVersion++;
			// The this != null test skips StopCoroutine on a destroyed component. The version is
			// still bumped, so pending fade-out callbacks are cancelled.
			if(updateRoutine != null && this != null) {
				StopCoroutine(updateRoutine);
				updateRoutine = null;
			}
		}

		private void AnimateOut(Action onComplete) {
			// All current controls hide together. When they finish, each is forced invisible and
			// deactivated before onComplete runs.
			List<UiItemBase> animateList = new List<UiItemBase>(controls.Count);
			foreach(CatalogItemControl control in controls) {
				control.UiItem.DeactivateOnHide = true;
				animateList.Add(control.UiItem);
			}

			UIItemHelper.PlaySimultaneous(animateList, false, () => {
				foreach(CatalogItemControl control in controls) {
					control.UiItem.DeactivateOnHide = true;
					control.UiItem.SetInstantVisibility(false);
				}
				onComplete?.Invoke();
			});
		}

		private void AnimateIn(bool instant, Action onComplete) {
			AnimateIn(instant, instant, onComplete);
		}

		private void AnimateIn(bool instant, bool waitForCompletion, Action onComplete) {
			UpdateCatalogAction updateAction = new UpdateCatalogAction(CollectionProvider, this) {
				WaitForCompletion = waitForCompletion,
				Animate = !instant,
				DisableHidden = false,
				ReleaseUnused = true,
				OnComplete = onComplete
			};

			// An empty collection still starts the action and keeps the object active. The 0 count
			// goes to OnUpdate so the placeholder and size controls react.
			int collectionCount = CollectionProvider.GetCollection().Count;
			OnUpdate?.Invoke(collectionCount);

			if(container != null) {
				GridLayoutGroup grid = container.GetComponent<GridLayoutGroup>();
				if(grid != null) {
					// Same early-finish count as in CatalogCollection: the columns that fit the
					// parent's width times the grid's row constraint.
					updateAction.BundlesToComplete = Mathf.FloorToInt(((RectTransform)container.parent).rect.width / (grid.cellSize.x + grid.spacing.x)) * grid.constraintCount;
				}
			}

			gameObject.SetActive(true);
			updateRoutine = StartCoroutine(updateAction.UpdateRoutine());
		}
	}
}
