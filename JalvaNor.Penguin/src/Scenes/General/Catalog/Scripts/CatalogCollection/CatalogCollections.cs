using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Source.Model;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection
{
    /// <summary>
    /// Called when a catalog collection has been updated.
    /// </summary>
    /// <param name="count">The number of items.</param>
    public delegate void CatalogCollectionUpdated(int count);

    /// <summary>
    /// Catalog Collection interface
    /// </summary>
    public interface ICatalogCollection
    {
        /// <summary>
        /// Occurs when [on updated].
        /// </summary>
        event CatalogCollectionUpdated OnUpdate;

        /// <summary>
        /// Gets or sets the collection provider.
        /// </summary>
        ICollectionProvider CollectionProvider
        {
            // Settable, so a live collection can be pointed at a different source of items.
            // ICollectionProvider.GetCollection returns the ICatalogItem list, and
            // IControlProvider supplies the UI controls that show those items. UpdateView is the
            // member that refreshes what is displayed.
            get; set;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        void Clear();

        /// <summary>
        /// Updates the view.
        /// </summary>
        /// <param name="instant">if set to <c>true</c> [instant].</param>
        /// <param name="onComplete">The on complete.</param>
        void UpdateView(bool instant, Action onComplete);

        /// <summary>
        /// Sets the interactable.
        /// </summary>
        /// <param name="interactable">if set to <c>true</c> [interactable].</param>
        void SetInteractable(bool interactable);

        /// <summary>
        /// Sets the visibility.
        /// </summary>
        /// <param name="visible">if set to <c>true</c> [visible].</param>
        /// <param name="instant">if set to <c>true</c> [instant].</param>
        void SetVisibility(bool visible, bool instant);
    }

    /// <summary>
    /// Interface to implement Filter support for a collection
    /// </summary>
    public interface ICatalogFilter
    {
        /// <summary>
        /// Gets the filters.
        /// </summary>
        IList<string> Filters { get; }

        /// <summary>
        /// Gets or sets the current filter.
        /// </summary>
        string Filter { get; set; }

        /// <summary>
        /// Sets the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        void SetFilter(string filter);
    }

    /// <summary>
    /// The collection provider interface to provide collection of CatalogItems to the ICatalogCollection
    /// </summary>
    public interface ICollectionProvider
    {
        /// <summary>
        /// Gets the collection.
       /// </summary>
        /// <returns></returns>
        IList<ICatalogItem> GetCollection();
    }

    /// <summary>
    /// The control provider interface to provide instances of UI controls to the ICatalogCollection
    /// </summary>
    public interface IControlProvider
    {
        /// <summary>
        /// Gets the controls.
        /// </summary>
        IEnumerable<CatalogItemControl> Controls
        {
            // Read-only view of the controls. Instances are obtained per item from
            // GetControlInstance and handed back through ReleaseControl, so each control taken
            // should later be released.
            get;
        }

        /// <summary>
        /// Gets the control instance.
        /// </summary>
        /// <returns></returns>
        CatalogItemControl GetControlInstance(ICatalogItem item);

        /// <summary>
        /// Releases the control.
        /// </summary>
        /// <param name="control">The object.</param>
        void ReleaseControl(CatalogItemControl control);
    }
    
}
