/*
 * Builds the catalog screen and keeps it in step with activations, settings and search. Start runs
 * Load once: it initializes the app, shows the loading view, wires the credits icon and loads the
 * catalog, then PopulateCatalog instantiates sections under content in a fixed order. Every
 * section shares one CatalogSearch, and collections are kept in boundCollections for later
 * refreshes. A counter of pending section completions hides the loading view and chains the popup
 * checks once it reaches zero. Deactivate saves the active collection filter in ViewData metadata,
 * and Reactivate either rebuilds, restores the search text or refreshes the collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.Selmerex.SelmerexCatalogLogin;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Scenes.General.Search;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    public class CatalogView : SimpleView
    {
        /// <summary>
        /// Log tag passed to the PLog.Info calls of this view.
        /// </summary>
        private const String TAG = "CatalogView";

        /// <summary>
        /// Metadata key under which Deactivate stores the collection filter's current filter and
        /// SpawnMyCollection reads it back on the next build.
        /// </summary>
        private const String VIEWDATA_ACTIVE_FILTER = "active_filter";

        /// <summary>
        /// When true at Reactivate, the content is destroyed and rebuilt. LoadCatalog resets it to
        /// false.
        /// </summary>
        public static bool reloadCatalog;

        [Header("Header")]
        [SerializeField] private Graphic searchBar;
        [SerializeField] private GameObject searchIcon;
        [SerializeField] private GameObject searchCancel;
        [SerializeField] private ColorReference searchColor;
        [SerializeField] private PenguinInputField inputSearch;
        [SerializeField] private CallToActionPanel callToAction;
        [SerializeField] private CloudControl cloudControl;

        [Header("Credits")]
        [SerializeField] private SelmerexStatusIcon selmerexStatusIcon;
        [SerializeField] private UiItemBase creditsPopup;

        [Header("References")]
        [SerializeField] private RectTransform content;
        [SerializeField] private RectTransform footer;
        [SerializeField] private UIPenguinMenubarAnchor menubarAnchor;

        [Header("Component prefabs")]
        [SerializeField] private ProductGroupGroup seriesGroupPrefab;
        [SerializeField] private ZizoGroup zizoGroupPrefab;

        /// <summary>
        /// Instances created by SpawnSeries, SpawnZizo and SpawnMyCollection. Deactivate reads
        /// collectionFilter to save the selected filter.
        /// </summary>
        private ProductGroupGroup seriesGroup;
        private ZizoGroup zizoGroup;
        private CatalogCollectionFilter collectionFilter;

        /// <summary>
        /// One search object shared by every section and handed to SearchView by StartSearch, so a
        /// search started there acts on these sections.
        /// </summary>
        private readonly CatalogSearch search = new CatalogSearch();

        /// <summary>
        /// Raised each time the pending-completion counter reaches zero, just before the loading
        /// view is hidden.
        /// </summary>
        public UnityEvent OnBeforeShow;

        /// <summary>
        /// Guards Load so it does its work only once per view instance, even if Start and another
        /// caller both start it.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// Makes the call-to-action check run on the first completed population only, not after
        /// later rebuilds.
        /// </summary>
        private bool catalogFirstLoad;
        /// <summary>
        /// Original search bar colour, restored when a search is cancelled.
        /// </summary>
        private Color searchBarColor;

        [Header("NEW Catalog prefabs")]
        [SerializeField] private CatalogCollectionFilter myCollectionPrefab;
        [SerializeField] private CatalogCollection pbCollectionPrefab;
        [SerializeField] private CatalogCollection aviCollectionPrefab;
        [SerializeField] private EmptyCollection pbCollectionEmptyPrefab;
        [SerializeField] private EmptyCollection aviCollectionEmptyPrefab;

        /// <summary>
        /// Every collection passed to InitializeCollection. RefreshBoundCollections updates them
        /// and drops entries whose Unity objects have been destroyed, for example by ReloadCatalog.
        /// </summary>
        private readonly List<ICatalogCollection> boundCollections = new List<ICatalogCollection>();

        #region MonoBehaviour methods
        protected override void Awake()
        {
            base.Awake();

            CatalogManager.Instance.UpdateCatalogItems();
            // The credits popup starts hidden with no animation. The status icon's click handler
            // toggles it later.
            creditsPopup.SetInstantVisibility(false);

            // Captured before the OnSearch handler can overwrite the colour, so OnCancelSearch has
            // the original to restore.
            searchBarColor = searchBar.color;
            search.OnSearch += () =>
            {
                searchBar.color = searchColor.Value;
                searchIcon.gameObject.SetActive(false);
                searchCancel.gameObject.SetActive(true);
            };
            search.OnCancelSearch += () =>
            {
                searchBar.color = searchBarColor;
                searchIcon.gameObject.SetActive(true);
                searchCancel.gameObject.SetActive(false);
                inputSearch.Text = null;
            };

            // Icon state starts at the not-searching look: search icon shown, cancel hidden.
            searchIcon.gameObject.SetActive(true);
            searchCancel.gameObject.SetActive(false);

            // OnDestroy removes this handler, so the static event never calls into a destroyed
            // view.
            EventController.OnCatalogNeedsRefresh += RefreshCatalog;
        }
        
        protected override void Start()
        {
            base.Start();

            // Only starts loading if Load has not already run.
            if (!loaded)
            {
                StartCoroutine(Load());
            }
        }
        
        private void OnDestroy()
        {
            EventController.OnCatalogNeedsRefresh -= RefreshCatalog;
        }
        #endregion
        
        #region View methods
        /// <summary>
        /// Left empty so the back button does nothing on this view.
        /// </summary>
        public override void OnBackPressed()
        {
            //cannot go back
        }

        protected override IEnumerator Load()
        {
            PLog.Info(TAG, "Loading", "Load");

            // Checked again inside the coroutine, so a second started coroutine exits at once.
            if (loaded)
                yield break;

            // Created here so that later reads of ViewData, such as the saved filter in
            // SpawnMyCollection, do not find it null.
            if (ViewData == null)
                ViewData = new ViewData();

            // Set before any other work, so a Load started again while this one runs ends at the
            // guard above.
            loaded = true;
            AppController.Instance.Initialize();
            ViewController.Instance.ShowLoadingView();

            // SetupCredits adds a click handler with +=, so it must run only once, which the
            // loaded guard ensures.
            SetupCredits();
            // LoadCatalog may populate at once or later from a callback. The history is cleared
            // right after starting it either way.
            LoadCatalog();
            ViewController.Instance.ClearHistory();

            PenguinAnalytics.Custom("catalogue_load", new Dictionary<string, object>
            {
                {
                    "locale", LanguageManager.CurrentLocale.ToString()
                },
            });

            // Yields one frame and ends the coroutine. The loading view is hidden later by
            // CatalogLoadComplete, not here.
            yield return null;
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // save filter px-8363
            try
            {
                // Each missing piece throws into the catch below. It is logged as an error, and
                // the rest of Deactivate, including disabling the menubar, still runs.
                if (ViewData == null)
                    throw new Exception("the View Data does not exist");

                if (ViewData.Metadata == null)
                    throw new Exception("the View Data's metadata does not exist");

                if (collectionFilter == null)
                    throw new Exception("the collection filter does not exist");

                if (collectionFilter.Filter == null)
                    throw new Exception("the collection filter's filter does not exist");

                // Saved here so the next SpawnMyCollection, after a rebuild, selects the same
                // filter again.
                ViewData.Metadata[VIEWDATA_ACTIVE_FILTER] = collectionFilter.Filter;
            }
            catch (Exception e)
            {
                PLog.Error($"error during metadata: {e}");
            }

            // The menubar stays non-interactive while this view is inactive.
            // SetMenubarInteractable turns it back on 0.75 s after Reactivate.
            var menubar = menubarAnchor.GetPrefabObject<PenguinMenubar>();
            if (menubar != null)
            {
                menubar.IsInteractable = false;
            }
        }

        public override void Reactivate(ViewData vd)
        {
            base.Reactivate(vd);

            selmerexStatusIcon.UpdateStatus();

            // Three cases. With the reload flag set, clear the search text and rebuild everything.
            // With a search in progress, put its VisualFilters text back into the field and leave
            // the sections alone. Otherwise, clear the text and refresh the bound collections in
            // place.
            if (reloadCatalog)
            {
                inputSearch.Text = null;
                ReloadCatalog();
            }
            else
            {
                if (search.CurrentData.IsSearching)
                {
                    inputSearch.Text = search.CurrentData.VisualFilters;
                }
                else
                {
                    inputSearch.Text = null;
                    RefreshCatalog();
                }
            }

            StartCoroutine(SetMenubarInteractable());
        }

        private IEnumerator SetMenubarInteractable()
        {
            // Delay before the menubar accepts input again after Reactivate.
            yield return new WaitForSeconds(0.75f);
            menubarAnchor.GetPrefabObject<PenguinMenubar>().IsInteractable = true;
        }
        #endregion

        private void ReloadCatalog()
        {
            // Destroys every content child except the footer and search bar, which are not
            // rebuilt, so LoadCatalog does not add sections next to old ones. Destroyed
            // collections are pruned from boundCollections on the next refresh.
            content.DestroyAllChildrenBut(footer, searchBar.transform);
            search.ClearAll();

            LoadCatalog();
        }

        private void LoadCatalog()
        {
            // Cleared up front so the next Reactivate does not rebuild again unless the flag is
            // set anew.
            reloadCatalog = false;

            // If the catalog is already loaded, the sections are built at once. Otherwise
            // CatalogManager is asked to load, and both branches of its callback populate, whether
            // or not an exception is passed.
            if (CatalogManager.Instance.CatalogLoaded)
            {
                PopulateCatalog();
                return;
            }

            CatalogManager.Instance.LoadCatalog(serviceException =>
            {
                if (serviceException != null)
                {
                    PopulateCatalog();
                }
                else
                {
                    PopulateCatalog();
                }
            });
        }

        /// <summary>
        /// Number of outstanding completions that must reach zero before the catalog is shown.
        /// </summary>
        private int loadCompleteCounter;

        private void PopulateCatalog()
        {
            PLog.Info(TAG, "Populating catalog", "PopulateCatalog");

            // Starts at 1 to reserve the final CatalogLoadComplete call at the end of this method.
            // Each counted section adds one, and its onComplete takes one away. Example: fav, pb
            // and avi all spawned gives 4; three section completions plus the final call bring it
            // to 0.
            loadCompleteCounter = 1;
            
            // True when a valid subscription activation exists for that book type. This decides
            // whether the full section or the empty placeholder is spawned.
            var avi = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductBookType.Avi) != null;
            var pb = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductBookType.Picture) != null;
            
            // Fixed display order of the sections. Only the text before '_' is used by the switch
            // below. "clouds" matches no case, so nothing is spawned for it.
            var prefixes = new List<string>
            {
                "fav_1",
                "clouds",
                "pb_2",
                "avi_2",
                "series",
                "zizo",
            };

            foreach (var prefix in prefixes)
            {
                var prefixValues = prefix.Split('_');

                switch (prefixValues[0])
                {
                    case "fav":
                        loadCompleteCounter++;
                        SpawnMyCollection(CatalogLoadComplete);
                        break;
                    case "pb":
                        // With a valid activation, only the empty placeholder is spawned, and it
                        // is not counted. Otherwise the full section is spawned and counted,
                        // unless either the hide-no-subscription or the show-only-downloaded
                        // setting is on.
                        if (pb)
                        {
                            SpawnPbEmpty();
                        }
                        else if (!SettingsManager.Instance.GetBooleanSetting("settings_settings_hide_no_subscription_catalogs") && !SettingsManager.Instance.GetBooleanSetting("settings_settings_show_only_downloaded_books"))
                        {
                            SpawnPb(CatalogLoadComplete);
                            loadCompleteCounter++;
                        }
                        break;
                    case "avi":
                        // Same rule as the pb case, for the Avi book type.
                        if (avi)
                        {
                            SpawnAviEmpty();
                        }
                        else if (!SettingsManager.Instance.GetBooleanSetting("settings_settings_hide_no_subscription_catalogs") && !SettingsManager.Instance.GetBooleanSetting("settings_settings_show_only_downloaded_books"))
                        {
                            loadCompleteCounter++;
                            SpawnAvi(CatalogLoadComplete);
                        }
                        break;
                    // Series and zizo fill synchronously and take no completion callback, so they
                    // add nothing to the counter.
                    case "series":
                        SpawnSeries();
                        break;
                    case "zizo":
                        SpawnZizo();
                        break;
                }
            }
            
            // Moves the footer below all newly instantiated sections.
            footer.SetAsLastSibling();
            // Releases the initial reserved count of 1.
            CatalogLoadComplete();
        }
        
        private void RefreshCatalog()
        {
            RefreshBoundCollections();
        }

        private void CatalogLoadComplete()
        {
            // Pre-decrement: the show steps run only when this call brings the counter to zero or
            // below.
            if (--loadCompleteCounter <= 0)
            {
                if (OnBeforeShow != null)
                {
                    OnBeforeShow.Invoke();
                }

                ViewController.Instance.HideLoadingView();

                // The call-to-action check runs on the first completion only. Later rebuilds skip
                // it.
                if (!catalogFirstLoad)
                {
                    catalogFirstLoad = true;
                    CheckCallToAction();
                }
                
                // Called by name after 0.1 s. Renaming CheckActivationPopup would silently stop
                // the popup chain, because the name is a string.
                Invoke("CheckActivationPopup", 0.1f);
            }
        }

        private void CheckActivationPopup()
        {
            // Opens the status view first and passes CheckSubscriptionActivations as its
            // ok_on_click action, so the subscription check follows once it is dismissed. The flag
            // is cleared so the status view opens only once.
            if (AppController.Instance.ShowSelmerexStatusViewOnNextCatalogView)
            {
                var showNextPopup = new Action(CheckSubscriptionActivations);
                var viewData = new ViewData();
                viewData.SetMeta("ok_on_click", showNextPopup);

                ViewController.Instance.OpenView<Selmerex.Status.SelmerexStatusView>(viewData);
                AppController.Instance.ShowSelmerexStatusViewOnNextCatalogView = false;

                return;
            }

            CheckSubscriptionActivations();
        }

        private void CheckSubscriptionActivations()
        {
            // Skipped in offline mode, or once the popup has been shown, as tracked on
            // AppController.
            if (AppController.Instance.OfflineModus || AppController.Instance.SubscriptionActivationPopupShown)
            {
                return;
            }

            var hasPbActivation = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductBookType.Picture) != null;
            var hasAviActivation = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductBookType.Avi) != null;

            var hasPbLicense = LicensesManager.Instance.GetActivatableSubscriptionLicenses(WapitiProduct.WapitiProductSubscriptionType.Picture).Count > 0;
            var hasAviLicense = LicensesManager.Instance.GetActivatableSubscriptionLicenses(WapitiProduct.WapitiProductSubscriptionType.Avi).Count > 0;

            // Opens the popup when, for either book type, an activatable license exists but no
            // valid activation does. Example: no Picture activation and one Picture license opens
            // it, whatever the Avi state is.
            if (!hasPbActivation && hasPbLicense ||
                !hasAviActivation && hasAviLicense)
            {
                ViewController.Instance.OpenView<SubscriptionActivationPopupView>(null);
                AppController.Instance.SubscriptionActivationPopupShown = true;
            }
        }

        #region spawn/echo methods

        private void SpawnSeries()
        {
            // The group is registered as searchable before its items are added, and its
            // ISearchListener components subscribe after.
            seriesGroup = Instantiate(seriesGroupPrefab, content, false);
            search.SubscribeSearchable(seriesGroup);

            var seriesGroups = CatalogManager.Instance.GetSeriesProductGroups(false);
            bool showOnlyDownloadedBooks = SettingsManager.Instance.GetBooleanSetting("settings_settings_show_only_downloaded_books");
            // Drops series groups that have no catalog items. The last argument is the negated
            // show-only-downloaded setting, so turning that setting on can remove more groups.
            seriesGroups.RemoveAll(productGroup =>
            {
                return CatalogManager.Instance.GetCatalogItemsForGroup(productGroup.Key, true, true, !showOnlyDownloadedBooks).Count == 0;
            });
            
            seriesGroup.AddItems(seriesGroups);

            var listeners = seriesGroup.GetComponents<ISearchListener>();
            foreach (var searchListener in listeners)
            {
                searchListener.Subscribe(search);
            }
        }

        private void SpawnZizo()
        {
            zizoGroup = Instantiate(zizoGroupPrefab, content, false);
            search.SubscribeSearchable(zizoGroup);

            bool showOnlyDownloadedBooks = SettingsManager.Instance.GetBooleanSetting("settings_settings_show_only_downloaded_books");

            // Unlike the series query, the setting is passed here without negation.
            var zizoThemes = CatalogManager.Instance.GetZizoThemes(showOnlyDownloadedBooks);

            zizoGroup.AddItems(zizoThemes);

            var listeners = zizoGroup.GetComponents<ISearchListener>();
            foreach (var searchListener in listeners)
            {
                searchListener.Subscribe(search);
            }
        }

        /// <summary>
        /// Returns the Picture product group's items, sorted ascending by Index, or an empty list
        /// if that group is missing.
        /// </summary>
        private static List<WapitiCatalogItem> GetPbCatalogItems()
        {
            var productGroup = CatalogManager.Instance.GetPictureProductGroup();
            if (productGroup == null)
            {
                return new List<WapitiCatalogItem>();
            }

            bool showOnlyDownloadedBooks = SettingsManager.Instance.GetBooleanSetting("settings_settings_show_only_downloaded_books");
            var pbCatalogItems = CatalogManager.Instance.GetCatalogItemsForGroup(productGroup.Key, false, false, !showOnlyDownloadedBooks);
            pbCatalogItems.Sort((pb1, pb2) => pb1.Index.CompareTo(pb2.Index));
            return pbCatalogItems;
        }

        /// <summary>
        /// Same as GetPbCatalogItems, for the Avi product group.
        /// </summary>
        private static List<WapitiCatalogItem> GetAviCatalogItems()
        {
            var productGroup = CatalogManager.Instance.GetAVIProductGroup();
            if (productGroup == null)
            {
                return new List<WapitiCatalogItem>();
            }

            bool showOnlyDownloadedBooks = SettingsManager.Instance.GetBooleanSetting("settings_settings_show_only_downloaded_books");
            var aviCatalogItems = CatalogManager.Instance.GetCatalogItemsForGroup(productGroup.Key, false, false, !showOnlyDownloadedBooks);
            aviCatalogItems.Sort((avi1, avi2) => avi1.Index.CompareTo(avi2.Index));
            return aviCatalogItems;
        }
        #endregion

        /// <summary>
        /// Sorts in place by these keys in turn: items with a Bundle first, then items with an
        /// Activation, then Picture before Avi, then Index, then ordinal Title. Example: two
        /// activated Picture items with bundles, both Index 3, titled "B" and "A", give "A" first.
        /// Book types other than Picture and Avi fall through to Index.
        /// </summary>
        private static void SortCatalogItems(List<WapitiCatalogItem> items)
        {
            items.Sort((item1, item2) =>
            {
                // bundle items are always top
                if (item1.Bundle != null && item2.Bundle == null)
                {
                    return -1;
                }

                if (item1.Bundle == null && item2.Bundle != null)
                {
                    return 1;
                }

                // then activated items..
                if (item1.Activation != null && item2.Activation == null)
                {
                    return -1;
                }
                if (item1.Activation == null && item2.Activation != null)
                {
                    return 1;
                }

                // then pb, then avi
                if (item1.BookType == WapitiProduct.WapitiProductBookType.Picture && item2.BookType == WapitiProduct.WapitiProductBookType.Avi)
                {
                    return -1;
                }
                if (item1.BookType == WapitiProduct.WapitiProductBookType.Avi && item2.BookType == WapitiProduct.WapitiProductBookType.Picture)
                {
                    return 1;
                }

                // if all is same, sort by Index
                // then title..
                return item1.Index != item2.Index
                    ? item1.Index.CompareTo(item2.Index)
                    : string.Compare(item1.Title, item2.Title, StringComparison.Ordinal);
            });
        }

        /// <summary>
        /// Maps a filter name to the items of "my collection". An unknown name returns an empty
        /// list. "fun" keeps every item, while "pb" and "avi" keep one book type. Wapiti items are
        /// sorted with SortCatalogItems, and movie and draw items are wrapped per bundle.
        /// </summary>
        private static List<ICatalogItem> GetCollection(string filter)
        {
            List<ICatalogItem> result = new List<ICatalogItem>();
            switch (filter)
            {
                case "fun":
                    var miscellaneousCatalogItems = CatalogManager.Instance.GetMyCollectionCatalogItems<WapitiCatalogItem>(
                        catalogItem => true,
                        catalogItem => catalogItem);
                    SortCatalogItems(miscellaneousCatalogItems);
                    result.AddRange(miscellaneousCatalogItems);

                    break;
                case "pb":
                    var pbCatalogItems = CatalogManager.Instance.GetMyCollectionCatalogItems<WapitiCatalogItem>(
                        catalogItem => catalogItem.BookType == WapitiProduct.WapitiProductBookType.Picture,
                        catalogItem => catalogItem);
                    SortCatalogItems(pbCatalogItems);
                    result.AddRange(pbCatalogItems);

                    break;
                case "avi":
                    var aviCatalogItems = CatalogManager.Instance.GetMyCollectionCatalogItems<WapitiCatalogItem>(
                        catalogItem => catalogItem.BookType == WapitiProduct.WapitiProductBookType.Avi,
                        catalogItem => catalogItem);
                    SortCatalogItems(aviCatalogItems);
                    result.AddRange(aviCatalogItems);
                    break;
                case "movie":
                    result.AddRange(CatalogManager.Instance.GetMyCollectionCatalogItems<VideoCatalogItem>(
                        catalogItem => catalogItem.Bundle?.Content.HasCorner(Model.Bundle.CornerType.Watch) == true
                                       && catalogItem.Activation != null,
                        catalogItem => catalogItem.Bundle != null
                            ? new VideoCatalogItem {Bundle = catalogItem.Bundle}
                            : null));
                    break;
                case "draw":
                    result.AddRange(CatalogManager.Instance.GetMyCollectionCatalogItems<ColorPlateCatalogItem>(
                        catalogItem => catalogItem.Activation != null && catalogItem.Bundle?.Content.HasCorner(Model.Bundle.CornerType.Draw) == true,
                        catalogItem => catalogItem.Bundle != null
                            ? new ColorPlateCatalogItem {Bundle = catalogItem.Bundle}
                            : null));
                    break;
                case "game":
                    // One GameCatalogItem per distinct game type found in the activated bundles.
                    foreach (var gameType in GetAvailableGameTypes())
                    {
                        result.Add(new GameCatalogItem() {GameType = gameType});
                    }

                    break;
                case "favorite":
                    // Returns the favorites list in place of the list built above.
                    result = AppController.Instance.Favorites.GetFavorites();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Gathers every game type across all difficulty levels of activated items that have a
        /// bundle. The HashSet removes duplicates, so each type appears once, in no guaranteed
        /// order.
        /// </summary>
        public static IEnumerable<string> GetAvailableGameTypes()
        {
            var gameTypes = new HashSet<string>();
            var games = CatalogManager.Instance.GetMyCollectionCatalogItems<WapitiCatalogItem>(
                catalogItem => catalogItem.Bundle != null 
                               && catalogItem.Activation != null,
                catalogItem => catalogItem);
            foreach (var catalogItem in games)
            {
                foreach (var level in catalogItem.Bundle.Content.GetDifficulties())
                {
                    foreach (var gameType in catalogItem.Bundle.Content.GetGameTypes(level))
                    {
                        gameTypes.Add(gameType);
                    }
                }
            }

            return gameTypes;
        }

        private void RefreshBoundCollections(bool instant = true)
        {
            // A destroyed Unity object compares equal to null only through UnityEngine.Object's
            // overloaded ==, so the interface reference is cast before the check. A plain null
            // test would keep destroyed collections.
            boundCollections.RemoveAll(item => item == null || (item is UnityEngine.Object unityObject && unityObject == null));

            foreach (var collection in boundCollections)
            {
                // Updates with no completion callback, so refreshes never touch the load counter.
                collection.UpdateView(instant, null);
            }
        }

        private void SpawnMyCollection(Action onComplete)
        {
            // Each filter is assigned in turn together with a provider. The foreach variable is
            // captured fresh per iteration, so each lambda calls GetCollection with its own filter
            // name.
            collectionFilter = Instantiate(myCollectionPrefab, content);
            foreach (var filter in collectionFilter.Filters)
            {
                collectionFilter.Filter = filter;
                collectionFilter.CollectionProvider = new SimpleCollectionProvider(() => GetCollection(filter));
            }
            // Then selects the filter saved by Deactivate, or the first filter if none was stored.
            if (collectionFilter.Filters.Count > 0)
            {
                string filter = (string)ViewData.Metadata[VIEWDATA_ACTIVE_FILTER];

                if (filter == null)
                {
                    collectionFilter.Filter = collectionFilter.Filters[0];
                }
                else
                {
                    collectionFilter.Filter = filter;

                }

            }

            // If the collection has a size control, the cloud control follows its size changes,
            // and one call now syncs the current size.
            var collectionSizeControl = collectionFilter.GetComponent<CollectionSizeControl>();
            if (collectionSizeControl != null)
            {
                collectionSizeControl.SizeUpdated.AddListener(cloudControl.UpdateSize);
                cloudControl.UpdateSize();
            }
            // Registers the collection and starts its update. onComplete decrements the counter
            // set up in PopulateCatalog.
            InitializeCollection(collectionFilter, onComplete);
        }

        private void SpawnPb(Action onComplete)
        {
            var collectionProvider = new SimpleCollectionProvider(() => new List<ICatalogItem>(GetPbCatalogItems()));

            // The provider is called once here just to test for emptiness. An empty section is not
            // instantiated, but onComplete still runs so the counter stays balanced.
            if (collectionProvider.GetCollection().Count <= 0)
            {
                onComplete?.Invoke();
                return;
            }
            
            var collectionInstance = Instantiate(pbCollectionPrefab, content);
            BindCatalogCollection(collectionInstance, collectionProvider);
            InitializeCollection(collectionInstance, onComplete);
        }

        private void SpawnPbEmpty()
        {
            // The placeholder is not registered in boundCollections or with the search, so
            // refreshes and searches never reach it.
            if (pbCollectionEmptyPrefab.ShouldShow())
            {
                Instantiate(pbCollectionEmptyPrefab, content);                
            }
        }

        private void SpawnAvi(Action onComplete)
        {
            // Same flow as SpawnPb, for Avi items.
            var collectionProvider = new SimpleCollectionProvider(() => new List<ICatalogItem>(GetAviCatalogItems()));
            if (collectionProvider.GetCollection().Count <= 0)
            {
                onComplete?.Invoke();
                return;
            }
            var collectionInstance = Instantiate(aviCollectionPrefab, content);
            BindCatalogCollection(collectionInstance, collectionProvider);
            InitializeCollection(collectionInstance, onComplete);
        }

        private void SpawnAviEmpty()
        {
            if (aviCollectionEmptyPrefab.ShouldShow())
            {
                Instantiate(aviCollectionEmptyPrefab, content);
            }
        }

        private void BindCatalogCollection(ICatalogCollection collectionInstance, ICollectionProvider catalogProvider)
        {
            collectionInstance.CollectionProvider = catalogProvider;
        }

        /// <summary>
        /// Adds the collection to boundCollections and activates its GameObject. All ISearchable
        /// and ISearchListener components on that object are wired to the shared search. It then
        /// updates non-instantly and passes onComplete through to that update.
        /// </summary>
        private void InitializeCollection(ICatalogCollection collectionInstance, Action onComplete = null)
        {
            boundCollections.Add(collectionInstance);

            var monoBehaviour = collectionInstance as MonoBehaviour;
            if (monoBehaviour != null)
            {
                monoBehaviour.gameObject.SetActive(true);

                var monoBehaviours = monoBehaviour.gameObject.GetComponents<ISearchable>();

                foreach (var searchable in monoBehaviours)
                {
                    search.SubscribeSearchable(searchable);
                }

                var listeners = monoBehaviour.gameObject.GetComponents< ISearchListener>();
                foreach (var searchListener in listeners)
                {
                    searchListener.Subscribe(search);
                }
            }

            collectionInstance.UpdateView(false, onComplete);
        }

        #region OnClick listeners
        private void SetupCredits()
        {
            // With a Selmerex account, a click toggles the credits popup. Otherwise it hides the
            // call-to-action if visible and opens the login view.
            selmerexStatusIcon.OnClick += () =>
            { 
                if (UserManager.Instance.HasSelmerexAccount())
                {
                    creditsPopup.SetVisibility(!creditsPopup.Visible);
                    return;
                }

                if (callToAction.IsVisible)
                {
                    callToAction.Hide();
                }

                ViewController.Instance.OpenView<SelmerexCatalogLoginView>(null);
            };
        }
        
        private void CheckCallToAction()
        {
            if (callToAction == null)
                return;

            // Shown only for the default user who has at least one free valid borrowed activation.
            if (UserManager.Instance.CurrentUser.IsDefaultUser
                && ActivationsManager.Instance.GetFreeValidBorrowedCount() > 0)
            {
                callToAction.Show();
            }
        }
        #endregion

        public void StartSearch()
        {
            var viewData = new ViewData();
            // The shared search object travels to SearchView in metadata under this key, so
            // results apply to this view's sections.
            viewData.SetMeta("searchview.search.object", search);
            ViewController.Instance.OpenView<SearchView>(viewData);
        }

        public void CancelSearch()
        {
            // Delegates to the shared search. The search bar reset comes from the OnCancelSearch
            // handler set in Awake.
            search.CancelSearch();
        }
    }
}
