using JalvaNor.Platypus.Localisation;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    /// <summary>
    /// Listener that can subscribe to a catalog search.
    /// </summary>
    public interface ISearchListener
    {
        /// <summary>
        /// Subscribe to the specified search.
        /// </summary>
        /// <param name="search">The search.</param>
        void Subscribe(CatalogSearch search);

        /// <summary>
        /// UnSubscribe to the specified search.
        /// </summary>
        /// <param name="search">The search.</param>
        void UnSubscribe(CatalogSearch search);
    }
}
