using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Search
{
    /// <summary>
    ///     A view component that allows the user to search the catalog.
    /// </summary>
    public class SearchView : SimpleView
    {
        #region Properties

        /// <summary>
        /// The meta key under which the opener must pass the CatalogSearch. Load closes the view
        /// without it.
        /// </summary>
        public const string ARG_SEARCH_OBJECT = "searchview.search.object";
        private const string COUNTER_KEY_0 = "catalog.search.results.0";
        private const string COUNTER_KEY_1 = "catalog.search.results.1";
        private const string COUNTER_KEY_MORE = "catalog.search.results.+";

        [Header("Header")]
        [SerializeField] private List<UiItemBase> headerItems;

        [Header("Input")]
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private UiItemBase iconSearch;
        [SerializeField] private UiItemBase btnCancelSearch;

        [Header("Catalogi group")]
        [SerializeField] private Toggle pbToggle;
        [SerializeField] private Toggle aviToggle;

        [Header("Pb sub")]
        [SerializeField] private UiItemBase pbSubItem;

        [Header("Avi sub")]
        [SerializeField] private UiItemBase aviSubItem;

        [Header("Language sub")]
        [SerializeField] private UiItemBase languageSubItem;

        [Header("Counter")]
        [SerializeField] private TextMeshProUGUI counterLabel;

        [Header("Buttons")]
        [SerializeField] private UIPenguinTextButtonAnchor cancelButton;
        [SerializeField] private UIPenguinTextButtonAnchor resultsButton;

        private CatalogSearch search;

        /// <summary>
        ///     Gets the search object that is attached to this view.
        /// </summary>
        public CatalogSearch Search => search;

        #endregion
        #region Mono callbacks

        /// <summary>
        ///     See <see cref="UIView.Awake"/>
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Attach events
            inputField.onValueChanged.AddListener(OnInputField);
            // Listeners are attached once in Awake, so they survive repeated show and hide cycles.
            resultsButton.GetPrefabObject().Button.onClick.AddListener(ShowResults);
            cancelButton.GetPrefabObject().Button.onClick.AddListener(CancelSearch);

            // Collapse the sub groups for Pockebook and Audiovore
            pbSubItem.SetInstantVisibility(false);
            // All sub groups start collapsed and without animation, matching their toggles before
            // any change.
            aviSubItem.SetInstantVisibility(false);
            languageSubItem.SetInstantVisibility(false);
            iconSearch.SetInstantVisibility(true);
            btnCancelSearch.SetInstantVisibility(false);

            // Attach group events
            pbToggle.onValueChanged.AddListener(visibility => pbSubItem.SetVisibility(visibility));
            // A second listener on the same toggle. Turning it off also clears the language
            // filters.
            pbToggle.onValueChanged.AddListener(visibility =>
            {
                languageSubItem.SetVisibility(visibility);
                if (!visibility) RemoveAllLanguageFilters();
            });
            aviToggle.onValueChanged.AddListener(visibility => aviSubItem.SetVisibility(visibility));
        }
        #endregion
        #region Public methods

        /// <summary>
        ///     See <see cref="UiView.LoadView"/>
        /// </summary>
        protected override IEnumerator Load()
        {
            yield return base.Load();

            // Retrieve a reference to the search object
            search = ViewData.GetMeta<CatalogSearch>(ARG_SEARCH_OBJECT);
            // Without a search object every other handler would fail, so the view closes instead.
            if (search == null)
            {
                PLog.Error("No search object passed to the search view");
                Close();
                yield break;
            }

            // Set current search filters
            inputField.text = search.CurrentData.VisualFilters;

            // Get all search toggles
            foreach (var searchToggle in transform.GetComponentsInChildren<SearchToggle>(true))
            {
                // Inactive toggles are included, so collapsed sub groups also reflect the current
                // filters.
                searchToggle.UpdateState(search.CurrentData);
            }

            // Set listeners
            search.CurrentData.OnDataChanged += UpdateSearch;

            // Force an update
            UpdateSearch();
        }

        /// <summary>
        ///     See <see cref="IUiView.VisualShow"/>
        /// </summary>
        public override void VisualShow()
        {
            base.VisualShow();

            foreach (var item in headerItems)
            {
                item.SetInstantVisibility(true);
            }
        }

        /// <summary>
        ///     See <see cref="ShowComplete"/>
        /// </summary>
        protected override void ShowComplete()
        {
            base.ShowComplete();

            // Focus is taken only once the show animation is complete.
            inputField.ActivateInputField();
        }

        /// <summary>
        ///     See <see cref="IUiView.VisualHide"/>
        /// </summary>
        public override void VisualHide()
        {
            base.VisualHide();

            // Remove listeners
            search.CurrentData.OnDataChanged -= UpdateSearch;
        }

        /// <summary>
        ///     See <see cref="HideComplete"/>
        /// </summary>
        protected override void HideComplete()
        {
            base.HideComplete();

            foreach (var item in headerItems)
            {
                item.SetInstantVisibility(false);
            }
        }

        /// <summary>
        ///     Adds a toggle filter to the search.
        /// </summary>
        /// <param name="key">The key of the filter.</param>
        /// <param name="condition">The filter condition.</param>
        public void AddFilter(string key, SearchData.Conditions condition)
        {
            search.CurrentData.AddFilter(key, condition);
        }

        /// <summary>
        ///     Removes a toggle filter from the search.
        /// </summary>
        /// <param name="key">The key of the filter.</param>
        /// <param name="condition">The filter condition.</param>
        public void RemoveFilter(string key, SearchData.Conditions condition)
        {
            // The condition argument is ignored, and the filter is removed by key alone.
            search.CurrentData.RemoveFilter(key);
        }

        /// <summary>
        ///     Removes all language filters from the current search.
        /// </summary>
        public void RemoveAllLanguageFilters()
        {
            // Clears every filter whose key starts with "lang.".
            search.CurrentData.RemoveFilters(filter => filter.Key.StartsWith("lang."));

            // Ensure that all items in the sub group are toggled on
            foreach (var toggle in languageSubItem.GetComponentsInChildren<Toggle>())
            {
                // Setting isOn fires each toggle's listeners, which can add language filters
                // again.
                toggle.isOn = true;
            }
        }

        /// <summary>
        ///     Clears the search text.
        /// </summary>
        public void ClearText()
        {
            // A null assignment raises onValueChanged, which runs OnInputField and removes the
            // typed filters.
            inputField.text = null;
        }

        #endregion
        #region Private and protected methods

        /// <summary>
        ///     Called when the input field has been changed.
        /// </summary>
        /// <param name="input">The new value.</param>
        private void OnInputField(string input)
        {
            // Remove all previously entered filters
            search.CurrentData.RemoveFilters(filter => filter.Condition == SearchData.Conditions.Required);

            // Parse the input into words
            var filters = new List<string>(input.TrimEnd(' ').Split(' '));
            search.CurrentData.AddFilters(filters, SearchData.Conditions.Required);

            // Toggle enable/disable on the search and cancel button
            btnCancelSearch.SetVisibility(!string.IsNullOrEmpty(input));
            iconSearch.SetVisibility(string.IsNullOrEmpty(input));
        }

        /// <summary>
        ///     Updates the view based on the latest search.
        /// </summary>
        private void UpdateSearch()
        {
            // Runs a full search on every data change, so the count is always current.
            search.Search();

            // Set the header
            var count = search.CurrentMatches;
            // Zero and any negative count both use the "no results" text.
            if (count <= 0)
            {
                counterLabel.text = LanguageManager.Instance.GetLocalisedString(COUNTER_KEY_0);
            }
            else if (count == 1)
            {
                counterLabel.text = LanguageManager.Instance.GetLocalisedString(COUNTER_KEY_1);
            }
            else
            {
                // The localised text is expected to contain {0} for the count, for example "5
                // results".
                counterLabel.text = string.Format(LanguageManager.Instance.GetLocalisedString(COUNTER_KEY_MORE), count);
            }
        }

        /// <summary>
        ///     Shows the results based on the search.
        /// </summary>
        private void ShowResults()
        {
            // The flag is set before Search, so this search runs in searching mode.
            search.CurrentData.IsSearching = true;
            search.Search();
            OnBackPressed();
            PenguinAnalytics.Custom("catalogue_search",
                new Dictionary<string, object> { { "state", "searched" } });
        }

        /// <summary>
        ///     Clears the selected filter and returns to the catalog list.
        /// </summary>
        private void CancelSearch()
        {
            // Filters are cleared before the flag is reset and the cancel event is raised.
            search.CurrentData.ClearFilters();
            search.CurrentData.IsSearching = false;
            search.CancelSearch();
            OnBackPressed();
        }

        #endregion
    }
}
