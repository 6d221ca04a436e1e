/*
 * Builds the catalog entry for a book, either from a downloaded Bundle alone or from a server
 * WapitiProduct with an optional Bundle attached, and exposes the search keywords, type name and
 * update state the catalog uses. Create picks the source; when a product exists its metadata wins,
 * and the bundle only supplies the file size. IsMatch and Keywords read from Product when present
 * and otherwise from Bundle, so a bundle-only item needs its Bundle. The two activation methods
 * call WapitiController; on success they refresh Activation from ActivationsManager, clear
 * LicenseToActivate, answer the caller and may then send a product_activate analytics event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;

namespace JalvaNor.Penguin.Source.Model
{
    public class WapitiCatalogItem : ICatalogItem
    {
        private const string TAG = "WapitiCatalogItem";

        public int Index { get; private set; }
        public string Title { get; private set; }
        public string Summary { get; private set; }
        public string Publisher { get; private set; }
        public List<string> Authors { get; private set; } = new List<string>();
        public List<string> Illustrators { get; private set; } = new List<string>();
        public string CoverUrl { get; private set; }
        public string CoverCatalogUrl { get; private set; }
        public List<string> CoverScanUrlList { get; private set; }
        public string BackflipBackgroundUrl { get; private set; }
        public string Age { get; private set; }
        public string ZIZO { get; private set; }
        public string[] Languages { get; private set; }
        public WapitiProduct.WapitiProductBookType BookType { get; private set; }
        public Version Version { get; private set; }
        public long FileSize { get; private set; }
        public string ProductKey { get; private set; }
        public string UpdateKey { get; private set; }
        public string PurchasePrice { get; private set; }
        public string PurchaseLink { get; private set; }
        public PenguinLocale Locale { get; private set; }

        public Bundle Bundle { get; set; }
        public WapitiProduct Product { get; private set; }
        /// <summary>
        /// The current activation for this product, replaced after a successful activation call;
        /// IsBorrowed and UpdateAvailable read it.
        /// </summary>
        public WapitiActivation Activation { get; set; }
        /// <summary>
        /// A license still waiting to be activated; either activation method clears it once it
        /// succeeds.
        /// </summary>
        public WapitiLicense LicenseToActivate { get; set; }
        public bool CanActivateWithSubscription { get; set; }

        private WapitiCatalogItem() { }

        /// <summary>
        /// With no product the item comes only from the bundle, which must then be non-null because
        /// FromBundle reads its metadata.
        /// </summary>
        public static WapitiCatalogItem Create(Bundle bundle, WapitiProduct product)
        {
            WapitiCatalogItem catalogItem;

            if (product == null)
            {
                catalogItem = WapitiCatalogItem.FromBundle(bundle);
            }
            else
            {
                catalogItem = WapitiCatalogItem.FromWapitiProduct(product);
                // The bundle may be null here; FileSize then keeps the value parsed from metadata.
                catalogItem.Bundle = bundle;

                if (bundle != null)
                {
                    // The local bundle's size replaces the file_size value read from the product
                    // metadata.
                    catalogItem.FileSize = bundle.FileSize;
                }

                // Android and iOS players take the price from the in-app purchase store; other
                // platforms and the editor read it from the product metadata.
                bool isStore = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;

                if (isStore && !Application.isEditor)
                {
                    // If the purchase system isn't initialized yet, or the store returns no
                    // product for this key, PurchasePrice stays null.
                    if (IAPManager.Instance.IsInitialized)
                    {
                        Product iapProduct = IAPManager.Instance.GetProduct(catalogItem.ProductKey);

                        catalogItem.PurchasePrice = iapProduct?.metadata.localizedPriceString;
                    }
                }
                else
                {
                    catalogItem.PurchasePrice = product.GetMetaProperty("purchase_price");
                }

                // A web purchase link is offered only when the platform is neither Android nor
                // iOS.
                catalogItem.PurchaseLink = isStore ? null : product.GetMetaProperty("purchase_link");
            }

            return catalogItem;
        }

        /// <summary>
        /// All values come from the bundle metadata. CoverScanUrlList is always a list here and
        /// holds the single scan cover when one is set. BackflipBackgroundUrl and PurchasePrice
        /// stay null.
        /// </summary>
        private static WapitiCatalogItem FromBundle(Bundle bundle)
        {
            WapitiCatalogItem ret = new WapitiCatalogItem
            {
                Bundle = bundle,
                Title = bundle.Meta.Title,
                Summary = bundle.Meta.Summary,
                Publisher = bundle.Meta.Publisher,
                Age = bundle.Meta.Age,
                Authors = bundle.Meta.Authors,
                Illustrators = bundle.Meta.Illustrators,
                Version = bundle.Meta.Version,
                Languages = bundle.Meta.Languages.ToArray(),
                CoverUrl = bundle.Meta.Cover,
                CoverCatalogUrl = bundle.Meta.CoverCatalog,
                CoverScanUrlList = new List<string>(),
                ProductKey = bundle.Meta.Key,
                UpdateKey = bundle.Meta.UpdateKey,
                Index = bundle.Meta.Index,
                ZIZO = bundle.Meta.Zizo,
                BookType = bundle.Meta.BookType,
                FileSize = bundle.FileSize,
                Locale = bundle.Meta.Locale
            };

            if (bundle.Meta.CoverScan != null)
            {
                ret.CoverScanUrlList.Add(bundle.Meta.CoverScan);
            }

            return ret;
        }

        private static WapitiCatalogItem FromWapitiProduct(WapitiProduct product)
        {
            string illustratorString = product.GetMetaProperty("illustrator");
            // Multi-value fields are pipe-separated, so "A|B" gives ["A", "B"]; an empty or
            // missing value gives null rather than an empty list.
            List<string> illustrators = !string.IsNullOrEmpty(illustratorString) ? new List<string>(illustratorString.Split('|')) : null;
            string authorString = product.GetMetaProperty("author");
            List<string> authors = !string.IsNullOrEmpty(authorString) ? new List<string>(authorString.Split('|')) : null;
            string coverScanString = product.GetMetaProperty("cover_scan");
            List<string> coverScans = !string.IsNullOrEmpty(coverScanString) ? new List<string>(coverScanString.Split('|')) : null;
            int fileSize = 0;
            // A missing or non-numeric file_size leaves the size at 0.
            int.TryParse(product.GetMetaProperty("file_size"), out fileSize);

            return new WapitiCatalogItem           
            {
                Product = product,
                Title = product.GetMetaProperty("title"),
                Summary = product.GetMetaProperty("summary"),
                Publisher = product.GetMetaProperty("publisher"),
                Age = product.GetMetaProperty("age"),
                Authors = authors,
                Illustrators = illustrators,
                Version = product.Version,
                Languages = product.Languages,
                CoverUrl = product.GetMetaProperty("cover"),
                CoverCatalogUrl = product.GetMetaProperty("cover_catalog"),
                CoverScanUrlList = coverScans,
                BackflipBackgroundUrl = product.GetMetaProperty("backflip_background"),
                ProductKey = product.Key,
                UpdateKey = product.UpdateKey,
                Index = product.Index,
                FileSize = fileSize,
                ZIZO = product.GetMetaProperty("zizo"),
                Locale = product.Locale,
                BookType = product.BookType
            };
        }

        bool ICatalogItem.Equals(ICatalogItem other)
        {
            WapitiCatalogItem y = other as WapitiCatalogItem;
            // Items match by UpdateKey only, and only when both are Wapiti items.
            return y != null && y.UpdateKey.Equals(this.UpdateKey);
        }

        public bool IsMatch(string filter)
        {
            // Returns true when any keyword contains the filter as a case-sensitive substring, so
            // the filter "cat" matches "caterpillar". Find returns the first such keyword, and an
            // empty keyword counts as no match.
            return !string.IsNullOrEmpty((this.Product != null ? this.Product.Keywords : this.Bundle.Meta.Keywords)
                .Find(delegate (string keyword)
                {
                    return keyword.Contains(filter);
                }));
        }

        List<string> ICatalogItem.Keywords
        {
            get
            {
                // This is a copy of the source's list, so the tags added below stay off the source.
                List<string> result = new List<string>(Product != null ? Product.Keywords : Bundle.Meta.Keywords);

                // The book type tag is added for both sources, because either factory fills
                // BookType.
                switch (BookType)
                {
                    case WapitiProduct.WapitiProductBookType.Picture:
                        result.Add("search.pb");
                        break;
                    case WapitiProduct.WapitiProductBookType.Avi:
                        result.Add("search.avi");
                        break;
                }

                // Reading level and language tags need product data, so bundle-only items get only
                // their keywords and the book type tag.
                if (Product != null)
                {
                    if (Product.BookType == WapitiProduct.WapitiProductBookType.Picture)
                    {
                        switch (Product.PictureLevel)
                        {
                            case WapitiProduct.WapitiProductPictureLevel.ToddlerYoung:
                                result.Add("search.young");
                                break;
                            case WapitiProduct.WapitiProductPictureLevel.ToddlerOld:
                                result.Add("search.old");
                                break;
                        }
                    }
                    else if (Product.BookType == WapitiProduct.WapitiProductBookType.Avi)
                    {
                        // For Avi books the level string itself is added as a tag, with no prefix.
                        result.Add(Product.AviLevel);
                    }

                    foreach (string language in Product.Languages)
                    {
                        JalvaNor.Platypus.Localisation.Locale locale = new JalvaNor.Platypus.Localisation.Locale(language);

                        // Each product language adds "lang." followed by that Locale's Language,
                        // so a book in two languages gets two tags.
                        result.Add("lang." + locale.Language);
                    }
                }

                return result;
            }
        }

        string ICatalogItem.GetNamedType()
        {
            // Only Product.BookType is checked, so a bundle-only item gives "unknown" even when
            // its BookType is known.
            if (Product != null)
            {
                if (Product.BookType == WapitiProduct.WapitiProductBookType.Picture)
                {
                    return "picture_book";
                }

                if (Product.BookType == WapitiProduct.WapitiProductBookType.Avi)
                {
                    return "avi_book";
                }
            }

            return "unknown";
        }

        public bool IsBorrowed
        {
            get
            {
                return Activation != null && Activation.License.Type == WapitiLicense.WapitiLicenseType.Borrowed;
            }
        }

        public bool UpdateAvailable
        {
            get
            {
                // Without a local bundle there is nothing to update.
                if (Bundle == null)
                {
                    return false;
                }

                // An activated item with a pending LicenseToActivate counts as updatable.
                if (Activation != null && LicenseToActivate != null)
                {
                    return true;
                }

                // Otherwise a newer catalog version needs a subscription for this book type: a
                // bundle at 1.2 against Version 1.3 gives true only with such a subscription. For
                // a bundle-only item Version equals the bundle's own, so this is false.
                if (Bundle.Meta.Version < Version && ActivationsManager.Instance.HasSubscription(BookType))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// On failure only the callback hears of it, and Activation is left as it was. On success
        /// the state is refreshed before the callback runs, so the caller sees the new Activation.
        /// Analytics follow, and they need a Product of picture or Avi type.
        /// </summary>
        public void ActivateWithSubscription(UnityAction<ServiceException> callback, bool refreshActivations = true)
        {
            WapitiController.ActivateProductWithSubscription(ProductKey, delegate (ServiceException exception)
            {
                if (exception != null)
                {
                    if (callback != null)
                    {
                        callback(exception);
                    }
                    return;
                }

                // The activation is looked up again from ActivationsManager rather than taken from
                // the call's result.
                Activation = ActivationsManager.Instance.GetMostValuedActivationByProductKey(ProductKey, true, false, true);
                LicenseToActivate = null;

                if (callback != null)
                {
                    callback(null);
                }

                if (Product != null)
                {
                    // valid turns false for any other book type, so no event is sent without a
                    // mode.
                    var valid = true;
                    var analyticsData = PenguinAnalytics.GetCatalogItemAnalyticsData(this);
                    switch (Product.BookType)
                    {
                        case WapitiProduct.WapitiProductBookType.Picture: 
                            analyticsData.Add("mode", "subscription_pb");
                            break;
                        case WapitiProduct.WapitiProductBookType.Avi: 
                            analyticsData.Add("mode", "subscription_avi");
                            break;
                        default:
                            PLog.Error(TAG, "Unexpected book type " + Product.BookType.ToString(), "ActivateWithSubscription");
                            valid = false;
                            break;
                    }
                    if (valid)
                    {
                        PenguinAnalytics.Custom("product_activate", analyticsData);
                    }
                }
            }, refreshActivations);
        }

        /// <summary>
        /// Activates with the license's key, user key and token type and code, then follows the
        /// same success path as ActivateWithSubscription, except for the third flag passed to
        /// GetMostValuedActivationByProductKey.
        /// </summary>
        public void ActivateWithSpecificLicense(WapitiLicense specificLicense, UnityAction<ServiceException> callback, bool refreshActivations = true)
        {
            WapitiController.ActivateLicense(
                specificLicense.Key,
                specificLicense.UserKey,
                specificLicense.Token.Type,
                specificLicense.Token.Code,
                delegate (ServiceException exception)
                {
                    if (exception != null)
                    {
                        if (callback != null)
                        {
                            callback(exception);
                        }
                        return;
                    }

                    Activation = ActivationsManager.Instance.GetMostValuedActivationByProductKey(ProductKey, true, true, true);
                    LicenseToActivate = null;

                    if (callback != null)
                    {
                        callback(null);
                    }

                    var valid = true;
                    var analyticsData = PenguinAnalytics.GetCatalogItemAnalyticsData(this);
                    // Demo and purchased licenses send an event. A purchased license from any
                    // other store sends it without a mode, and any other license type is logged
                    // and sends none.
                    switch (specificLicense.Type)
                    {
                        case WapitiLicense.WapitiLicenseType.Demo: 
                            analyticsData.Add("mode", "demo");
                            break;
                        case WapitiLicense.WapitiLicenseType.Purchased:
                            switch (specificLicense.StoreType)
                            {
                                case WapitiLicense.WapitiStoreType.Evrovo: 
                                    analyticsData.Add("mode", "purchase_evrovo");
                                    break;
                                case WapitiLicense.WapitiStoreType.Apple: 
                                    analyticsData.Add("mode", "purchase_apple");
                                    break;
                                case WapitiLicense.WapitiStoreType.Google: 
                                    analyticsData.Add("mode", "purchase_google");
                                    break;
                            }
                            break;
                        default:
                            PLog.Error(TAG, "Unexpected license type '" + specificLicense.Type.ToString() + "'", "ActivateWithSpecificLicense");
                            valid = false;
                            break;
                    }
                    if (valid)
                    {
                        PenguinAnalytics.Custom("product_activate", analyticsData);
                    }
                },
                refreshActivations);
        }
    }
}
