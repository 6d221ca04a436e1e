/*
 * Defines what a catalog tile must provide for BaseCatalogGroup: visibility changes, coroutine
 * loading with a completion callback, and identity matching against an item.
 */
using System.Collections;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
    public abstract class BaseCatalogControl<T> : MonoBehaviour where T : class
    {
        public abstract void Show();

        public abstract void Hide();
        
        public abstract void InstantHide();
        
        public abstract void InstantShow();
        
        public abstract IEnumerator ProcessData(T item, System.Action onComplete = null);
        public abstract bool ItemEquals(T item);

        public abstract IEnumerator RefreshState(T item, System.Action onComplete);

        public void SetInteractable(bool interactable)
        {
            // Setting blocksRaycasts to false stops the tile from receiving pointer input while it
            // stays visible.
            gameObject.GetComponent<CanvasGroup>(true).blocksRaycasts = interactable;
        }
    }
}
