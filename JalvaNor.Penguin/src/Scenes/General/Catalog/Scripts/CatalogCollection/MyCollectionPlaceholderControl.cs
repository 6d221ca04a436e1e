/*
 * Placeholder for the user's own collection. It appears when the sibling collection reports no
 * items and starts with a greeting that includes the current user's display name. Later its text
 * follows the filter and search state. It implements ISearchable only to react to search calls and
 * always reports zero matches itself. FilterChanged maps the current filter to a localisation key
 * through the serialized filterKeys list.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection {
	[RequireComponent(typeof(ICatalogCollection))]
	public class MyCollectionPlaceholderControl : MonoBehaviour, ISearchable {
		[SerializeField]
		private UiItemBase placeholderUi = default;
		[SerializeField]
		private TextMeshProUGUI placeholderLabel = default;
		[SerializeField]
		private string placeholderKey = default;
		[SerializeField]
		private string noMatchesKey = default;

		[SerializeField]
		private List<FilterKey> filterKeys;

		private string currentFilter;

		private void Awake() {
			placeholderUi.SetInstantVisibility(false);
			ICatalogCollection collection = GetComponent<ICatalogCollection>();
			if(collection == null) {
				return;
			}
			collection.OnUpdate += CollectionUpdated;
			// The display name is passed to the localised string as format argument 0.
			placeholderLabel.text = string.Format(LanguageManager.Instance.GetLocalisedString(placeholderKey), UserManager.Instance.CurrentUser.DisplayName);
		}

		private void OnDestroy() {
			ICatalogCollection collection = GetComponent<ICatalogCollection>();
			if(collection == null) {
				return;
			}
			collection.OnUpdate -= CollectionUpdated;
		}

		private void CollectionUpdated(int count) {
			placeholderUi.SetVisibility(count <= 0);
		}

		public int Search(SearchData searchData) {
			placeholderLabel.text = LanguageManager.Instance.GetLocalisedString(noMatchesKey);
			// This component holds no items, so it contributes no matches.
			return 0;
		}

		public void CancelSearch() {
			// Cancelling restores the current filter's text, not the initial greeting.
			SetPlaceholder();
		}

		public void FilterChanged(string filter) {
			// Repeated filters are skipped because CatalogCollectionFilter raises its event on
			// every assignment.
			if(filter == currentFilter) {
				return;
			}
			currentFilter = filter;
			SetPlaceholder();
		}

		private void SetPlaceholder() {
			FilterKey filterKey = filterKeys.Find(fk => fk.filter == currentFilter);
			// A filter with no entry in filterKeys leaves the label empty.
			placeholderLabel.text = filterKey != null
				? LanguageManager.Instance.GetLocalisedString(filterKey.key)
				: "";
		}

		[Serializable]
		private class FilterKey {
			public string filter;
			public string key;
		}
	}
}
