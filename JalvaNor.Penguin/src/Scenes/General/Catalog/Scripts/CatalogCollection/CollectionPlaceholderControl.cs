/*
 * Shows a placeholder when the sibling catalog collection reports no items and chooses its text by
 * search state. It listens to the collection's OnUpdate from Awake until OnDestroy. A
 * CatalogSearch attaches it through Subscribe, which switches the label to the no-matches key
 * while searching and back to the default key on cancel.
 */
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection {
	[RequireComponent(typeof(ICatalogCollection))]
	public class CollectionPlaceholderControl : MonoBehaviour, ISearchListener {
		[SerializeField]
		private UiItemBase placeholderUi = default;
		[SerializeField]
		private TextMeshProUGUI placeholderLabel = default;
		[SerializeField]
		private string placeholderKey = default;
		[SerializeField]
		private string noMatchesKey = default;

		private CatalogSearch catalogSearch;

		private void Awake() {
			// The placeholder starts hidden and waits for the first count from the collection.
			placeholderUi.SetInstantVisibility(false);
			ICatalogCollection collection = GetComponent<ICatalogCollection>();
			if(collection == null) {
				return;
			}
			collection.OnUpdate += CollectionUpdated;
			SetDefaultPlaceholder();
		}

		private void OnDestroy() {
			ICatalogCollection collection = GetComponent<ICatalogCollection>();
			if(collection == null) {
				return;
			}
			collection.OnUpdate -= CollectionUpdated;
		}

		private void CollectionUpdated(int count) {
			// Each update animates the placeholder in when the count is zero or less and out
			// otherwise.
			placeholderUi.SetVisibility(count <= 0);
		}

		public void Subscribe(CatalogSearch search) {
			catalogSearch = search;
			// The search is stored so UnSubscribe can detach the same handlers.
			catalogSearch.OnSearch += OnSearch;
			catalogSearch.OnCancelSearch += OnCancelSearch;
		}

		public void UnSubscribe(CatalogSearch search) {
			catalogSearch.OnSearch -= OnSearch;
			catalogSearch.OnCancelSearch -= OnCancelSearch;
		}

		private void OnSearch() {
			placeholderLabel.text = LanguageManager.Instance.GetLocalisedString(noMatchesKey);
		}

		private void OnCancelSearch() {
			SetDefaultPlaceholder();
		}

		private void SetDefaultPlaceholder() {
			placeholderLabel.text = LanguageManager.Instance.GetLocalisedString(placeholderKey);
		}
	}
}
