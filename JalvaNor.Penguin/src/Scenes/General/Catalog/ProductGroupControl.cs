/*
 * Shows one product group as a catalog tile with a title, a tint and a cover image loaded
 * asynchronously. The owning group calls ProcessData, which stores the item and the completion
 * callback, fills the label, then yields on LoadCover. LoadCover sets the sprite if the loader
 * produced one and finally invokes the stored callback. Completion is therefore signalled after
 * the cover attempt whether or not an image arrived. A click reports the stored item through
 * OnSelect, and visibility calls are forwarded to uiItem.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    public class ProductGroupControl : BaseCatalogControl<WapitiProductGroup>
    {
        [SerializeField]
        private UiItem uiItem;
		[SerializeField]
		private PenguinButton button;
		[SerializeField]
		private Image coverImage;
        [SerializeField]
        private TextMeshProUGUI label;
        
        public Action<WapitiProductGroup> OnSelect;

        private Action loadComplete;
        private WapitiProductGroup currentItem;

        private void Awake()
        {
            // Starts hidden so the group can reveal it with Show or InstantShow once loading
            // finishes.
            uiItem.SetInstantVisibility(false);
        }

		private void OnDestroy()
        {
			// Destroys the texture behind the loaded cover sprite together with the tile; tiles
			// without a cover skip this.
			if(coverImage.sprite != null)
                Destroy(coverImage.sprite.texture);
		}

		public override void Show()
        {
            uiItem.SetVisibility(true);
        }

        public override void Hide()
        {
            uiItem.SetVisibility(false);
        }

        public override void InstantShow()
        {
            uiItem.SetInstantVisibility(true);
        }

        public override void InstantHide()
        {
            uiItem.SetInstantVisibility(false);
        }

        private void OnEnable()
        {
            button.onClick.AddListener(Clicked);
        }

        private void OnDisable()
        {
            button.onClick.RemoveListener(Clicked);
        }

        private void Clicked()
        {
            OnSelect?.Invoke(currentItem);
        }

        public override IEnumerator ProcessData(WapitiProductGroup item, Action onComplete = null)
        {
            currentItem = item;
            loadComplete = onComplete;
            
            label.text = item.Title;
            label.color = item.Color;
            
            yield return LoadCover(item.ImagePath);
        }

        public override IEnumerator RefreshState(WapitiProductGroup item, Action onComplete = null)
        {
            // Has no state to refresh, so it completes immediately.
            onComplete?.Invoke();
            yield break;
        }

        /// <summary>
        /// True only when the item is the one this tile currently shows.
        /// </summary>
        public override bool ItemEquals(WapitiProductGroup item)
        {
            return Equals(currentItem, item);
        }

        private IEnumerator LoadCover(string url)
        {
            AssetLoader coverLoader = AssetManager.LoadCover(url);
            yield return coverLoader.LoadAsset();
            // A missing result leaves the previous sprite in place.
            if (coverLoader.Result.Result != null)
            {
                coverImage.sprite = (Sprite)coverLoader.Result.Result;
            }
            loadComplete?.Invoke();
        }
    }
}
