/*
 * Coordinates a catalog search across registered ISearchable objects. Search raises OnSearch, asks
 * every registered searchable to match CurrentData, and sums the counts they return into
 * CurrentMatches. CancelSearch notifies its subscribers, then replaces CurrentData with a fresh
 * instance. Subscribing a searchable does two things: it lists the searchable for Search, and it
 * hooks the searchable's CancelSearch into OnCancelSearch. UnsubscribeSearchable or ClearAll
 * undoes both.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Scenes.General.Catalog.Search;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    public class CatalogSearch
    {
        /// <summary>
        /// Static, so every instance shares one flag; it turns true after Search and false after
        /// CancelSearch.
        /// </summary>
        public static bool SearchActive = false;
        
        public event Action OnSearch;
        public event Action OnCancelSearch;

        private readonly List<ISearchable> searchables = new List<ISearchable>(); 
        
        public SearchData CurrentData { get; private set; } = new SearchData();
        public int CurrentMatches { get; private set; }

        public void Search()
        {
            // Reset before summing so that matches from an earlier search are not carried over.
            CurrentMatches = 0;
            
            OnSearch?.Invoke();

            foreach (var searchable in searchables)
            {
                CurrentMatches += searchable.Search(CurrentData);
            }

            SearchActive = true;
        }

        public void CancelSearch()
        {
            OnCancelSearch?.Invoke();
            
            // Replaced only after the cancel handlers have run, so they still see the query being
            // cancelled.
            CurrentData = new SearchData();

            SearchActive = false;
        }
        
        public void SubscribeSearchable(ISearchable searchable)
        {
            if (!searchables.Contains(searchable))
            {
                searchables.Add(searchable);
            }
            
            OnCancelSearch += searchable.CancelSearch;
        }
        
        public void UnsubscribeSearchable(ISearchable searchable)
        {
            searchables.Remove(searchable);

            OnCancelSearch -= searchable.CancelSearch;
        }

        public void ClearAll()
        {
            foreach (var searchable in searchables)
            {
                OnCancelSearch -= searchable.CancelSearch;
            }
            
            searchables.Clear();
            OnSearch = null;
            OnCancelSearch = null;
        }
    }
}
