using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Scenes.Splash;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Scenes.Startup.Base;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Catalog.Zizo;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection;
using JalvaNor.Penguin.Scenes.General.Loading;
using JalvaNor.Penguin.Scenes.General.Search;
using JalvaNor.Penguin.Scenes.General.Settings;
using JalvaNor.Penguin.Scenes.General.SettingsComponents;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using JalvaNor.Penguin.Scenes.Corners.GameCorner;
using JalvaNor.Penguin.Scenes.Corners.GameCorner.Scripts;
using JalvaNor.Penguin.Scenes.Corners.GameDifficultySelect;
using JalvaNor.Penguin.Scenes.Corners.GameMyGames;
using JalvaNor.Penguin.Scenes.Corners.MovieCorner;
using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Scenes.Selmerex.Status;
using JalvaNor.Penguin.Scenes.Startup.NotificationsView;
using JalvaNor.Penguin.Scenes.Startup.TermsConditionsView;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.UI;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Util;
using JalvaNor.Platypus.Localisation;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AppHost
{
    /// <summary>
    /// Plays the engine's part for the app: registers its two scenes (the splash, and the base scene whose
    /// BaseSceneScript starts the app), points the app at a content server, loads scene 0 and runs frames
    /// until the init chain completes. Scenes and art are not written: each scene's few objects are built
    /// here (the base scene: the view controller with its view containers, BaseSceneScript and the XXXApp
    /// object), and a view's prefab is a GameObject with the view's component and its Canvas.
    /// </summary>
    public static class Program
    {
        private static readonly Assembly App = typeof(View).Assembly;

        /// <summary>The view whose prefab is being built, and the components that the engine added to it because another one requires them.</summary>
        private static readonly List<Component> Companions = new List<Component>();

        private static readonly Dictionary<Type, (string group, string[] items)[]> Groups = new Dictionary<Type, (string, string[])[]>
        {
            [typeof(TheatreRecordingView)] = new[] { ("inAnimation", new[] { "closeButton", "infoButton", "theatreRecordButton", "theatreBackgroundToggleContainer", "draggableCharacterContainer", "draggableObjectContainer" }) },
            [typeof(TheatreCornerView)] = new[] { ("buttonAnimation", new[] { "moviePreviewContainer" }) },
        };

        /// <summary>
        /// Explicit, as no code asks it: what a prefab's object holds besides what the code takes from it, by the field that
        /// refers to it or by the component it belongs to. The catalog's credits popup is the library status balloon (the
        /// lending status per book type; its "more info" button opens the status view), shown and hidden as a whole; a catalog
        /// tile shows and hides as a whole too (UpdateCatalogAction disables a tile that a search leaves out through its
        /// UiItem), so its UiItem is on the tile itself.
        /// </summary>
        private static readonly Dictionary<string, Type[]> Holds = new Dictionary<string, Type[]>
        {
            [typeof(CatalogView).FullName + ".creditsPopup"] = new[] { typeof(UiItem), typeof(SelmerexStatusBalloon) },
            [typeof(CatalogItemControl).FullName] = new[] { typeof(UiItem) },
        };

        private static IEnumerable<Type> Held(string key) => Holds.TryGetValue(key, out Type[] held) ? held : Type.EmptyTypes;

        /// <summary>The components whose serialized fields are being filled, outermost first.</summary>
        private static readonly List<Component> Filling = new List<Component>();

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: AppHost <services host, e.g. 127.0.0.1:8080> [data folder] [seconds]");
                return 2;
            }
            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "apphost-data");
            float seconds = args.Length > 2 ? float.Parse(args[2]) : 120f;
            View opened = Run(args[0], dataFolder, seconds);
            Console.WriteLine(opened != null ? "Init chain complete; opened view: " + opened.GetType().Name : "Init chain did not complete");
            if (opened == null) return 1;
            // Runs on as an engine would; a script exception (other than a refusal the app logs) fails the start.
            EngineHost.RunUntil(() => false, 3);
            List<Exception> thrown = ScriptExceptions();
            thrown.ForEach(e => Console.WriteLine("Script exception: " + e));
            return thrown.Count == 0 ? 0 : 1;
        }

        /// <summary>Starts the app against the services host; returns the view on top when the init chain completed, else null.</summary>
        public static View Run(string servicesHost, string dataFolder, float seconds)
        {
            EngineHost.Reset(dataFolder);
            LoadLocalisationSettings();
            SettingsManager.Instance.SetStringSetting("settings_services_host", servicesHost);
            SettingsManager.Instance.SetStringSetting("settings_services_protocol", "http");
            SettingsManager.Instance.Save();

            EngineHost.RegisterScene(0, "Splash", BuildSplash);
            EngineHost.RegisterScene(1, "Base", BuildBase);
            SceneManager.LoadScene(0);

            bool done = EngineHost.RunUntil(() => AppInitChain.InitComplete && TopView() != null && !TopView().InTransition, seconds);
            return done ? TopView() : null;
        }

        /// <summary>What the project's localisation settings asset holds: the default locale and its string table.</summary>
        public static void LoadLocalisationSettings()
        {
            LanguageManagerSettings.DefaultLocale = AppConstants.LOCALE_DEFAULT.ToString();
            string table = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Localisation", LanguageManagerSettings.DefaultLocale + ".json");
            LanguageManagerSettings.AddTextAsset(new TextAsset(File.ReadAllText(table)));
        }

        /// <summary>The exceptions that scripts threw so far; refusals that the app logs as ServiceExceptions are not among them.</summary>
        public static List<Exception> ScriptExceptions()
        {
            return EngineHost.Exceptions.Where(e => !(e is ServiceException)).ToList();
        }

        private static View TopView()
        {
            return ViewController.HasInstance() ? ViewController.Instance.GetTopView() : null;
        }

        private static void BuildSplash()
        {
            GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            GameObject face = new GameObject("face", typeof(RectTransform));
            face.transform.SetParent(canvas.transform, false);
            SplashScene splash = canvas.AddComponent<SplashScene>();
            Assign(splash, "face", face.GetComponent<RectTransform>());
        }

        private static void BuildBase()
        {
            ViewContainer container = ScriptableObject.CreateInstance<ViewContainer>();
            container.Prefabs = typeof(View).Assembly.GetTypes()
                .Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(ViewPrefab).ToList();

            GameObject views = new GameObject("ViewController", typeof(RectTransform));
            views.SetActive(false);
            ViewController controller = views.AddComponent<ViewController>();
            Assign(controller, "tabletViewContainer", container);
            Assign(controller, "phoneViewContainer", container);
            Assign(controller, "desktopViewContainer", container);
            views.SetActive(true);

            new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
            new GameObject("Base").AddComponent<BaseSceneScript>();
            new GameObject("CustomApp").AddComponent<XXXApp>();
        }

        private static View ViewPrefab(Type type)
        {
            GameObject prefab = EngineHost.CreatePrefab(type.Name, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), type);
            View view = (View)prefab.GetComponent(type);
            // It carries the concrete components that the view's code asks of itself (which subclass of an abstract one is unknown).
            for (Type self = type; self.Assembly == App; self = self.BaseType)
                foreach (Type asked in CodeAsks.Of(self).Where(t => Carriable(t) && !t.IsAbstract && prefab.GetComponent(t) == null)) prefab.AddComponent(asked);
            Companions.Clear();
            Companions.Add(view);
            // Explicit, as no rule can tell it: which UI items an animation group shows is the prefab's layout (the group, a
            // UiItemChildren, shows the items below it). The theatre views hide these items themselves and only the group's
            // animation shows them.
            foreach (var (group, _) in Groups.Where(g => g.Key == type).SelectMany(g => g.Value))
                Assign(view, group, Placeholder(typeof(UiItemChildren), view, group, new List<Type>(), 6));
            Fill(view, 6);
            foreach (var (group, items) in Groups.Where(g => g.Key == type).SelectMany(g => g.Value))
                foreach (string item in items) Field<Component>(view, item).transform.SetParent(Field<Component>(view, group).transform, false);
            // Explicit too: a theatre stage's recorder and player animate its shows by clip paths ("objects/...", "audio/...",
            // "weather effects/...") from one Animation, so one object holds that Animation and children of those names. It is
            // the player's, as the show's end, an animation event, reaches the components of the Animation's own object.
            foreach (TheatreStage stage in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(view)).OfType<TheatreStage>())
            {
                Animation shared = stage.Player.GetComponent<Animation>() ?? stage.Player.gameObject.AddComponent<Animation>();
                Assign(stage.Recorder, "anim", shared);
                Assign(stage.Player, "anim", shared);
                foreach (var (child, fields) in new[] { ("objects", new[] { "recordables", "playables" }), ("audio", new[] { "recordablesAudio", "playablesAudio" }), ("weather effects", new[] { "weatherEffects" }) })
                {
                    Transform holder = Field<Transform>(stage, fields[0]);
                    holder.name = child;
                    holder.SetParent(shared.transform, false);
                    foreach (string field in fields) Assign(stage, field, holder);
                }
            }
            // Explicit too: the "my collection" shelf's tabs are filter names that its prefab lists. The names are the ones
            // CatalogView.GetCollection switches on; which of them the prefab lists, and in what order, no code tells: all, "fun" first.
            // As only the prefab sets their calls, the shelf holds a tab (FilterButton) per filter name, whose selection the shelf
            // takes (FilterTapped) and which the shelf's filter changes mark or hide (FilterChanged).
            if (view is CatalogView)
            {
                CatalogCollectionFilter shelf = Field<CatalogCollectionFilter>(view, "myCollectionPrefab");
                Assign(shelf, "filters", new List<string> { "fun", "pb", "avi", "movie", "draw", "game", "favorite" });
                foreach (string filter in shelf.Filters)
                {
                    FilterButton tab = (FilterButton)Placeholder(typeof(FilterButton), shelf, "tab " + filter, new List<Type>(), 4);
                    Assign(tab, "filter", filter);
                    UnityEventTools.AddPersistentListener(tab.OnSelected, shelf.FilterTapped);
                    UnityEventTools.AddPersistentListener(shelf.OnFilterChanged, tab.FilterChanged);
                }
            }
            // Explicit too, as only the prefab sets their calls: a tap on the catalog's search bar opens the search and one on the
            // cancel shown during a search ends it; the search's clear button, shown once text is typed, clears the text.
            if (view is CatalogView catalog)
            {
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<Graphic>(view, "searchBar")), catalog.StartSearch);
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<GameObject>(view, "searchCancel").transform), catalog.CancelSearch);
            }
            if (view is SearchView search)
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<UiItemBase>(view, "btnCancelSearch")), search.ClearText);
            // Explicit too: the game choice's age panel holds the young and old buttons, its difficulty panel easy and hard, each
            // calling its pick (only the prefab sets it); the choice is left out of the history, so backing out of the game it
            // starts returns to My games, whose arrows scroll its games.
            if (view is GameDifficultySelectView choice)
            {
                choice.ExcludeFromViewHistory = true;
                foreach (var (panel, picks) in new[] { ("panelAge", new UnityAction[] { choice.PickYoung, choice.PickOld }), ("panelDifficulty", new UnityAction[] { choice.PickEasy, choice.PickHard }) })
                    foreach (UnityAction pick in picks)
                        UnityEventTools.AddVoidPersistentListener(Tapped(Child(Field<Component>(view, panel).gameObject, pick.Method.Name)), pick);
            }
            if (view is MyGamesView games)
            {
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<UiItemBase>(view, "arrowLeft")), games.ScrollLeft);
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<UiItemBase>(view, "arrowRight")), games.ScrollRight);
            }
            // Explicit too: a message card's info link is the object holding its label, shown when the message has a link, and a
            // tap on it opens the link; the carousel's arrows turn to the next and the previous card (only the prefab sets these
            // calls). The carousel's own children are its cards (it destroys any others): its scroll, paging and arrows are beside it.
            if (view is NotificationsView)
            {
                NotificationCard card = Field<GameObject>(view, "notificationCardPrefab").GetComponent<NotificationCard>();
                Component link = (Component)Placeholder(typeof(UiItem), card, "infoLink", new List<Type>(), 1);
                Field<Component>(card, "lblInfoLink").transform.SetParent(link.transform, false);
                UnityEventTools.AddVoidPersistentListener(Tapped(link), card.OpenInfoLink);
                NotificationCarousel carousel = Field<NotificationCarousel>(view, "carousel");
                foreach (string beside in new[] { "scroll", "pagingControl", "arrowNext", "arrowPrevious" })
                    Field<Component>(carousel, beside).transform.SetParent(view.transform, false);
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<UiItemBase>(carousel, "arrowNext")), carousel.Next);
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<UiItemBase>(carousel, "arrowPrevious")), carousel.Previous);
            }
            // Explicit too: the theme collection (of the catalog's theme row and of the product page) lists a theme for each key that
            // ZizoCollection.GetZizoColor names, in the colour that it gives the key, with a blank icon.
            ZizoCollection themes = view is CatalogView ? Field<ZizoCollection>(Field<ZizoGroup>(view, "zizoGroupPrefab"), "zizoCollection")
                : view is BackFlipView ? Field<ZizoCollection>(view, "zizoCollection") : null;
            if (themes != null)
                Assign(themes, "zizoData", new List<string> { "n", "w", "l", "vt", "dl", "ml", "gg", "f", "af", "vaz" }.Select(key => new ZizoData(key, (Sprite)Placeholder(typeof(Sprite), null, key, null, 0),
                    (Color)typeof(ZizoCollection).GetMethod("GetZizoColor", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(themes, new object[] { key }))).ToList());
            // Explicit too: a document display's text styles are the prefab's, one per tag of the document it shows (the served
            // terms' h1 and p); their style asset is the placeholder's, their size, alignment and padding TagStyle's defaults.
            if (view is TermsConditionsView)
            {
                List<DocDisplay.TagStyle> styles = Field<List<DocDisplay.TagStyle>>(Field<DocDisplay>(view, "docDisplay"), "styles");
                Assign(styles[0], "tag", "h1");
                Assign(styles[1], "tag", "p");
            }
            // Explicit too: which settings categories the parental lock locks is ticked in the prefab (SettingsMainButton.lockable);
            // the Settings category, which holds the lock itself, is one.
            SettingsComponentsMain main = view is SettingsView ? Field<SettingsComponentsMain>(view, "settingsComponentsMainPrefab") : null;
            if (main != null)
                Assign(main.GetButtonByCategory(SettingsCategory.Settings), "lockable", true);
            // Explicit too, as no code names them: the Content category's panel holds the content management panels, the books
            // on the device and the activated books not on it, each shown by its tab of one toggle group (the device's is
            // defaultPanel) through the tab's ExtendedToggle, whose events the prefab's author set; the panels come before the
            // tabs, so they are awake when a tab shows one. The cloud panel's books are cloud items, which show their download.
            if (main != null)
            {
                Component content = main.GetButtonByCategory(SettingsCategory.Content).ComponentsBase;
                ToggleGroup tabs = content.gameObject.AddComponent<ToggleGroup>();
                var panels = new[] { (typeof(DeviceContentManagement), Field<Toggle>(content, "defaultPanel")), (typeof(CloudContentManagement), (Toggle)Placeholder(typeof(Toggle), content, "cloudTab", new List<Type>(), 4)) };
                for (int i = 0; i < panels.Length; i++)
                {
                    var (kind, tab) = panels[i];
                    // ContentManagement loads its list when the UiItem that it takes from itself is shown.
                    Component panel = (Component)Placeholder(kind, content, kind.Name, new List<Type> { typeof(UiItem) }, 5);
                    panel.transform.SetSiblingIndex(i);
                    tab.SetIsOnWithoutNotify(false);
                    tab.group = tabs;
                    ExtendedToggle events = tab.gameObject.AddComponent<ExtendedToggle>();
                    UnityEventTools.AddBoolPersistentListener(events.onToggleOn, panel.GetComponent<UiItem>().SetVisibility, true);
                    UnityEventTools.AddBoolPersistentListener(events.onToggleOff, panel.GetComponent<UiItem>().SetVisibility, false);
                    if (panel is CloudContentManagement)
                        foreach (ContentManagementCategory category in kind.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(panel)).OfType<ContentManagementCategory>())
                            category.ItemViewPrefab = (SettingsContentItemView)Placeholder(typeof(SettingsContentItemView), category, "ItemViewPrefab", new List<Type> { typeof(CloudItem) }, 3);
                }
            }
            // Explicit too, as no code names it: the library status view holds the anchor of the status panel (the library
            // account, its credits per book type and its libraries).
            if (view is SelmerexStatusView)
                Placeholder(typeof(SelmerexStatusPanelAnchor), view, "statusPanelAnchor", new List<Type>(), 6);
            // Explicit too: the drawing corner opens with a brush picked, its toggle ticked in the prefab (the first one).
            if (view is DrawCornerView)
                Field<List<BrushToggle>>(view, "brushes")[0].GetComponent<Toggle>().SetIsOnWithoutNotify(true);
            // Explicit too: a book corner's settings panel is hidden in the prefab, its object off (NarrationCornerView reads that).
            if (view is BaseBookCorner)
                Field<UiItemBase>(view, "settingsView").gameObject.SetActive(false);
            // Explicit too, as no code calls them: the corners' controls whose call only the prefab sets, a persistent listener
            // (UnityEventTools) on the object that the code shows for the control, to a public method of the view.
            // A game's hint button runs the game's hint, its info button plays the game type's info clip, and a tap on its feedback
            // ends it. The info clip is the prefab's (here one silent second, the default of every game type): without one, no
            // info button shows.
            if (view is GameView gameView)
            {
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<UiItem>(gameView, "hintButton")), gameView.HintTapped);
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<UiItem>(gameView, "infoButton")), gameView.InfoTapped);
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<UiItemBase>(gameView, "feedbackView")), gameView.SkipFeedback);
                Assign(Field<GameButtonData>(Field<GameButtonCollection>(gameView, "gameButtonCollection"), "defaultData"), "gameInfo", AudioClip.Create("info", 8000, 1, 8000, false));
            }
            // The game corner's easy and hard buttons, beside its difficulty toggle.
            if (view is GameCornerView gameCorner)
            {
                GameObject difficulties = Field<GameObject>(gameCorner, "regularDifficultyGroup");
                UnityEventTools.AddVoidPersistentListener(Tapped(Child(difficulties, "easyButton")), gameCorner.SetDifficultyEasy);
                UnityEventTools.AddVoidPersistentListener(Tapped(Child(difficulties, "hardButton")), gameCorner.SetDifficultyHard);
            }
            // The drawing corner's brushes are a set in one toggle group: a second one besides the first, with a brush of its own
            // (painting from the first one's swatch), and a tap on each calls its OnTap. The size picker holds an image per scale
            // of a brush, shown with the picker, and a tap on the nth picks size n.
            if (view is DrawCornerView drawCorner)
            {
                List<BrushToggle> brushes = Field<List<BrushToggle>>(drawCorner, "brushes");
                brushes.Add((BrushToggle)Placeholder(typeof(BrushToggle), drawCorner, "brushes", CodeAsks.Of(typeof(DrawCornerView).GetField("brushes", BindingFlags.Instance | BindingFlags.NonPublic)), 6));
                Assign(brushes[1], "swatch", brushes[0].Swatch);
                ToggleGroup brushGroup = Child(drawCorner.gameObject, "brushToggleGroup").gameObject.AddComponent<ToggleGroup>();
                Assign(drawCorner, "brushToggleGroup", brushGroup);
                foreach (BrushToggle brush in brushes)
                {
                    brush.transform.SetParent(brushGroup.transform, false);
                    brush.GetComponent<Toggle>().group = brushGroup;
                    UnityEventTools.AddVoidPersistentListener(Tapped(brush), brush.OnTap);
                }
                SizeSelect sizeSelect = Field<SizeSelect>(drawCorner, "sizeSelect");
                List<Image> scaleImages = Field<List<Image>>(sizeSelect, "scaleImages");
                GameObject picker = Field<UiItemBase>(sizeSelect, "uiItem").gameObject;
                for (int size = 1; size <= Field<List<float>>(brushes[0], "scales").Count; size++)
                {
                    if (scaleImages.Count < size) scaleImages.Add(Child(picker, "scaleImages").gameObject.AddComponent<Image>());
                    scaleImages[size - 1].transform.SetParent(picker.transform, false);
                    UnityEventTools.AddIntPersistentListener(Tapped(scaleImages[size - 1]), sizeSelect.SelectSize, size);
                }
            }
            // The film's play/pause toggle plays or pauses it at a tap (not at a change of its value, which the code sets at a
            // replay and at the film's end), and a tap on the film, the image that shows it, shows or hides its controls.
            if (view is MovieCornerView movieCorner)
            {
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<Toggle>(movieCorner, "togglePausePlay")), movieCorner.ToggleVideoPlayPause);
                UnityEventTools.AddVoidPersistentListener(Tapped(Field<RawImage>(movieCorner, "videoRenderView")), movieCorner.TogglePnlControls);
            }
            // The theatre player's play/pause is in its controls, and a tap on the stage (the view's area behind its panels, over
            // which the stage shows) shows or hides them.
            if (view is TheatrePlayerView theatrePlayer)
            {
                UnityEventTools.AddVoidPersistentListener(Tapped(Child(Field<UiItemBase>(theatrePlayer, "pnlControls").gameObject, "btnPlayPause")), theatrePlayer.TogglePlayPause);
                Transform stageArea = Child(theatrePlayer.gameObject, "stage");
                stageArea.SetSiblingIndex(0);
                UnityEventTools.AddVoidPersistentListener(Tapped(stageArea), theatrePlayer.TogglePnlControls);
            }
            // A view that takes a callback or a shared object (an instance of a class, not a text or a list of values) from its
            // ViewData answers the view that opened it or works on what that one reads again: that one stays open underneath.
            view.DisableViewsUnderneath = !CodeAsks.Of(type).Any(t => t.IsClass && !t.IsArray && t != typeof(string) && !typeof(UnityEngine.Object).IsAssignableFrom(t));
            return view;
        }

        /// <summary>
        /// Stands in for the prefab's authored content: every serialized reference left empty gets a placeholder
        /// holding what the code takes from it (see Placeholder), every asset a blank placeholder, and lists, arrays,
        /// strings and plain serializable values their serialized form with blank items in a list (an asset's empty list too).
        /// </summary>
        private static void Fill(object owner, int depth, List<Type> anchorAsked = null)
        {
            if (owner is Component filling) Filling.Add(filling);
            for (Type type = owner.GetType(); type != null && type.Assembly != typeof(GameObject).Assembly && type.Assembly != typeof(object).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsDefined(typeof(NonSerializedAttribute), false)
                        && (field.GetValue(owner) == null || owner is ScriptableObject && field.GetValue(owner) is IList { Count: 0 }) && field.Name != "prefabInstance")
                    {
                        List<Type> asked = CodeAsks.Of(field).Concat(Held(field.DeclaringType.FullName + "." + field.Name)).ToList();
                        if (field.Name == "prefab" && owner is UIAnchor) asked = asked.Concat(CodeAsks.Of(owner.GetType())).Concat(anchorAsked ?? new List<Type>()).ToList();
                        // A field of an app component's own type refers to the one whose content this is (the nearest that holds it).
                        Component holding = field.FieldType.Assembly == App && !field.FieldType.IsAbstract && Named(field.FieldType, field.Name, owner as Component) == null
                            ? Filling.LastOrDefault(c => !ReferenceEquals(c, owner) && field.FieldType.IsInstanceOfType(c)) : null;
                        List<Component> companion = IsPrefab(field.Name) || typeof(Graphic).IsAssignableFrom(field.FieldType)
                            ? new List<Component>() : Companions.Where(c => c.GetType() == field.FieldType).ToList();
                        // A component that its object already holds is the one referred to (a text button's own button).
                        Component own = owner is Component self && Carriable(field.FieldType) && field.FieldType.Assembly != typeof(Button).Assembly && field.FieldType.Assembly != typeof(GameObject).Assembly ? self.GetComponent(field.FieldType) : null;
                        object value = holding ?? (companion.Count == 1 && (own == null || ReferenceEquals(own, owner)) ? companion[0] : Placeholder(field.FieldType, owner as Component, field.Name, asked, depth, !ReferenceEquals(own, owner) ? own : null));
                        if (value != null) field.SetValue(owner, value);
                    }
                }
            }
            if (owner is Component) Filling.RemoveAt(Filling.Count - 1);
        }

        /// <summary>
        /// A placeholder for one serialized value. A GameObject or component gets an object holding the components
        /// that the code takes from it (asked): a child of its owner, or, for a prefab field (prefab…, …Prefab), an
        /// object outside the scene; a component's own references are filled in turn, and Reset runs first, as the
        /// editor runs it when a component is added. An anchor's prefab carries what GetPrefabObject&lt;T&gt; asks for.
        /// </summary>
        private static object Placeholder(Type type, Component owner, string name, List<Type> asked, int depth, Component own = null)
        {
            if (type == typeof(string)) return asked.Contains(typeof(XmlDocument)) ? "<doc/>" : "";
            if (type == typeof(ToggleGroup)) return null; // shared by the scene's toggles, not one per toggle
            Type item = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            // A list of entries that each carry a kind (a serialized enum) holds one entry per kind, its object named after it.
            FieldInfo kind = item != null && typeof(Component).IsAssignableFrom(item) && item.Assembly == App && depth > 0 && !type.IsArray
                ? item.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FirstOrDefault(f => f.FieldType.IsEnum && f.IsDefined(typeof(SerializeField), false)) : null;
            if (kind != null)
            {
                IList entries = (IList)Activator.CreateInstance(type);
                foreach (object value in Enum.GetValues(kind.FieldType))
                {
                    Component entry = (Component)Placeholder(item, owner, value.ToString(), asked, depth);
                    kind.SetValue(entry, value);
                    entries.Add(entry);
                }
                return entries;
            }
            if (item != null)
            {
                // Items come two to a list (components and objects one), so the code has one to choose besides the other.
                // A list of an abstract kind of asset holds one asset of each of the app's kinds.
                var items = (item.IsAbstract && typeof(ScriptableObject).IsAssignableFrom(item) ? App.GetTypes().Where(t => item.IsAssignableFrom(t) && !t.IsAbstract)
                        : Enumerable.Repeat(item, typeof(Component).IsAssignableFrom(item) || item == typeof(GameObject) ? 1 : 2))
                    .Select(t => t.IsValueType ? Activator.CreateInstance(t) : Placeholder(t, owner, name, asked, depth)).Where(v => v != null).ToList();
                IList list = type.IsArray ? Array.CreateInstance(item, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++) if (type.IsArray) list[i] = items[i]; else list.Add(items[i]);
                return list;
            }
            if (Data(type))
            {
                object value = Activator.CreateInstance(type);
                if (depth > 0) Fill(value, depth - 1);
                // A colour that the data leaves unset is a colour of its own, opaque.
                foreach (FieldInfo colour in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Color) && (Color)f.GetValue(value) == default(Color)))
                    colour.SetValue(value, Color.HSVToRGB(++colours * 0.618f % 1f, 1f, 1f));
                return value;
            }
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4);
            if (type == typeof(Material)) return new Material(Shader.Find("Standard"));
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                return EngineHost.CreateAsset(type, asset => { if (type.Assembly == App && depth > 0) Fill(asset, depth - 1); });
            }
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) || depth == 0) return null;
            Type named = Named(type, name, owner);
            Type concrete = own?.GetType() ?? named ?? (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform) ? null : Concrete(type, asked, owner));
            if (concrete == null && type != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(type)) return null;
            bool prefab = IsPrefab(name) || owner == null || named != null;
            GameObject holder = own != null ? own.gameObject : prefab ? EngineHost.CreatePrefab(name, typeof(RectTransform)) : new GameObject(name, typeof(RectTransform));
            if (!prefab && own == null) holder.transform.SetParent(owner.transform, false);
            var had = new HashSet<Component>(holder.GetComponents<Component>());
            if (concrete == typeof(UiAnimationSkeleton)) holder.AddComponent<UiItem>();
            Component result = null;
            List<Type> carries = new[] { concrete }.Concat(asked.Select(t => Concrete(t, asked, owner))).Where(Carriable).Distinct().ToList();
            for (int i = 0; i < carries.Count; i++)
            {
                Type carried = carries[i];
                if (holder.GetComponent(carried) == null) holder.AddComponent(carried);
                // It also carries what its own code asks of itself, and what it requires, which the engine added: those are
                // the ones that fields of their type in this prefab refer to.
                List<Type> required = Required(carried);
                Companions.AddRange(required.Select(holder.GetComponent).Where(c => c != null && c.GetType().Assembly == App && !Companions.Contains(c)));
                // An abstract kind that a carried component already is, is that component (a shelf's size control and the shelf).
                IEnumerable<Type> ownAsks = typeof(UIAnchor).IsAssignableFrom(carried) ? required
                    : CodeAsks.Of(carried).Concat(Held(carried.FullName)).Where(t => !carries.Any(c => c != null && t.IsAssignableFrom(c))).Select(t => Concrete(t, asked, owner, true)).Concat(required);
                // An outside library's component brings the app's implementation of that library's abstract component which requires it.
                if (carried.Assembly != App && carried.Assembly != typeof(GameObject).Assembly)
                    ownAsks = ownAsks.Concat(Implementations.Where(t => Required(t).Contains(carried) && t.BaseType.Assembly == carried.Assembly));
                carries.AddRange(ownAsks.Where(t => Carriable(t) && !carries.Contains(t)).Distinct().ToList());
            }
            // What the code asks of a raycast's module, the module's object holds: that object is the raycaster that hits
            // it (a physics one: the app's pointer input takes its hits on colliders).
            if (carries.Any(ModuleAsks.Contains) && holder.GetComponent<BaseRaycaster>() == null) holder.AddComponent<PhysicsRaycaster>();
            foreach (Type carried in carries) // all are on the holder before any runs Reset, which may look for the others
            {
                Component component = holder.GetComponent(carried);
                if (had.Contains(component)) { if (carried == concrete) result = component; continue; }
                if (carried.Assembly == App) carried.GetMethod("Reset", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
                Fill(component, depth - 1, component is UIAnchor ? asked : null); // what is asked of an anchor's field, its prefab carries
                if (carried == concrete) result = component;
            }
            return type == typeof(GameObject) ? holder : result ?? (object)holder.transform;
        }

        /// <summary>
        /// For a field of one of the app's base classes, the subclass that the field's name names (…MainPrefab) or that
        /// its object is named after (an entry of that kind): a panel of its own, so its own prefab.
        /// </summary>
        private static Type Named(Type type, string name, Component owner)
        {
            if (type.Assembly != App || type.IsAbstract || owner == null || owner.name.Length == 0) return null;
            return App.GetTypes().FirstOrDefault(t => t.IsSubclassOf(type) && !t.IsAbstract
                && (name.IndexOf(t.Name, StringComparison.OrdinalIgnoreCase) >= 0 || t.Name.EndsWith(owner.name, StringComparison.OrdinalIgnoreCase)));
        }

        private static List<Type> Required(Type type) => type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>()
            .SelectMany(r => new[] { r.m_Type0, r.m_Type1, r.m_Type2 }).Where(t => t != null).ToList();

        private static readonly List<Type> Implementations = App.GetTypes().Where(t => !t.IsAbstract && typeof(Component).IsAssignableFrom(t) && t.BaseType != null
            && t.BaseType.IsAbstract && t.BaseType.Assembly != App && t.BaseType.Assembly != typeof(GameObject).Assembly).ToList();

        private static readonly List<Type> ModuleAsks = CodeAsks.Of(typeof(RaycastResult).GetField("module"));

        private static int colours;

        private static bool Data(Type type) => type.IsClass && type.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null;

        /// <summary>A prefab field (prefab…, …Prefab) holds an asset outside the scene.</summary>
        private static bool IsPrefab(string name) => name.StartsWith("prefab") || name.EndsWith("Prefab");

        private static bool Carriable(Type t) => t != null && typeof(Component).IsAssignableFrom(t) && !typeof(Transform).IsAssignableFrom(t);

        /// <summary>
        /// The type itself, or for an abstract type the subclass that the code asks for, else the first one of the owner's library.
        /// A UI item of no named kind is the plain UiItem, which deactivates its object once hidden; the one that an object's own
        /// code takes from itself (self) shows its children, leaving active the object whose coroutines wait on it.
        /// </summary>
        private static Type Concrete(Type type, List<Type> asked, Component owner, bool self = false)
        {
            if (!type.IsAbstract && !type.IsInterface) return type;
            if (type == typeof(UiItemBase)) return asked.FirstOrDefault(t => type.IsAssignableFrom(t) && !t.IsAbstract) ?? (self ? typeof(UiItemChildren) : typeof(UiItem));
            return asked.Concat((owner != null ? owner.GetType().Assembly : App).GetTypes()).Concat(App.GetTypes()).Concat(type.Assembly.GetTypes())
                .FirstOrDefault(t => type.IsAssignableFrom(t) && !t.IsAbstract && !typeof(View).IsAssignableFrom(t));
        }

        private static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        /// <summary>
        /// The event that a tap on the object raises, for a call that only its prefab sets (a persistent listener, set with
        /// UnityEventTools, to a public method of the app that no code calls): its button's click (a button is added where it has
        /// no control), or on a control of another kind (a toggle, whose value its code also sets) an event trigger's click.
        /// </summary>
        private static UnityEventBase Tapped(Component on)
        {
            Selectable control = on.GetComponent<Selectable>();
            if (control == null) return on.gameObject.AddComponent<Button>().onClick;
            if (control is Button button) return button.onClick;
            var click = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            (on.GetComponent<EventTrigger>() ?? on.gameObject.AddComponent<EventTrigger>()).triggers.Add(click);
            return click.callback;
        }

        /// <summary>A new object of the prefab, below the given one.</summary>
        private static Transform Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child.transform;
        }

        /// <summary>Sets a serialized field, as the scene file would.</summary>
        private static void Assign(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }
    }
}
