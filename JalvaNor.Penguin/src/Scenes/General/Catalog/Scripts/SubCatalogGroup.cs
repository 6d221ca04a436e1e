/*
 * Base for catalog groups that open a nested CatalogItemGroup for a tapped item, with a pip placed
 * on that item. During opening and closing, Animating is true and the CanvasGroup stops blocking
 * raycasts. OnAnimationStart and OnAnimationComplete also turn off a GameEventListener on the same
 * object and turn it back on. Opening runs as a coroutine, and a new open or a close stops the one
 * still running. Search and CancelSearch both close the sub-group.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
    public abstract class SubCatalogGroup<T> : BaseCatalogGroup<T>, ISearchable where T : class
    {
        [SerializeField]
        private CatalogItemGroup subGroup;

        [SerializeField]
        protected UiItemBase subGroupUi;

        [SerializeField]
        private RectTransform pip;

        [SerializeField]
        private UiItemBase pipUi;

        [SerializeField]
        private UnityEvent onSubGroupShow;

        /// <summary>
        /// Awake adds handlers here, so callers should add theirs with += rather than replacing the
        /// delegate.
        /// </summary>
        public Action OnAnimationStart;
        public Action OnAnimationComplete;
        public bool Animating { get; private set; }


        private CanvasGroup cg;
        private GameEventListener moveListener;
        private Coroutine reloadRoutine;

        private void Awake()
        {
            this.cg = this.gameObject.GetComponent<CanvasGroup>(true);
            this.pipUi.SetInstantVisibility(false);

            this.moveListener = this.GetComponent<GameEventListener>();
            if (this.moveListener != null)
            {
                this.OnAnimationStart += () => { this.moveListener.enabled = false; };
                this.OnAnimationComplete += () => { this.moveListener.enabled = true; };
            }
        }

        private void Start()
        {
            this.subGroupUi.SetInstantVisibility(false);
        }

        /// <summary>
        /// If a running reload is stopped here, its own CompleteAnimation never runs. This hide's
        /// cleanup is then what clears Animating and restores raycasts.
        /// </summary>
        [ContextMenu("Hide Group")]
        public void HideSubGroup()
        {
            if (reloadRoutine != null)
            {
                StopCoroutine(reloadRoutine);
                reloadRoutine = null;
            }

            this.StartAnimation();

            if (this.pip != null)
            {
                // Moving the pip back under this group, keeping its world position, keeps it from
                // going wherever the tapped item goes while it fades out.
                this.pip.transform.SetParent(this.transform, true);
                this.pipUi.SetVisibility(false);
            }

            Action cleanupAction = null;
            // The handler removes itself so that it runs once for this hide. The sub-group's items
            // are cleared only after the hide finishes, so they stay visible while fading out.
            cleanupAction = () =>
            {
                this.subGroupUi.OnHideComplete -= cleanupAction;
                this.subGroup.ClearItems();
                this.CompleteAnimation();
                this.SetAllControlsInteractable(true);
            };

            this.subGroupUi.OnHideComplete += cleanupAction;
            this.subGroupUi.SetVisibility(false);
        }

        protected void SetPipPosition(RectTransform tappedItem)
        {
            if (this.pip == null)
            {
                return;
            }

            // Parenting without keeping world position and then zeroing the anchored position puts
            // the pip at the tapped item's anchor point.
            this.pip.transform.SetParent(tappedItem, false);
            this.pip.anchoredPosition = Vector3.zero;
        }

        protected void ReloadSubCatalog(IEnumerable<WapitiCatalogItem> products)
        {
            if (reloadRoutine != null)
            {
                StopCoroutine(reloadRoutine);
                reloadRoutine = null;
            }

            reloadRoutine = StartCoroutine(ReloadSubCatalogRoutine(products));
        }
        
        /// <summary>
        /// Visibility is read first. An already open sub-group is set visible instantly, and a
        /// closed one is shown through SetVisibility. The old items are cleared before the new
        /// products are added. The animation counts as complete only once subGroupUi stops
        /// animating.
        /// </summary>
        System.Collections.IEnumerator ReloadSubCatalogRoutine(IEnumerable<WapitiCatalogItem> products)
        {
            var isOpen = this.subGroupUi.Visible;

            this.onSubGroupShow.Invoke();
            this.StartAnimation();
            this.subGroup.ClearItems();

            if (!isOpen)
            {
                this.subGroupUi.SetVisibility(true);
            }
            else
            {
                this.subGroupUi.SetInstantVisibility(true);
            }

            this.pipUi.SetVisibility(true);

            subGroup.Animate = true;
            subGroup.WaitForCompletion = false;
            subGroup.AddItems(products);
            
            yield return new WaitWhile(()=>subGroupUi.Animating);
            reloadRoutine = null;
            this.CompleteAnimation();
        }

        private void StartAnimation()
        {
            this.Animating = true;
            this.OnAnimationStart?.Invoke();
            this.cg.blocksRaycasts = false;
        }

        private void CompleteAnimation()
        {
            this.Animating = false;
            this.OnAnimationComplete?.Invoke();
            this.cg.blocksRaycasts = true;
        }

        /// <summary>
        /// Any search closes the sub-group, and this group reports zero matches.
        /// </summary>
        public int Search(SearchData searchData)
        {
            this.HideSubGroup();
            return 0;
        }

        public void CancelSearch()
        {
            this.HideSubGroup();
        }
    }
}
