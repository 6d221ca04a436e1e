/*
 * A catalog item group that keeps a separate item list for each filter key ("pb", "avi", "movie",
 * "draw", "game", "favorite"). Items is redirected to the current filter's list, so every
 * inherited operation on Items works on that list only. SetFilter switches lists, hides the
 * current controls and rebuilds the view. Search and CancelSearch do nothing here.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
    public class CollectionItemGroup : CatalogItemGroup
    {
	    [Serializable]
	    public class Collection
	    {
		    public readonly string Id;
		    public List<ICatalogItem> CatalogItems;
	    }
	    
        /// <summary>
        /// Reads and writes go through the dictionary indexer, so currentFilter must be one of its
        /// keys, or a KeyNotFoundException is thrown.
        /// </summary>
        protected override System.Collections.Generic.List<JalvaNor.Penguin.Source.Model.ICatalogItem> Items 
        { 
                
                get
                {
                    return this.catalogItems[currentFilter];
                }
                set
                {
                    catalogItems[currentFilter] = value;
                } 
        }

	    public bool EditMode = false;
        
        private string currentFilter = "fav"; 
        private Dictionary<string,List<ICatalogItem>> catalogItems = new Dictionary<string, List<ICatalogItem>>{
	        {"pb",new List<ICatalogItem>()},
	        {"avi",new List<ICatalogItem>()},
	        {"movie",new List<ICatalogItem>()},
	        {"draw",new List<ICatalogItem>()},
	        {"game",new List<ICatalogItem>()},
	        {"favorite",new List<ICatalogItem>()},
        };
        
        /// <summary>
        /// Setting the current filter again does nothing. In EditMode only the filter changes and
        /// the controls are left as shown.
        /// </summary>
        public void SetFilter(string filter)
        {
	        if(currentFilter == filter)
		        return;
	        
	        currentFilter = filter;
	        
	        if (!EditMode)
	        {
		        for (var i = Controls.Count - 1; i >= 0; i--)
		        {
			        var control = (CatalogItemControl)Controls[i];
			        if (control != null)
			        {
				        // Set on every control before HideItems runs, so this applies to all
				        // controls being hidden by the switch.
				        control.UiItem.DeactivateOnHide = true; 
			        }
		        }
		        
		        this.HideItems();
		        // More than five items gives two rows, otherwise one. For example, 6 items gives 2
		        // and 5 items gives 1.
		        SetMaxSize(Items.Count > 5 ? 2 : 1);
		        this.UpdateView();
	        }

        }
        /// <summary>
        /// Appends to the list without refreshing the view. An unknown filter key throws
        /// KeyNotFoundException.
        /// </summary>
        public void AddItemsForFilter(string filter, IEnumerable<ICatalogItem> items)
        {
	        catalogItems[filter].AddRange(items);
        }

        /// <summary>
        /// Empties every filter's list. Nothing else in this method touches the controls.
        /// </summary>
        public override void ClearItems()
        {
	        foreach (List<ICatalogItem> item in catalogItems.Values)
	        {
		        item.Clear();
	        }
        }

        public override int Search(SearchData searchData)
        {
	        return 0;
        }

        public override void CancelSearch()
        {
        }
    }
}
