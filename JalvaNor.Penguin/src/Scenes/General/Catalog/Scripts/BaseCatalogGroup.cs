/*
 * Keeps a set of tile controls in a container in step with the Items list. AddItems, ReplaceItems
 * and UpdateView all restart one update coroutine. That coroutine reuses tiles whose ItemEquals
 * matches an item, creates and loads tiles for the rest, destroys tiles no longer matched, then
 * refreshes all tiles. A counter of pending loads decides when loading ends. At that point
 * OnCatalogLoadComplete fires and, if WaitForCompletion is set, the tiles are shown either at once
 * or one by one, depending on Animate.
 */
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Scripts.Components;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
    public abstract class BaseCatalogGroup<T> : MonoBehaviour where T: class
    {
        [SerializeField]
        private RectTransform container;
        
        [SerializeField]
        protected UiItemBase placeHolder;

        [SerializeField]
        private RectTransform loaderPosition;

        [SerializeField]
        private InlineLoader loaderPrefab;
        
        /// <summary>
        /// Tiles in display order; Controls exposes this same list.
        /// </summary>
        private readonly List<BaseCatalogControl<T>> controls = new List<BaseCatalogControl<T>>();
        private bool loading;
        /// <summary>
        /// Pending-load counter, decremented by ControlLoaded; see UpdateViewRoutine for how it
        /// reaches zero.
        /// </summary>
        private int loadingBundles;
        private InlineLoader currentLoader;

        /// <summary>
        /// When false, each new tile is shown as soon as it has loaded instead of all tiles
        /// together at the end.
        /// </summary>
        public bool WaitForCompletion = true;
        public bool Animate;

        public System.Action OnCatalogLoadComplete;
        
        protected abstract List<T> Items { get; set; }
        protected abstract BaseCatalogControl<T> GetPrefab(T catalogItem);
        
        public List<BaseCatalogControl<T>> Controls => controls;

        public bool IsLoading => loading;
        
        private Coroutine updateRoutine;
        private Coroutine showRoutine;

        private void Start()
        {
            if(placeHolder != null)
                placeHolder.SetInstantVisibility(false);
        }

        public virtual void ReplaceItems(IEnumerable<T> catalogItems)
        {
            // Stopped first so a running pass does not keep adding tiles for the old list.
            StopUpdateView();

            Items.Clear();

            AddItems(catalogItems);
        }

        public virtual void AddItems(IEnumerable<T> catalogItems)
        {
            Items.AddRange(catalogItems);
            UpdateView();
        }

        public void HideItems()
        {
            foreach (var control in controls)
            {
                control.Hide();
            }
        }

        public virtual void ClearItems()
        {
            StopUpdateView();
            Items.Clear();
            ClearView();

            // Unlike UpdateView, this hides the placeholder even though the list is now empty.
            if (placeHolder != null)
            {
                placeHolder.SetVisibility(false);
            }
        }
        
        protected void UpdateView()
        {
            StopUpdateView();
            
            if (placeHolder != null)
            {
                placeHolder.SetVisibility(Items.Count <= 0);
            }
            
            // The object is activated before StartCoroutine because Unity cannot start a coroutine
            // on an inactive object.
            gameObject.SetActive(true);
            
            updateRoutine = StartCoroutine(UpdateViewRoutine());
        }

        private void StopUpdateView()
        {
            if (updateRoutine != null)
            {
                StopCoroutine(updateRoutine);
                updateRoutine = null;
            }
            if (showRoutine != null)
            {
                StopCoroutine(showRoutine);
            }
        }
        
        private IEnumerator UpdateViewRoutine()
        {
            loading = true;
            loadingBundles = 0;
            
            // Counts the pass itself as one pending load, so the counter cannot reach zero before
            // the final ControlLoaded call. With two new items the counter goes 1, then 2, back to
            // 1 after the first tile's callback, 2 again, 1, and finally 0 at the end.
            loadingBundles++;
        
            // A copy of the current tiles. Each tile matched to an item is taken out, so whatever
            // remains afterwards is the set of tiles to destroy.
            var currentControls = new List<BaseCatalogControl<T>>(Controls);

            foreach (var item in Items)
            {
                var control = currentControls.Find(c => c.ItemEquals(item));
                
                if (control == null)
                {
                    //add item
                    var itemControl = GetControl(item);

                    Controls.Add(itemControl);
                    loadingBundles++;
                    
                    // Tiles load one at a time in item order; each tile receives ControlLoaded as
                    // its completion callback.
                    yield return itemControl.ProcessData(item, ControlLoaded);

                    yield return itemControl.RefreshState(item, null);
                    
                    if (!WaitForCompletion)
                    {
                        if (Animate)
                        {
                            itemControl.Show();
                        }
                        else
                        {
                            itemControl.InstantShow();
                        }
                    }
                }
                else
                {
                    currentControls.Remove(control);
                }
            }
            
            foreach (var removedControl in currentControls)
            {
                Controls.Remove(removedControl);
                ReleaseControl(removedControl);
            }

            foreach (var control in Controls)
            {
                // Each tile is refreshed with a null item once the list is settled.
                yield return control.RefreshState(null, null);
            }
            
            ControlLoaded();
        }
        
        private void ClearView()
        {
            foreach (var control in controls)
            {
                ReleaseControl(control);
            }
            controls.Clear();
        }

        private void ControlLoaded()
        {
            // The loading check stops the completion event from firing twice if more callbacks
            // arrive after the count has reached zero.
            if (--loadingBundles <= 0)
            {
                if (loading)
                {
                    loading = false;

                    OnCatalogLoadComplete?.Invoke();

                    if (WaitForCompletion)
                    {
                        if (Animate)
                        {
                            showRoutine = StartCoroutine(ShowCatalogRoutine());
                        }
                        else
                        {
                            foreach (var control in controls)
                            {
                                control.InstantShow();
                            }
                        }
                    }
                }
            }
        }

        private IEnumerator ShowCatalogRoutine()
        {
            foreach (var control in controls)
            {
                control.Show();
                // Staggers the tiles by 0.05 seconds each, so ten tiles take about half a second
                // to appear.
                yield return new WaitForSeconds(0.05f);
            }
            showRoutine = null;
        }

        protected void SetAllControlsInteractable(bool interactable)
        {
            foreach (var control in Controls)
            {
                if (control == null)
                {
                    Debug.LogWarning($"{name} controller was null");
                    continue;
                }
                control.SetInteractable(interactable);
            }
        }
        
        protected virtual BaseCatalogControl<T> GetControl(T catalogItem)
        {
            return Object.Instantiate(GetPrefab(catalogItem), container, false);
        }

        protected virtual void ReleaseControl(BaseCatalogControl<T> catalogItemControl)
        {
            if (catalogItemControl != null)
            {
                Destroy(catalogItemControl.gameObject);
            }
        }
    }
}
