/*
 * Ties a UI toggle to one search filter key. Toggling raises the add or remove event with the key
 * and its condition, and UpdateState sets the toggle from search data. addWhenEnabled sets which
 * direction adds: when it is false, switching the toggle off adds the filter.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts {
	[RequireComponent(typeof(Toggle))]
	public class SearchToggle : MonoBehaviour {
		[SerializeField]
		private string key = default;
		[SerializeField]
		private SearchData.Conditions mode = default;
		[SerializeField]
		private bool addWhenEnabled = default;

		[SerializeField]
		private FilterToggleEvent onAddFilter = default;
		[SerializeField]
		private FilterToggleEvent onRemoveFilter = default;

		private void OnEnable() {
			GetComponent<Toggle>().onValueChanged.AddListener(OnToggle);
		}

		private void OnDisable() {
			GetComponent<Toggle>().onValueChanged.RemoveListener(OnToggle);
		}

		public void UpdateState(SearchData data) {
			// Setting isOn raises onValueChanged when the value changes, so while the component is
			// enabled this can fire OnToggle and the add or remove events.
			GetComponent<Toggle>().isOn = data.ContainsFilter(key) == addWhenEnabled;
		}

		private void OnToggle(bool isOn) {
			if (isOn == addWhenEnabled) {
				onAddFilter.Invoke(key, mode);
			} else {
				onRemoveFilter.Invoke(key, mode);
			}
		}

		[System.Serializable]
		public class FilterToggleEvent : UnityEvent<string, SearchData.Conditions> { }
	}
}
