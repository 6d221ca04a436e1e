/*
 * Base list item for a selectable content entry that pairs a license with a product. Callers call
 * SetData and then RefreshData. RefreshData fills the title and description through virtual hooks
 * that subclasses override, and it loads the product's cover thumbnail. The thumbnail loads in a
 * coroutine hosted on the app controller's CoroutineSlave, and the placeholder shows until the
 * sprite arrives. The default image is used when the product has no cover metadata.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
	public class SettingsContentSelectableItemView : MonoBehaviour
	{
		
		// -------------------------------------------
		// Editor Vars
		// -------------------------------------------

        [SerializeField] private UiItem thumbnail;
		[SerializeField] private UiItem thumbnailDefault;
		[SerializeField] private UiItem thumbnailPlaceholder;

		[SerializeField] protected TextMeshProUGUI titleLabel;
		[SerializeField] protected TextMeshProUGUI descLabel;

		// -------------------------------------------
        // Vars
        // -------------------------------------------
        
        protected WapitiLicense license;
        protected WapitiProduct product;

        /// <summary>
        /// Tracks the running load so that a repeated refresh can stop it before starting another.
        /// </summary>
        private Coroutine loadThumbnailCoroutine;
        
        public void SetData(WapitiLicense license, WapitiProduct product)
        {
	        this.license = license;
	        this.product = product;
        }


        public WapitiLicense GetLicenseData()
        {
	        return license;
        }

        
        public WapitiProduct GetProductData()
        {
	        return product;
        }

        /// <summary>
        /// Requires SetData to have been called first, since SetThumbnail reads product metadata.
        /// </summary>
        public void RefreshData()
        {
	        SetTitle();
	        SetDescription();
	        SetThumbnail();
        }


		// -------------------------------------------
		// Protected Util
		// -------------------------------------------

		protected virtual void SetTitle()
		{
			// Base behavior for subclasses that do not override the hook: log a warning and blank
			// the label.
			PLog.Warning("[" + nameof(SettingsContentSelectableItemView) + "] SetTitle() not implemented, leaving it empty");
			titleLabel.text = "";
		}
		
		
		protected virtual void SetDescription()
		{
			// Same fallback as SetTitle, applied to the description label.
			PLog.Warning("[" + nameof(SettingsContentSelectableItemView) + "] SetDescription() not implemented, leaving it empty");
			descLabel.text = "";
		}


		/// <summary>
		/// The default, real and placeholder images are kept mutually exclusive: exactly one is
		/// left visible by each branch.
		/// </summary>
		private void SetThumbnail()
		{
			var coverUrl = product.GetMetaProperty("cover_catalog");
			
			// A missing or empty cover_catalog value skips loading entirely and shows the default
			// image without animation.
			if (string.IsNullOrEmpty(coverUrl))
			{
				thumbnailDefault.SetInstantVisibility(true);
				thumbnail.SetInstantVisibility(false);
				thumbnailPlaceholder.SetInstantVisibility(false);
				return;
			}
			
			// The placeholder uses the animated SetVisibility, while the other images are hidden
			// instantly.
			thumbnailPlaceholder.SetVisibility(true);
			thumbnail.SetInstantVisibility(false);
			thumbnailDefault.SetInstantVisibility(false);

			// Stops an older load so that it cannot overwrite the thumbnail with a stale cover
			// after a newer refresh.
			if (loadThumbnailCoroutine != null)
			{
				App.AppController.Instance.CoroutineSlave.StopCoroutine(loadThumbnailCoroutine);
			}
			loadThumbnailCoroutine = App.AppController.Instance.CoroutineSlave.StartCoroutine(LoadThumbnail(coverUrl));
		}


		private IEnumerator LoadThumbnail(string coverUrl)
		{
			var assetLoader = AssetManager.LoadCover(coverUrl);
			yield return assetLoader.LoadAsset();

			// On failure, the method logs and exits, leaving the placeholder visible.
			if (assetLoader.Result.Exception != null)
			{
				PLog.Exception("[" + nameof(SettingsContentSelectableItemView) + "] Couldn't load the thumbnail image for product '" + product.UpdateKey + "'", assetLoader.Result.Exception);
				yield break;
			}

			var sprite = assetLoader.Result.Result as Sprite; 
				
			// display
			thumbnail.GetComponent<Image>().sprite = sprite;
			// Copies the sprite's aspect ratio into the fitter so that the image is not stretched.
			thumbnail.GetComponent<AspectRatioFitter>().aspectRatio = sprite.AspectRatio();
			thumbnailPlaceholder.SetInstantVisibility(false);
			thumbnail.SetVisibility(true);

			loadThumbnailCoroutine = null;
		}
	}
}
