/*
 * Checks core rules of the app without the content server: saved settings across a restart, work
 * queued from a worker thread, a JSON round trip, and how the catalog sorts books into shelves and
 * search filters narrow them. The settings test uses the base's Restart to start the app again on
 * the same data. The catalog test feeds a list_products answer through the catalog cache, runs the
 * catalog manager's coroutine Initialize to its end, and only then calls UpdateCatalogItems. The
 * search toggles it then builds all change one shared CatalogSearch's current data.
 */
using System.Linq;
using System.Threading;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.Utils;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.App
{
    public class CoreRulesTests : AppTestBase
    {
        [Fact]
        public void ASavedSettingSurvivesANewStartAndAnUnsavedOneDoesNot()
        {
            SettingsManager.Instance.SetStringSetting("settings_services_host", "127.0.0.1:5000");
            SettingsManager.Instance.SetIntSetting("settings_volume", 7);
            SettingsManager.Instance.SetBooleanSetting("settings_settings_allow_purchase", false);
            SettingsManager.Instance.Save();
            // This change comes after Save, so only the saved 7 should come back after the
            // restart.
            SettingsManager.Instance.SetIntSetting("settings_volume", 9);

            Restart();

            Assert.Equal("127.0.0.1:5000", SettingsManager.Instance.GetStringSetting("settings_services_host", "x"));
            Assert.Equal(7, SettingsManager.Instance.GetIntSetting("settings_volume", 0));
            Assert.False(SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_purchase"));
            // An unknown key gives back the default passed in.
            Assert.Equal("fallback", SettingsManager.Instance.GetStringSetting("settings_unknown", "fallback"));
        }

        [Fact]
        public void WorkQueuedFromAnotherThreadRunsOnTheMainThreadInTheNextFrame()
        {
            UnityThread.InitUnityThread();
            int ranOn = -1;
            Thread worker = new Thread(() => UnityThread.ExecuteInUpdate(() => ranOn = Thread.CurrentThread.ManagedThreadId));
            worker.Start();
            // Join makes sure the action is queued before the check, so the -1 shows it has not
            // run on the worker itself.
            worker.Join();
            Assert.Equal(-1, ranOn);

            // A single frame step is enough to run the queued action, on the thread EngineHost
            // reports as its main one.
            EngineHost.Step();

            Assert.Equal(EngineHost.MainThreadId, ranOn);
        }

        [Fact]
        public void JsonRoundTripsNestedObjectsArraysAndEscapes()
        {
            string text = "{\"name\":\"a \\\"quoted\\\" \\u00e9\",\"items\":[1,2.5,true,null,{\"k\":[]}],\"empty\":{}}";

            JSONObject parsed = new JSONObject(text);
            JSONObject again = new JSONObject(parsed.ToString());

            Assert.Equal("a \"quoted\" \u00e9", again["name"].str);
            // The five entries are 1, 2.5, true, null and the object.
            Assert.Equal(5, again["items"].Count);
            Assert.Equal(2.5, again["items"][1].n);
            Assert.True(again["items"][2].b);
            Assert.True(again["items"][4]["k"].IsArray);
            // Serialising the reparsed object gives the same text again, so the round trip is
            // stable.
            Assert.Equal(parsed.ToString(), again.ToString());
        }

        [Fact]
        public void TheCatalogShelvesHoldTheirGroupsBooksAndSearchFiltersNarrowThem()
        {
            // The cache is filled before the manager initializes.
            StorageManager.Instance.SaveCatalogCache(ListProductsAnswer);
            bool ready = false;
            new GameObject("App").AddComponent<CoroutineSlave>().StartCoroutine(Then(CatalogManager.Instance.Initialize(), () => ready = true));
            RunUntil(() => ready);
            CatalogManager.Instance.UpdateCatalogItems();

            // Keys are sorted, so the expected strings do not depend on catalog order.
            string Keys(System.Collections.Generic.IEnumerable<WapitiCatalogItem> items) => string.Join(" ", items.Select(i => i.ProductKey).OrderBy(k => k));
            var catalog = CatalogManager.Instance;
            // Books join a shelf by their group refs: ijs and glace refer to group-picture, leest
            // and sneeuw to group-avi, ijs and leest to the one series group.
            Assert.Equal("glace ijs", Keys(catalog.GetCatalogItemsForGroup(catalog.GetPictureProductGroup().Key)));
            Assert.Equal("leest sneeuw", Keys(catalog.GetCatalogItemsForGroup(catalog.GetAVIProductGroup().Key)));
            Assert.Equal("ijs leest", Keys(catalog.GetCatalogItemsForGroup(Assert.Single(catalog.GetSeriesProductGroups()).Key)));

            var search = new CatalogSearch();
            string Found() => Keys(catalog.CatalogItems.Where(i => search.CurrentData.IsMatch(((ICatalogItem)i).Keywords)));
            Toggle pictureBooks = SearchToggle(search, SearchData.FILTER_PB);
            Toggle aviBooks = SearchToggle(search, SearchData.FILTER_AVI);
            Toggle dutch = SearchToggle(search, "lang.nl");
            // No toggle has added a filter yet, so all four books match.
            Assert.Equal("glace ijs leest sneeuw", Found());

            // The trimmed text splits into the single filter PINGUÏN; it keeps the three books
            // whose keywords hold pinguïn and drops glace, whose keywords hold only pingouin.
            search.CurrentData.AddFilters("PINGUÏN ".TrimEnd(' ').Split(' '));
            Assert.Equal("ijs leest sneeuw", Found());
            // Turning AVI off adds its inverted filter, which drops leest and sneeuw and leaves
            // ijs.
            Tap(aviBooks);
            Assert.Equal("ijs", Found());
            Tap(aviBooks);
            Tap(pictureBooks);
            Assert.Equal("leest sneeuw", Found());
            // Dutch off drops both leest (nl_be) and sneeuw (nl_nl), so nothing is left.
            Tap(dutch);
            Assert.Equal("", Found());
            // The toggles' filters do not appear in VisualFilters, only the typed text.
            Assert.Equal("PINGUÏN", search.CurrentData.VisualFilters);
            // Cancelling drops the typed filter and the toggles' filters alike.
            search.CancelSearch();
            Assert.Equal("glace ijs leest sneeuw", Found());
        }

        /// <summary>
        /// A search toggle of the search view: on shows the books with that key, off leaves them out (an inverted filter
        /// added when the toggle is switched off); its events bound to the search as the view binds them.
        /// </summary>
        private static Toggle SearchToggle(CatalogSearch search, string key)
        {
            var go = new GameObject(key);
            // The object stays inactive while the fields are set, so Unity calls the component's
            // Awake and OnEnable only after key and mode are in place.
            go.SetActive(false);
            var toggle = go.AddComponent<SearchToggle>();
            var added = new SearchToggle.FilterToggleEvent();
            var removed = new SearchToggle.FilterToggleEvent();
            added.AddListener((k, condition) => search.CurrentData.AddFilter(k, condition));
            // Removal goes by key alone; the condition is ignored.
            removed.AddListener((k, condition) => search.CurrentData.RemoveFilter(k));
            // Inverted mode with addWhenEnabled false means switching the toggle off adds the
            // filter, so an off toggle hides its books.
            Wire(toggle, ("key", key), ("mode", SearchData.Conditions.Inverted), ("addWhenEnabled", false), ("onAddFilter", added), ("onRemoveFilter", removed));
            go.SetActive(true);
            // Brings the toggle in line with the search's current filters.
            toggle.UpdateState(search.CurrentData);
            return go.GetComponent<Toggle>();
        }

        /// <summary>
        /// Sends the click straight to the control's handler, so no raycast or event system is
        /// needed.
        /// </summary>
        private static void Tap(Selectable control) => ((IPointerClickHandler)control).OnPointerClick(new PointerEventData(null));

        /// <summary>The content server's list_products answer: the groups under "top" and four books.</summary>
        private static readonly string ListProductsAnswer = "<list-products-result xmlns=\"urn:jalvanor:content-server\"><product-group-list>" +
            "<product-group id=\"group-top\"><key>top</key><meta><meta-property name=\"type\">top</meta-property></meta></product-group>" +
            "<product-group id=\"group-picture\"><key>picture</key><meta><meta-property name=\"type\">picture</meta-property></meta></product-group>" +
            "<product-group id=\"group-avi\"><key>avi</key><meta><meta-property name=\"type\">avi</meta-property></meta></product-group>" +
            "<product-group id=\"group-series-pingo\" product-count=\"2\"><key>series-pingo</key><meta><meta-property name=\"type\">series</meta-property></meta></product-group>" +
            "</product-group-list><product-list>" +
            Product("ijs", "picture|series-pingo", "Picture", "picture_level", "toddler_young", "nl_be", "pinguïn|ijs|winter") +
            Product("leest", "avi|series-pingo", "Avi", "avi_level_new", "M3", "nl_be", "pinguïn|lezen") +
            Product("glace", "picture", "Picture", "picture_level", "toddler_old", "fr_be", "pingouin|glace") +
            Product("sneeuw", "avi", "Avi", "avi_level_new", "start", "nl_nl", "pinguïn|sneeuw") +
            "</product-list></list-products-result>";

        /// <summary>
        /// Builds one product element: e.g. groups "picture|series-pingo" give refs to
        /// group-picture and group-series-pingo, and the level argument becomes the name of a meta
        /// property.
        /// </summary>
        private static string Product(string key, string groups, string bookType, string level, string levelValue, string locale, string keywords) =>
            $"<product id=\"product-{key}\"><key>{key}</key><update-key>{key}-update</update-key><version>1.0.0</version><product-group-ref-list>" +
            string.Concat(groups.Split('|').Select(g => $"<product-group-ref ref=\"group-{g}\"/>")) + "</product-group-ref-list><meta>" +
            string.Concat(new[] { ("product_type", "Book"), ("book_type", bookType), (level, levelValue), ("locale", locale), ("languages", locale), ("keywords", keywords), ("index", "1"), ("title", key) }
                .Select(m => $"<meta-property name=\"{m.Item1}\">{m.Item2}</meta-property>")) + "</meta></product>";
    }
}
