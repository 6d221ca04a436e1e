/*
 * Lets scene objects take part in a catalog search through UnityEvents. Search raises OnSearch and
 * always reports zero matches; CancelSearch raises OnCancelSearch.
 */
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Search
{
    public class SearchAction : MonoBehaviour, ISearchable
    {
        public UnityEvent OnSearch;
		public UnityEvent OnCancelSearch;
		
        public int Search(SearchData searchData)
        {
            OnSearch?.Invoke();
            return 0;
        }

        public void CancelSearch()
        {
            OnCancelSearch?.Invoke();
        }
    }
}
