using JalvaNor.Penguin.Source.Download;
using UnityEngine;

namespace JalvaNor.Penguin.Source.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// ICatalogItem interface
    /// </summary>
    public interface ICatalogItem
    {
        /// <summary>
        /// Return wether the CatalogItem matches the searchString.
        /// </summary>
        /// <param name="filter">The Filter</param>
        /// <returns>True if matching, false otherwise.</returns>
        bool IsMatch(string filter);

        /// <summary>
        /// Gets the keywords for the CatalogItem.
        /// </summary>
        List<string> Keywords { get; }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ICatalogItem"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="ICatalogItem"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        bool Equals(ICatalogItem other);

        /// <summary>
        ///   Gets the named type of the item.
        /// </summary>
        /// <returns>Type as string</returns>
        string GetNamedType();
    }
}
