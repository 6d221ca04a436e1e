/*
 * Drives one row in the settings content list, showing a catalog item's title, license or
 * subscription status, file size, expired styling and cover thumbnail. A caller stores the item
 * with SetData and then calls RefreshData, which fills each field from that item. The accessors at
 * the bottom expose the item's product, license, activation and bundle, and they return null when
 * no item is set. Status text depends on the license type and on an end date: DateTime.MaxValue
 * reads as unlimited, and a date that is not after now reads as expired. Thumbnails load
 * asynchronously, either from a cover URL on a shared coroutine host or from the item's asset
 * bundle.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.CoreLibrary.Extensions.LitJson;
using AspectRatioFitter = UnityEngine.UI.AspectRatioFitter;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Utils;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using Activation = JalvaNor.Penguin.Model.Wapiti.WapitiActivation;
using Product = JalvaNor.Penguin.Model.Wapiti.WapitiProduct;

#endregion

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public class SettingsContentItemView : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// Log tag passed to each warning and exception this view writes.
        /// </summary>
        private const string TAG = "SettingsContentItemView";

        #endregion

        #region UI elements

        [SerializeField]
        protected Toggle toggle;

        [SerializeField]
        protected UiItem thumbnail;

        [SerializeField]
        protected UiItem expired;

        [SerializeField]
        protected TextMeshProUGUI titleLabel;

        [SerializeField]
        protected TextMeshProUGUI descLabel;

        [SerializeField]
        protected TextMeshProUGUI sizeLabel;

        /// <summary>
        /// Applied to the title and description once the item is found to be expired.
        /// </summary>
        [SerializeField]
        protected ColorReference expiredColor;
        #endregion

        #region Stored data


        // Data store for this list item
        private WapitiCatalogItem item;

        private ContentManagementCategory category;

        // Coroutines
        private Coroutine loadThumbnailCoroutine;
        #endregion

        #region Public methods

        /// <summary>
        /// This only stores the item; no label changes until RefreshData is called.
        /// </summary>
        public void SetData(WapitiCatalogItem data)
        {
            item = data;

        }

        public WapitiCatalogItem GetData()
        {
            return item;
        }

        #endregion

        #region Public Properties

        public ContentManagementCategory Category
        {
            get => category;
            set => category = value;
        }
        #endregion

        #region Get information

        /// <summary>
        /// Re-derives each displayed field from the stored item. Call it after SetData, and again
        /// whenever the item's license or activation may have changed.
        /// </summary>
        public void RefreshData()
        {
            SetTitle();
            SetDescription();
            SetSize();
            CheckExpirationDate();
            SetThumbnail();
        }

        /// <summary>
        /// Product metadata wins over bundle metadata, and with neither the label is cleared.
        /// </summary>
        protected virtual void SetTitle()
        {
            if (Product != null)
            {
                titleLabel.text = Product.GetMetaProperty("title");

            }
            else if (item.Bundle?.Meta != null)
            {
                if (item.Bundle.Meta.IsForCurrentPlatform)
                {
                    titleLabel.text = item.Bundle.Meta.Title;
                }
                else
                {
                    // A bundle meant for another platform gets that platform appended, so title T
                    // for platform P reads "T (P)".
                    titleLabel.text = item.Bundle.Meta.Title + " (" + item.Bundle.Meta.Platform + ")";
                }
            }
            else
            {
                titleLabel.text = "";
            }
        }

        /// <summary>
        /// The description is chosen by license first, then by subscription eligibility, and
        /// otherwise falls back to a dash. Each branch reads its text from localised keys.
        /// </summary>
        protected virtual void SetDescription()
        {
            
            if (License != null)
            {
                switch (License.Type)
                {
                    case WapitiLicense.WapitiLicenseType.Purchased:
                    {
                        // Purchased items show which store the purchase came from, and any store
                        // type not listed gets the unknown-store text.
                        switch (License.StoreType)
                        {
                            case WapitiLicense.WapitiStoreType.Apple:
                                descLabel.text = LanguageManager.Instance
                                    .GetLocalisedString("settings.content.storetype.apple");
                                break;
                            case WapitiLicense.WapitiStoreType.Google:
                                descLabel.text = LanguageManager.Instance
                                    .GetLocalisedString("settings.content.storetype.google");
                                break;
                            case WapitiLicense.WapitiStoreType.Evrovo:
                                descLabel.text = LanguageManager.Instance
                                    .GetLocalisedString("settings.content.storetype.evrovo");
                                break;
                            default:
                                descLabel.text = LanguageManager.Instance
                                    .GetLocalisedString("settings.content.storetype.unknown");
                                break;
                        }
                        break;
                    }
                    case WapitiLicense.WapitiLicenseType.Subscribed:
                    {
                        // Subscribed items take their date from the valid subscription activation
                        // for the product's book type, not from the item's own activation.
                        DateTime endDate = ActivationsManager.Instance
                            .GetValidSubscriptionActivation(Product.BookType).GetEffectiveEndDate();
                        // The comparison is strict, so an end date equal to now falls into the
                        // expired branch.
                        if (endDate > DateTime.Now)
                        {
                            //end date in the future => subscription valid
                            descLabel.text = endDate == DateTime.MaxValue
                                ? LanguageManager.Instance
                                    .GetLocalisedString("settings.content.subscription.unlimited")
                                : string.Format(LanguageManager.Instance
                                        .GetLocalisedString("settings.content.subscription.expires"),
                                    FormatUtil.ParseToPresentableDate(endDate));
                        }
                        else
                        {
                            //end date passed => subscription expired
                            descLabel.text = string.Format(LanguageManager.Instance
                                    .GetLocalisedString("settings.content.subscription.expired"),
                                FormatUtil.ParseToPresentableDate(endDate));
                        }
                        break;
                    }
                    case WapitiLicense.WapitiLicenseType.Borrowed:
                    case WapitiLicense.WapitiLicenseType.Demo:
                    {
                        DateTime endDate;
                        // The activation's effective end date is preferred, and the license's own
                        // valid-until date is used only when the item has no activation.
                        if (Activation != null)
                        {
                            endDate = Activation.GetEffectiveEndDate();
                        }
                        else
                        {
                            endDate = License.GetValidUntil();
                        }

                        if (endDate > DateTime.Now)
                        {
                            //end date in the future => license valid
                            if (endDate == DateTime.MaxValue)
                            {
                                // Borrowed and demo items share the date logic; this switch only
                                // picks the borrow or demo key for the unlimited case.
                                switch (License.Type)
                                {
                                    case WapitiLicense.WapitiLicenseType.Borrowed:
                                        descLabel.text = LanguageManager.Instance
                                            .GetLocalisedString("settings.content.borrow.unlimited");
                                        break;
                                    case WapitiLicense.WapitiLicenseType.Demo:
                                        descLabel.text = LanguageManager.Instance
                                            .GetLocalisedString("settings.content.demo.unlimited");
                                        break;
                                }
                            }
                            else
                            {
                                // The end date is made presentable by FormatUtil and substituted
                                // into the localised string's placeholder.
                                switch (License.Type)
                                {
                                    case WapitiLicense.WapitiLicenseType.Borrowed:
                                        descLabel.text = string.Format(LanguageManager.Instance
                                                .GetLocalisedString("settings.content.borrow.expires"),
                                            FormatUtil.ParseToPresentableDate(endDate));
                                        break;
                                    case WapitiLicense.WapitiLicenseType.Demo:
                                        descLabel.text = string.Format(LanguageManager.Instance
                                                .GetLocalisedString("settings.content.demo.expires"),
                                            FormatUtil.ParseToPresentableDate(endDate));
                                        break;
                                }
                            }
                        }
                        else
                        {
                            //end date passed => license expired
                            switch (License.Type)
                            {
                                // Expired text still shows the date that has passed.
                                case WapitiLicense.WapitiLicenseType.Borrowed:
                                    descLabel.text = string.Format(LanguageManager.Instance
                                            .GetLocalisedString("settings.content.borrow.expired"),
                                        FormatUtil.ParseToPresentableDate(endDate));
                                    break;
                                case WapitiLicense.WapitiLicenseType.Demo:
                                    descLabel.text = string.Format(LanguageManager.Instance
                                            .GetLocalisedString("settings.content.demo.expired"),
                                        FormatUtil.ParseToPresentableDate(endDate));
                                    break;
                            }
                        }

                        break;
                    }
                }
            }
            else if (item.CanActivateWithSubscription)
            {
                // Items with no license but activatable through a subscription show that
                // subscription's status, by the same rules as the Subscribed case.
                DateTime endDate = ActivationsManager.Instance
                    .GetValidSubscriptionActivation(Product.BookType).GetEffectiveEndDate();
                if (endDate > DateTime.Now)
                {
                    //end date in the future => subscription valid
                    descLabel.text = endDate == DateTime.MaxValue
                        ? LanguageManager.Instance.GetLocalisedString("settings.content.subscription.unlimited")
                        : string.Format(
                            LanguageManager.Instance.GetLocalisedString("settings.content.subscription.expires"),
                            FormatUtil.ParseToPresentableDate(endDate));
                }
                else
                {
                    //end date passed => subscription expired
                    descLabel.text = string.Format(
                        LanguageManager.Instance.GetLocalisedString("settings.content.subscription.expired"),
                        FormatUtil.ParseToPresentableDate(endDate));
                }
            }
            else
            {
                // Reached when an item has no license and cannot use a subscription. The dash
                // keeps the row from showing an empty description.
                PLog.Warning(TAG, "SetDescription() not implemented, leaving it empty", "SetDescription");
                descLabel.text = "-";
            }
        }

        protected virtual void SetSize()
        {
            // Size stays 0 when no item is set, so the label shows the formatted zero size.
            long size = 0;

            if (GetData() != null)
            {
                size = GetData().FileSize;
            }

            sizeLabel.text = FileSize.Format(size);
        }

        /// <summary>
        /// This only switches the expired styling on; a non-expired result leaves the marker and
        /// label colours as they are.
        /// </summary>
        protected virtual void CheckExpirationDate()
        {
            var isExpired = false;
            // Only a license with a valid-until constraint is judged by its own date here.
            // Otherwise, subscription-eligible items are judged by their subscription's end date.
            if (License != null && License.HasValidUntilConstraint)
            {
                isExpired = License.GetValidUntil() < DateTime.Now;
            }
            else if(item.CanActivateWithSubscription)
            {
                isExpired = ActivationsManager.Instance.GetValidSubscriptionActivation(Product.BookType).GetEffectiveEndDate() < DateTime.Now;
            }

            if (isExpired)
            {
                expired.SetInstantVisibility(true);
                titleLabel.color = expiredColor.Value;
                descLabel.color = expiredColor.Value;
            }
        }

        private void SetThumbnail()
        {
            // The thumbnail is hidden at once so no previous image shows while the new cover
            // loads.
            thumbnail.SetInstantVisibility(false);

            if (Product != null)
            {
                string coverUrl = Product.GetMetaProperty("cover_catalog");
                // A missing or empty cover URL leaves the thumbnail hidden.
                if(!string.IsNullOrEmpty(coverUrl))
                {
                    // Cancel current load if available
                    if (loadThumbnailCoroutine != null)
                    {
                        // The running load is stopped on the same host that started it, as Unity
                        // requires for a Coroutine handle. The new load also runs on that shared
                        // host, so it keeps running even if this row's object is deactivated.
                        AppController.Instance.CoroutineSlave.StopCoroutine(loadThumbnailCoroutine);
                    }

                    // Start loading the thumbnail for this list item
                    loadThumbnailCoroutine = AppController.Instance.CoroutineSlave.StartCoroutine(LoadThumbnail(coverUrl));
                }
            }
            else if (item.Bundle != null)
            {
                // Items without a product but with a bundle take the cover asset stored inside
                // that bundle.
                UnityThread.ExecuteCoroutine(LoadThumbnailFromBundle());
            }
        }

        #endregion

        #region Worker methods

        /// <summary>
        /// Loads the cover through the asset manager and applies it as a sprite. A load exception
        /// is logged with the product's update key and leaves the thumbnail hidden.
        /// </summary>
        private IEnumerator LoadThumbnail(string coverUrl)
        {
            AssetLoader assetLoader = AssetManager.LoadCover(coverUrl);
            yield return assetLoader.LoadAsset();
            
            if (assetLoader.Result.Exception != null)
            {
                PLog.Exception(TAG, "Couldn't load thumbnail image for product " +
                    "'" + Product.UpdateKey + "'", assetLoader.Result.Exception, "LoadThumbnail");
                yield break;
            }
            
            // The loader result is cast with as, so anything other than a Sprite becomes null.
            Sprite textureResult = assetLoader.Result.Result as Sprite;

            // Set image on UI
			if (thumbnail != null)
			{
                thumbnail.GetComponent<Image>().sprite = textureResult;
                // Matching the fitter's ratio to the sprite keeps the cover from being stretched.
                thumbnail.GetComponent<AspectRatioFitter>().aspectRatio = textureResult.AspectRatio();
                thumbnail.SetVisibility(true);
			}

            // Clearing the handle tells the next SetThumbnail there is no running load to stop.
            loadThumbnailCoroutine = null;
        }

        /// <summary>
        /// Opens the item's metadata asset bundle, loads the cover sprite named in the bundle meta
        /// asynchronously, shows it, then unloads the bundle.
        /// </summary>
        private IEnumerator LoadThumbnailFromBundle()
        {
            string bundlePath = item.Bundle.GetMetaAssetBundlePath();

            AssetLoader loader = AssetManager.LoadAssetBundle(bundlePath);
            yield return loader.LoadAsset();
            
            if (loader.Result.Exception != null)
            {
                PLog.Exception(TAG, "Couldn't load thumbnail image from bundle.", loader.Result.Exception, "LoadThumbnailFromBundle");
                yield break;
            }

            AssetBundle meta = loader.Result.Result as AssetBundle;
            // Meta.Cover is the asset name looked up inside the loaded bundle.
            AssetBundleRequest imageLoader = meta.LoadAssetAsync<Sprite>(item.Bundle.Meta.Cover);
            yield return imageLoader;
            
            Sprite sprite = (Sprite) imageLoader.asset;
            thumbnail.GetComponent<Image>().sprite = sprite;
            thumbnail.GetComponent<AspectRatioFitter>().aspectRatio = sprite.AspectRatio();
            thumbnail.SetVisibility(true);
            
            // Unload(false) frees the bundle itself but keeps assets already loaded from it, so
            // the sprite just assigned stays valid.
            meta.Unload(false);
        }
        #endregion

        #region Selection
        public void ToggleSelected()
        {
            // Setting isOn raises the toggle's value-changed event, so listeners react as if the
            // user had clicked.
            Toggle.isOn = !Toggle.isOn;
        }


        public Toggle Toggle => toggle;
        #endregion

        #region Accessors
        /// <summary>
        /// Each accessor uses null-conditionals, so it returns null when no item has been set.
        /// </summary>
        public Product Product => item?.Product;
        /// <summary>
        /// The activation's license takes precedence. The license to activate is used only when
        /// there is no activation or it carries no license.
        /// </summary>
        public WapitiLicense License => item?.Activation?.License ?? item?.LicenseToActivate;
        
        public Activation Activation => item?.Activation;
        
        public Model.Bundle.Bundle Bundle => item?.Bundle;

        #endregion
    }
}
