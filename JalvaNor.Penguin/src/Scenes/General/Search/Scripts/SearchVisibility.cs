using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Search.Scripts
{
    /// <summary>
    ///     A component that changes the visibility based on whether a search has been started or not.
    /// </summary>
    [RequireComponent(typeof(ICatalogCollection))]
    public class SearchVisibility : MonoBehaviour, ISearchListener
    {
        #region Properties

        /// <summary>
        /// When left empty, both setters do nothing.
        /// </summary>
        [SerializeField] private GameObject target;
        [SerializeField] private bool defaultVisibility = true;
        [SerializeField] private bool searchVisibility;

        #endregion
        #region Mono callbacks

        /// <summary>
        ///     See <see cref="MonoBehaviour.Awake"/>
        /// </summary>
        private void Awake()
        {
            // Starts in the default state until a search event arrives.
            SetDefaultVisibility();
        }

        /// <summary>
        /// Sets sensible defaults for the fields.
        /// </summary>
        private void Reset()
        {
            target = gameObject;
            defaultVisibility = true;
            searchVisibility = false;
        }

        #endregion
        #region Public methods

        /// <summary>
        ///     See <see cref="ISearchListener.Subscribe"/>
        /// </summary>
        public void Subscribe(CatalogSearch search)
        {
            // OnSearch and OnCancelSearch switch the target between its two states, so the last
            // event decides.
            search.OnSearch += SetSearchVisibility;
            search.OnCancelSearch += SetDefaultVisibility;
        }

        /// <summary>
        ///     See <see cref="ISearchListener.UnSubscribe"/>
        /// </summary>
        public void UnSubscribe(CatalogSearch search)
        {
            search.OnSearch -= SetSearchVisibility;
            search.OnCancelSearch -= SetDefaultVisibility;
        }

        #endregion
        #region Private and protected methods

        /// <summary>
        /// Toggles the target object visibility based on the current search status.
        /// </summary>
        private void SetSearchVisibility()
        {
            if (target == null) return;

            // Set the visibility
            target.SetActive(searchVisibility);
        }

        /// <summary>
        ///     Sets the default visibility for the target.
        /// </summary>
        private void SetDefaultVisibility()
        {
            if (target == null) return;

            // Set the visibility
            target.SetActive(defaultVisibility);
        }

        #endregion
    }
}
