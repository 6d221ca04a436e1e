/*
 * Keeps the app's content catalog in memory: product groups and products parsed from catalog XML,
 * bundles found on disk, and catalog items merged from both plus activations and licenses.
 * Initialize scans the bundle directory and then parses the cached XML. LoadCatalog later fetches
 * XML for the user's locale, parses and caches it, registers the in-app products, and reports
 * through a callback that runs at most once. Parsing empties the catalog item list, and only
 * UpdateCatalogItems refills it, so that method must run after parsing or bundle loading. Of the
 * public query methods, only DeleteBundle changes the shared lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Model.Wapiti;

namespace JalvaNor.Penguin.Managers {
    public class CatalogManager {

        private const string TAG = "CatalogManager";

        /// <summary>
        /// Merged view rebuilt by UpdateCatalogItems; ParseCatalogXml empties it, so item queries
        /// return nothing until the next rebuild.
        /// </summary>
        private readonly List<WapitiCatalogItem> catalogItemList = new List<WapitiCatalogItem>();
        /// <summary>
        /// Filled by ParseCatalogXml from every product element; nodes that throw while parsing are
        /// left out.
        /// </summary>
        private readonly List<WapitiProduct> wapitiProductList = new List<WapitiProduct>();
        /// <summary>
        /// Filled by ParseCatalogXml from every product-group element; nodes that throw while
        /// parsing are left out.
        /// </summary>
        private readonly List<WapitiProductGroup> wapitiProductGroupList = new List<WapitiProductGroup>();
        /// <summary>
        /// Bundles that loaded successfully from disk; replaced on each directory scan and trimmed
        /// by DeleteBundle.
        /// </summary>
        private readonly List<Model.Bundle.Bundle> bundleList = new List<Model.Bundle.Bundle>();

        /// <summary>
        /// True after a load ends without error, including the offline and same-locale shortcuts;
        /// false while a load runs or after a failed one.
        /// </summary>
        private bool catalogLoaded;
        /// <summary>
        /// Blocks a second concurrent LoadCatalogCoroutine; only LoadComplete clears it.
        /// </summary>
        private bool catalogIsLoading;
        /// <summary>
        /// Locale of the last server catalog that parsed without throwing; a later load for an
        /// equal locale skips the request.
        /// </summary>
        private PenguinLocale lastLocale;

        /// <summary>
        /// Callback of the load in progress; LoadComplete takes it and clears it.
        /// </summary>
        private Action<ServiceException> onCompleteAction;

        /// <summary>
        /// Handle of the running bundle scan, null when none runs, so ReloadLocalBundles can join a
        /// scan instead of starting another.
        /// </summary>
        private Coroutine loadLocalBundlesCoroutine;
        /// <summary>
        /// Multicast delegate gathering the callbacks from every ReloadLocalBundles call made
        /// during one scan.
        /// </summary>
        private UnityAction onLoadLocalBundlesComplete;

        #region Singleton
        private static CatalogManager singleton;

        /// <summary>
        /// Created on first access; the private constructor makes this the only way to get an
        /// instance.
        /// </summary>
        public static CatalogManager Instance {
            get {
                if (singleton == null) {
                    singleton = new CatalogManager ();
                }

                return singleton;
            }
        }

        CatalogManager ()
        {

        }
        #endregion


        #region Parser
        /// <summary>
        /// Meant to be yielded from a coroutine: the bundle scan runs nested and finishes before
        /// the cached catalog is parsed.
        /// </summary>
        public IEnumerator Initialize ()
        {
            yield return LoadLocalBundles ();

            LoadCachedCatalog ();

        }

        /// <summary>
        /// Runs on the app's coroutine host, because this plain class is not a MonoBehaviour and
        /// cannot start coroutines itself.
        /// </summary>
        public void LoadCatalog (Action<ServiceException> onComplete) {
            AppController.Instance.CoroutineSlave.StartCoroutine (LoadCatalogCoroutine (onComplete));
        }

        private IEnumerator LoadCatalogCoroutine (Action<ServiceException> onComplete)
        {
            // A call made while loading returns here without invoking its callback; the running
            // load keeps the first caller's callback.
            if (catalogIsLoading) {
                PLog.Error (TAG, "Catalog is already loading!", "LoadCatalogCoroutine");
                yield break;
            }

            onCompleteAction = onComplete;
            // Offline mode reports success at once with whatever catalog is already in memory.
            if (AppController.Instance.OfflineModus) {
                LoadComplete ();
                yield break;
            }

            // Both flags are set before the first yield, so a call arriving during the request
            // sees the load as running.
            catalogLoaded = false;
            catalogIsLoading = true;

            // request the catalog from wapiti with the correct locale
            PenguinLocale locale = AppController.Instance.DeviceLocale;

            // A non-default user's own locale wins; the default user keeps the device locale.
            if (!UserManager.Instance.CurrentUser.IsDefaultUser) {
                locale = UserManager.Instance.CurrentUser.Locale;
            }

            // An equal locale is treated as already fetched, so no request is made and the load
            // counts as successful.
            if (lastLocale == locale) {
                LoadComplete ();
                yield break;
            }

            ServiceCall serviceCall = ServiceManager.CreateListProducts (null, "top", "2", locale.ToString (), null, null, null);
            yield return serviceCall.CallService ();

            ServiceResult result = serviceCall.ServiceResult;

            // Every path in this block ends in LoadComplete, either directly or through an IAP
            // handler registered before the yield break.
            try {
                // check for failure
                if (result.ServiceException != null) {
                    PLog.Exception (TAG, "list_products failed!", result.ServiceException, "LoadCatalogCoroutine");
                    LoadComplete (result.ServiceException);
                    yield break;
                }

                var catalogXml = result.Result;
                // Parsing comes before caching, so XML that makes LoadXml throw jumps to the catch
                // and is never written to the cache.
                ParseCatalogXml (catalogXml);

                // store the catalog locally
                StorageManager.Instance.SaveCatalogCache (catalogXml);

                // Set only after a parse that did not throw, so a failed request is tried again on
                // the next load even for the same locale.
                lastLocale = locale;
                if (IAPManager.IAPSupported) {
                    if (!IAPManager.Instance.IsInitialized) {
                        PLog.Info (TAG, "IAPManager not initialized yet, initializing...", "LoadCatalogCoroutine");
                        // Completion waits for whichever of the two handlers fires;
                        // catalogIsLoading stays true until then.
                        IAPManager.Instance.OnInitialized += OnIAPManagerInitialized;
                        IAPManager.Instance.OnInitializationFailed += OnIAPManagerInitializeFailed;
                        IAPManager.Instance.Init(GetInAppProducts().ToArray());

                        yield break;
                    } else {
                        PLog.Info (TAG, "IAPManager already initialized, fetching any additional products...", "LoadCatalogCoroutine");
                        // The success and failure delegates both call LoadComplete without an
                        // error, so a store problem does not fail the catalog load.
                        IAPManager.Instance.FetchAdditionalProducts (GetInAppProducts ().ToArray (),
                            // onInitializeComplete = 
                            delegate {
                                PLog.Info (TAG, "FetchAdditionalProducts complete.", "LoadCatalogCoroutine");
                                LoadComplete ();
                            },
                            // onInitializeFailed = 
                            delegate (InitializationFailureReason failReason) {
                                PLog.Error (TAG, string.Format ("FetchAdditionalProducts failed: {0}", failReason), "LoadCatalogCoroutine");
                                LoadComplete ();
                            }
                        );
                        yield break;
                    }
                } else {
                    PLog.Info (TAG, "In-app purchases not supported on this platform, skipping.", "LoadCatalogCoroutine");
                    LoadComplete ();
                    yield break;
                }
            } catch (Exception e) {
                PLog.Exception (TAG, "unexpected exception", e, "LoadCatalogCoroutine");
                LoadComplete (ServiceException.WrapServiceException (e));
                yield break;
            }
        }


        /// <summary>
        /// Ends a load that waited for IAP initialization, reporting success, and unsubscribes this
        /// handler first.
        /// </summary>
        private void OnIAPManagerInitialized (Product[] obj)
        {
            PLog.Info (TAG, "IAPManager initialized successfully", "OnIAPManagerInitialized");
            IAPManager.Instance.OnInitialized -= OnIAPManagerInitialized;
            LoadComplete ();
        }

        /// <summary>
        /// A failed initialization is only logged; the load is still reported as successful.
        /// </summary>
        private void OnIAPManagerInitializeFailed (InitFailureReason obj)
        {
            PLog.Info (TAG, "IAPManager initialization failed: " + Enum.GetName (typeof (InitFailureReason), obj), "OnIAPManagerInitializeFailed");
            IAPManager.Instance.OnInitializationFailed -= OnIAPManagerInitializeFailed;
            LoadComplete ();
        }

        /// <summary>
        /// An exception from malformed cached XML is not caught here and reaches the caller,
        /// Initialize.
        /// </summary>
        private void LoadCachedCatalog () {
            PLog.Info (TAG, "Loading cached catalog.", "LoadCachedCatalog");

            //load all available products (may be expired, server unreachable,...)
            string cachedCatalog = StorageManager.Instance.LoadCatalogCache ();

            if (cachedCatalog != null) {
                ParseCatalogXml (cachedCatalog);
                PLog.Info (TAG, "Cached catalog loaded.", "LoadCachedCatalog");
            } else {
                PLog.Info (TAG, "No cached catalog found.", "LoadCachedCatalog");
            }
        }

        /// <summary>
        /// Replaces the group, product and item lists; null input leaves all three empty, and
        /// bundleList is not touched.
        /// </summary>
        private void ParseCatalogXml (string xml)
        {
            wapitiProductGroupList.Clear ();
            wapitiProductList.Clear ();
            catalogItemList.Clear ();
            if (xml == null) {
                return;
            }

            var doc = new XmlDocument ();
            // With no resolver, LoadXml does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml (xml);

            var xmlns = new XmlNamespaceManager (doc.NameTable);
            // XPath has no default namespace, so the root element's namespace is bound to the
            // prefix x for the queries below.
            xmlns.AddNamespace ("x", doc.DocumentElement.NamespaceURI);

            // The // axis matches elements at any depth, so nested product groups are found too.
            XmlNodeList productGroupNodeList = doc.SelectNodes ("//x:product-group", xmlns);
            if (productGroupNodeList != null) {
                foreach (XmlNode productGroupNode in productGroupNodeList) {
                    try {
                        var wapitiProductGroup = WapitiProductGroup.ParseFromXmlNode (productGroupNode);
                        wapitiProductGroupList.Add (wapitiProductGroup);
                    } catch (Exception e) {
                        PLog.Exception (TAG, "Failed to parse a product-group xml node", e, "ParseCatalogXml");
                    }
                }
            }

            // Name tests are exact, so product-group elements are not matched here as products.
            XmlNodeList productNodeList = doc.SelectNodes ("//x:product", xmlns);
            if (productNodeList != null)
            {
                foreach (XmlNode productNode in productNodeList)
                {
                    try
                    {
                        var wapitiProduct = WapitiProduct.ParseFromXmlNode(productNode);
                        wapitiProductList.Add(wapitiProduct);
                    } catch (Exception e)
                    {
                        PLog.Exception(TAG, "Failed to parse a product xml node", e, "ParseCatalogXml");
                    }
                }
            }

            PLog.Info (TAG, string.Format ("Cached catalog contained {0} items.", wapitiProductList.Count), "ParseCatalogXml");
        }
        #endregion

        #region Loading

        /// <summary>
        /// Resets the loading flag before invoking the callback, so the callback may start a new
        /// load. The callback is cleared before it is invoked, so it runs at most once.
        /// </summary>
        private void LoadComplete (ServiceException e = null) {
            if (e != null) {
                catalogLoaded = false;
            } else {
                catalogLoaded = true;
            }
            PLog.Debug (TAG, string.Format ("onCompleteAction = {0}", onCompleteAction), "LoadComplete");
            catalogIsLoading = false;
            var completeAction = onCompleteAction;
            onCompleteAction = null;
            if (completeAction != null) {
                completeAction (e);
            }
            
        }
        #endregion

        #region Local bundles

        /// <summary>
        /// A call during a running scan only adds its callback and returns; all gathered callbacks
        /// run once when that scan ends.
        /// </summary>
        public void ReloadLocalBundles(UnityAction onComplete)
        {
            onLoadLocalBundlesComplete += onComplete;
            if (loadLocalBundlesCoroutine != null)
            {
                return;
            }
            loadLocalBundlesCoroutine = AppController.Instance.CoroutineSlave.StartCoroutine(LoadLocalBundles());
        }

        IEnumerator LoadLocalBundles()
        {
            // A frame first: a load with no bundle to wait for would end inside StartCoroutine, before
            // ReloadLocalBundles keeps its handle, and that stale handle would block every later reload.
            yield return null;
            string[] bundleDirectories = null;
            try
            {
                // A missing or unreadable directory is logged; the scan then ends with the old
                // bundle list kept, and the callbacks still run.
                bundleDirectories = Directory.GetDirectories(StorageManager.Instance.BundlesDirectory);
            }
            catch (Exception e)
            {
                PLog.Exception(TAG, "Failed to load local bundles.", e, "LoadLocalBundles");
            }
            if (bundleDirectories == null)
            {
                LoadLocalBundlesCoroutineFinished();
                yield break;
            }
            // Cleared only after the listing succeeded, so a failed listing keeps the previous
            // bundles.
            bundleList.Clear();
            foreach (string bundleDirectory in bundleDirectories)
            {
                var bundle = new Model.Bundle.Bundle(bundleDirectory);
                // Size is measured from the directory before the bundle is loaded, so a bundle
                // that fails still has its size set.
                bundle.FileSize = StorageManager.GetDirectorySize(bundleDirectory);
                // Bundles load one after another; the next starts only when this one's coroutine
                // ends.
                yield return bundle.Load();
                // A failed bundle is logged with its exception and left out of the list.
                if (!bundle.IsLoaded)
                {
                    PLog.Exception(TAG, "Failed to load bundle '" + bundleDirectory + "'", bundle.Exception, "LoadLocalBundles");
                    continue;
                }
                else
                {
                    bundleList.Add(bundle);
                }
            }
            LoadLocalBundlesCoroutineFinished();
        }

        /// <summary>
        /// Runs the gathered callbacks, then resets both fields so the next ReloadLocalBundles
        /// starts a fresh scan.
        /// </summary>
        private void LoadLocalBundlesCoroutineFinished()
        {
            if (onLoadLocalBundlesComplete != null)
            {
                onLoadLocalBundlesComplete();
            }
            onLoadLocalBundlesComplete = null;
            loadLocalBundlesCoroutine = null;
        }

        /// <summary>
        /// Removes every bundle whose UpdateKey matches and deletes its files through
        /// StorageManager; catalog items are not rebuilt here.
        /// </summary>
        public void DeleteBundle(string updateKey)
        {
            var foundBundles = new List<Model.Bundle.Bundle>();
            foreach (var bundle in bundleList) {
                if (bundle.Meta.UpdateKey == updateKey) {
                    StorageManager.Instance.DeleteBundle(bundle);
                    foundBundles.Add(bundle);
                }
            }

            // Matches are removed in a second loop because removing from bundleList while
            // enumerating it would throw InvalidOperationException.
            foreach (var bundle in foundBundles) {
                bundleList.Remove(bundle);
            }
        }
        #endregion

        #region Queries

        #region ProductGroups

        /// <summary>
        /// First group of type picture in parse order, or null when there is none.
        /// </summary>
        public WapitiProductGroup GetPictureProductGroup () {
            foreach (var item in wapitiProductGroupList) {
                if (item.Type == "picture") {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// First group of type avi in parse order, or null when there is none.
        /// </summary>
        public WapitiProductGroup GetAVIProductGroup () {
            foreach (var item in wapitiProductGroupList) {
                if (item.Type == "avi") {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// With includeEmptyGroups false, a series group also needs a ProductCount above zero. The
        /// result is a new sorted list, so callers may change it.
        /// </summary>
        public List<WapitiProductGroup> GetSeriesProductGroups(bool includeEmptyGroups = true) {
            var productGroups = new List<WapitiProductGroup>();
            foreach(var item in wapitiProductGroupList) {
                if (includeEmptyGroups || item.ProductCount > 0) {
                    if (item.Type == "series") {
                        productGroups.Add(item);
                    }
                }
            }
            productGroups.Sort(new WapitiProductGroup.WapitiProductGroupComparer());
            return productGroups;
        }
        #endregion ProductGroups

        /// <summary>
        /// Linear search returning the first item with this update key, or null; empty until
        /// UpdateCatalogItems has run.
        /// </summary>
        public WapitiCatalogItem GetCatalogItem (string updateKey) {
            foreach (var item in catalogItemList) {
                if (item.UpdateKey == updateKey) {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Throws when the key names no parsed group. Order follows wapitiProductList, and products
        /// with no catalog item are skipped.
        /// </summary>
        public List<WapitiCatalogItem> GetCatalogItemsForGroup(string productGroupKey, bool ignoreActivatable = false, bool includeDownloaded = false, bool includeNotDownloaded = true) {

            var productGroupDownloadItems = new List<WapitiCatalogItem>();

            WapitiProductGroup productGroup = GetProductGroupForKey(productGroupKey);
            if (productGroup == null) {
                throw new Exception("No product group with key '" + productGroupKey + "'!");
            }

            foreach (var item in wapitiProductList) {
                if (item.IsInProductGroup(productGroup.Id)) {
                    var catalogItem = GetCatalogItem(item.UpdateKey);

                    if (catalogItem != null) {
                        // Only a local bundle can mark an item as foreign; items without a bundle
                        // pass this check.
                        if (catalogItem.Bundle != null && !catalogItem.Bundle.Meta.IsForCurrentPlatform) {
                            // this bundle is for a different platform, don't include it
                            continue;
                        }

                        // With includeNotDownloaded false, only items that have a local bundle
                        // remain.
                        if (!includeNotDownloaded && (catalogItem.Bundle == null)) {
                            continue;
                        }
                        // Unless ignoreActivatable is set, items that a subscription could
                        // activate are left out.
                        if (!ignoreActivatable && catalogItem.CanActivateWithSubscription) {
                            continue;
                        }

                        // With includeDownloaded false, an item that has both a bundle and an
                        // activation is dropped.
                        if (!includeDownloaded && (catalogItem.Bundle != null && catalogItem.Activation != null)) {
                            continue;
                        }
                        // Without ignoreActivatable, only items with neither an activation nor a
                        // license remain. Example with defaults: an item without a bundle,
                        // activation or license is added; one with a license is not.
                        if (ignoreActivatable || (catalogItem.Activation == null && catalogItem.LicenseToActivate == null)) {
                            productGroupDownloadItems.Add(catalogItem);
                        }
                    }
                }
            }
           

            return productGroupDownloadItems;
        }

        /// <summary>
        /// Returns a new list of items whose ZIZO equals the given value; with onlyDownloaded set,
        /// items must also have a bundle.
        /// </summary>
        public List<WapitiCatalogItem> GetCatalogItemsForZizo(string zizo, bool onlyDownloaded) {
            return catalogItemList.FindAll(item => {
                // The conditional has the lowest precedence, so it reads (A or B) ? match : false.
                // Example: onlyDownloaded true and Bundle null gives false; onlyDownloaded false
                // tests the ZIZO alone.
                return !onlyDownloaded || item.Bundle != null ? !string.IsNullOrEmpty(item.ZIZO) && item.ZIZO.Equals(zizo) : false; 
            });
        }
        #endregion //Queries

        #region MyCollection

        /// <summary>
        /// Builds the user's collection. A null creator throws, while a null selector makes the
        /// null-conditional call yield null, which is not equal to true, so the list comes back
        /// empty.
        /// </summary>
        public List<T> GetMyCollectionCatalogItems<T>(Func<WapitiCatalogItem, bool> selector, Func<WapitiCatalogItem, T> creator)
        {
            // check for nulls
            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }

            // do other filtering
            bool downloadedOnly = SettingsManager.Instance.GetBooleanSetting("settings_settings_show_only_downloaded_books");

            var items = new List<T>();
            foreach (var catalogItem in catalogItemList)
            {
                // check if this item belongs to my collection
                if (catalogItem.Activation == null && catalogItem.LicenseToActivate == null && !catalogItem.CanActivateWithSubscription)
                {
                    continue;
                }

                if (catalogItem.Bundle != null && !catalogItem.Bundle.Meta.IsForCurrentPlatform)
                {
                    // this bundle is for a different platform, don't include it
                    continue;
                }

                if (downloadedOnly && catalogItem.Bundle == null) {
                    continue;
                }

                if (selector?.Invoke(catalogItem) == true)
                {
                    // A null result from the creator is logged and skipped rather than added.
                    T item = creator(catalogItem);
                    if (item == null)
                    {
                        PLog.Error(TAG, "Creator returned 'null', item not added!", "GetMyCollectionCatalogItems");
                        continue;
                    }
                    items.Add(item);
                }
            }
            return items;
        }
        #endregion


        /// <summary>
        /// Builds one IAP product per parsed product, using the product key as ID and the store id
        /// from the product's meta properties.
        /// </summary>
        private List<IAPProduct> GetInAppProducts () {
            var list = new List<IAPProduct>();

            foreach (var wapitiProduct in wapitiProductList) {

                String storeSpecificProductID = null;
                // macOS editor and iPhone use the iOS id and Android uses the Google id; on any
                // other platform the id stays null, so every product is skipped with a warning.
                switch (UnityEngine.Application.platform) {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.IPhonePlayer:
                        storeSpecificProductID = wapitiProduct.GetMetaProperty("ios_product");
                        break;

                    case RuntimePlatform.Android:
                        storeSpecificProductID = wapitiProduct.GetMetaProperty("google_product");
                        break;
                }

                if (string.IsNullOrEmpty(storeSpecificProductID)) {
                    PLog.Warning (TAG, "No store specific id for product '" + wapitiProduct.Key + "'", "GetInAppProducts");
                    continue;
                }

                var product = new IAPProduct ();
                product.ID = wapitiProduct.Key;
                product.StoreSpecificProductID = storeSpecificProductID;
                // Every product is registered as non-consumable.
                product.ProductType = ProductType.NonConsumable;
                list.Add (product);
            }

            return list;
        }

        /// <summary>
        /// The HashSet drops duplicate themes; items with null or empty ZIZO are skipped, and the
        /// order of the result is not defined.
        /// </summary>
        public IEnumerable<string> GetZizoThemes (bool downloadedOnly = false)
        {
            var zizoThemes = new HashSet<string> ();
            foreach (WapitiCatalogItem item in catalogItemList)
            {
                if (downloadedOnly && item.Bundle == null) {
                    continue;
                }
                if (String.IsNullOrEmpty(item.ZIZO)) {
                    continue;
                }
                zizoThemes.Add(item.ZIZO);
            }

            return zizoThemes;
        }



        #region Getter

        /// <summary>
        /// First bundle whose meta UpdateKey matches, or null.
        /// </summary>
        public Model.Bundle.Bundle GetBundle (string updateKey) {
            foreach (var item in bundleList) {
                if (item.Meta.UpdateKey == updateKey) {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// First parsed product with this update key, or null; used by CreateCatalogItem to find
        /// the catalog's version.
        /// </summary>
        private WapitiProduct GetProductWithUpdateKey (string updateKey) {
            for(int i= 0;  i < wapitiProductList.Count; i++){
                    if (wapitiProductList[i].UpdateKey == updateKey) {
                        return wapitiProductList[i];
                    }
                }
            
            return null;
        }

        /// <summary>
        /// First parsed group with this key, or null.
        /// </summary>
        private WapitiProductGroup GetProductGroupForKey (string key) {

            foreach (var item in wapitiProductGroupList) {
                if (item.Key == key) {
                    return item;
                }
            }
            return null;
        }
        #endregion
        #region merge_methods

        /// <summary>
        /// Returns the list itself rather than a copy, so callers see later rebuilds and any
        /// changes they make affect the catalog.
        /// </summary>
        public List<WapitiCatalogItem> CatalogItems {
            get {
                return catalogItemList;
            }
        }

        /// <summary>
        /// Reflects the last load's outcome only, not whether UpdateCatalogItems has run since.
        /// </summary>
        public bool CatalogLoaded {
            get {
                return catalogLoaded;
            }
        }

        /// <summary>
        /// create items in list
        /// </summary>

        public void UpdateCatalogItems()
        {
            // add local bundles to catalog
            catalogItemList.Clear();
            // Sources are merged in a fixed order: local bundles, catalog books, activated
            // products, then licensed products; later sources rely on AlreadyInList to avoid
            // doubles.
            foreach (Model.Bundle.Bundle bundle in bundleList)
            {
                var item = CreateCatalogItem(bundle, bundle.Meta.Key, bundle.Meta.UpdateKey, bundle.Meta.Version, bundle.Meta.BookType);
                if (item != null)
                {
                    catalogItemList.Add(item);
                }
            }

        
            // add the open catalog-items
            foreach (WapitiProduct wapitiProduct in wapitiProductList) {
                // filter the productType
                if (wapitiProduct.ProductType != WapitiProduct.WapitiProductType.Book) {
                    continue;
                }
                // AlreadyInList may remove an older item with the same update key, so the newer
                // product is added in its place.
                if (AlreadyInList(wapitiProduct)) {
                    continue;
                }

                var bundle = GetBundle (wapitiProduct.UpdateKey);
                var item = CreateCatalogItem (bundle, wapitiProduct.Key, wapitiProduct.UpdateKey, wapitiProduct.Version, wapitiProduct.BookType);
                if (item != null) {
                    catalogItemList.Add (item);
                }
            }

            // add activated rights
            foreach (var product in ActivationsManager.Instance.GetAllProducts()) {
                if (product.ProductType != WapitiProduct.WapitiProductType.Book)
                {
                    continue;
                }
                if (AlreadyInList(product)) {
                    continue;
                }

                var item = CreateCatalogItem (null, product.Key, product.UpdateKey, product.Version, product.BookType);
                if (item != null) {
                    catalogItemList.Add (item);
                }
            }




            // add licenses
            foreach (var product in LicensesManager.Instance.GetAllProducts()) {
                if (product.ProductType != WapitiProduct.WapitiProductType.Book)
                {
                    continue;
                }
                // A license product whose locale is set and differs from the current user's locale
                // is skipped; one without a locale always passes.
                if (product.Locale != null && !product.Locale.Equals(UserManager.Instance.CurrentUser.Locale)) {
                    continue;
                }
                if (AlreadyInList(product)) {
                    continue;
                }

                var item = CreateCatalogItem (null, product.Key, product.UpdateKey, product.Version, product.BookType);
                if (item != null) {
                    catalogItemList.Add (item);
                }
            }
        
        }

        /// <summary>
        /// Chooses the newest known product for an update key among license, activation and
        /// catalog, marks the item outdated when the catalog holds a newer version, and returns
        /// null when neither a product nor a bundle exists.
        /// </summary>
        private WapitiCatalogItem CreateCatalogItem (Model.Bundle.Bundle bundle, string productKey, string updateKey, Version version, WapitiProduct.WapitiProductBookType bookType) {

            // check if a subscription activation exists for this product
            bool hasValidSubscription = ActivationsManager.Instance.GetValidSubscriptionActivation(bookType) != null;

            WapitiActivation activation;
            if (bundle != null) {
                // With a bundle, its meta key is used for the lookup instead of productKey.
                activation = ActivationsManager.Instance.GetMostValuedActivationByProductKey(bundle.Meta.Key, true, !hasValidSubscription, true);
            } else {
                activation = ActivationsManager.Instance.GetMostValuedActivationByProductKey(productKey, true, !hasValidSubscription, true);
            }

            // check if there exists a valid license for this item
            WapitiProduct licensedProduct = LicensesManager.Instance.GetLatestProductForUpdateKey(updateKey);

            WapitiLicense licenseToActivate = null;
            // Example: installed version 2.0 and licensed product 1.5 gives 2.0 > 1.5, so the
            // license is ignored; with licensed version 2.0 or higher it stays.
            if (version != null && licensedProduct != null) {
                // don't show license if its product is older than the installed version
                if (version > licensedProduct.Version) {
                    licensedProduct = null;
                }
            }
            if (licensedProduct != null) {
                // A license is offered only when there is no activation or the activation's
                // product is older than the licensed one.
                if (activation == null || activation.Product.Version < licensedProduct.Version) {
                    licenseToActivate = LicensesManager.Instance.GetActivatableLicenseForProduct(licensedProduct.Key);
                }
            }

            WapitiProduct newestProduct = null;
            if (licenseToActivate != null) {
                newestProduct = licensedProduct;
            } else if (activation != null) {
                newestProduct = activation.Product;
            }

            // check if this bundle is outdated
            bool outdated = false;
            WapitiProduct catalogProduct = GetProductWithUpdateKey (updateKey);
            // Example: activation product 1.0 and catalog product 1.2 gives 1.0 < 1.2, so the
            // catalog product is used and the item is marked outdated.
            if (newestProduct == null) {
                newestProduct = catalogProduct;
            } else if (catalogProduct != null && newestProduct.Version < catalogProduct.Version) {
                newestProduct = catalogProduct;
                outdated = true;
            }

            if (newestProduct == null && bundle == null) {
                return null;
            }

            var item = WapitiCatalogItem.Create(bundle, newestProduct);

            item.Activation = activation;
            item.LicenseToActivate = licenseToActivate;

            // check if a subscription activation should be shown
            if ((activation == null || outdated) && hasValidSubscription) {
                if (bundle == null || bundle.Meta.IsForCurrentPlatform) {
                    item.CanActivateWithSubscription = true;
                    item.LicenseToActivate = null;
                }
            }

            return item;
        }

        /// <summary>
        /// A newly created item is not added to catalogItemList, so later lookups still miss it.
        /// </summary>
        public WapitiCatalogItem GetOrCreateCatalogItem (WapitiProduct product) {
            var item = GetCatalogItem (product.UpdateKey);
            if (item == null) {
                item = WapitiCatalogItem.Create (null, product);
            }
            return item;
        }

        /// <summary>
        /// Returns true when an item with the same update key and an equal or newer version exists.
        /// An older item is removed and false is returned; only the first match is checked.
        /// </summary>
        private bool AlreadyInList(WapitiProduct product)
		{
			bool alreadyInList = false;
			WapitiCatalogItem alreadyInListOutdated = null;

			// check if the product is already included (with another version
			foreach (WapitiCatalogItem item in catalogItemList) {
				if (item.UpdateKey == product.UpdateKey) {
					// Example: listed version 1.0 and product 1.2 removes the listed item; listed
					// version 1.2 and product 1.0 keeps it and returns true.
					if (item.Version < product.Version) {
						alreadyInListOutdated = item;
						break;
					} else {
						alreadyInList = true;
						break;
					}
				}
			}

			if (alreadyInListOutdated != null) {
				catalogItemList.Remove(alreadyInListOutdated);
			}

			return alreadyInList;
		}


        /// <summary>
        /// Items that have a local bundle, in catalog order.
        /// </summary>
        public List<WapitiCatalogItem> GetSettingsContentDeviceList () {

            var results = new List<WapitiCatalogItem>();
            foreach (var item in catalogItemList) {
                if (item.Bundle == null) {
                    continue;
                }
                results.Add(item);
            }

            return results;
        }

        /// <summary>
        /// Items not on the device, or with an update available, that the user can get through an
        /// activation, a license or a subscription.
        /// </summary>
        public List<WapitiCatalogItem> GetSettingsContentDownloadList () {
            var results = new List<WapitiCatalogItem>();
            foreach (var item in catalogItemList) {
                if (item.Bundle == null || item.UpdateAvailable) {
                    if (item.Activation != null || item.LicenseToActivate != null || item.CanActivateWithSubscription) {
                        results.Add (item);
                    }
                }
            }

            return results;
        }
        #endregion
    }
}
