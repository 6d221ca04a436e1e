using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Scenes.Corners;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using JalvaNor.Penguin.Scenes.Corners.NarrationCorner;
using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Scenes.General.Parental;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Utils;
using PaintCraft.Controllers;
using PaintCraft.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using LocalisableTextMeshProUGUI = JalvaNor.Platypus.Localisation.LocalisableTextMeshProUGUI;

namespace Program.Tests.App
{
    /// <summary>The corners' jobs, each run through the app's own components as a scene or prefab holds them.</summary>
    public class CornerJobTests : AppTestBase
    {
        public CornerJobTests()
        {
            NewStart();
        }

        /// <summary>A new start of the app, with a fixed frame time.</summary>
        private void NewStart()
        {
            Restart();
            EngineHost.FixedDeltaTime = 0.05f;
        }

        public override void Dispose()
        {
            EngineHost.FixedDeltaTime = 0;
            base.Dispose();
        }

        [Fact]
        public void ATheatreRecordingIsSavedAndPlaysBackAfterANewStart()
        {
            var (stage, prop) = StageWithProp();
            TheatreSaveFile saved = null;
            stage.Recorder.OnRecordingSaved += file => saved = file;

            stage.Recorder.StartRecord();
            RunUntil(() => stage.Recorder.RecordingState == TheatreRecorder.State.Recording);
            for (int frame = 0; frame <= 20; frame++)
            {
                prop.transform.position = new Vector3(frame * 0.1f, 1f, 0f);
                EngineHost.Step();
            }
            stage.Recorder.StopRecord();
            RunUntil(() => saved != null);

            Assert.Equal(TheatreRecorder.State.Finished, stage.Recorder.RecordingState);
            NewStart();
            TheatreSaveFile listed = Assert.Single(TheatreSaveFiles.GetTheatreSaveFiles());
            Assert.Equal(saved.SaveId, listed.SaveId);
            Assert.False(listed.Temp);
            Assert.True(File.Exists(Path.Combine(TheatreSaveFiles.TheatreDirectory, listed.ThumbnailPath)));

            TheatreStage player = LoadedPlayer(listed);
            bool ended = false;
            player.Player.OnLoopPointReached += () => ended = true;
            player.Player.PrepareRecord();
            player.Player.PlayRecord();

            Transform ball = player.Playables.Find("ball");
            Assert.NotNull(ball);
            EngineHost.RunFrames(10);
            Assert.InRange(ball.localPosition.x, 0.95f, 1.05f);
            Assert.Equal(1f, ball.localPosition.y, 3);
            Assert.NotNull(player.GetComponent<AudioSource>().clip);
            RunUntil(() => ended);
            Assert.InRange(ball.localPosition.x, 1.95f, 2.05f);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheRecorderTakesCommandsOnlyInTurnAndAShowRecordedWithSavingOffIsKeptApartAsTemporary()
        {
            SettingsManager.Instance.SetBooleanSetting("settings_settings_theatre_save", false);
            var (stage, prop) = StageWithProp();
            TheatreRecorder recorder = stage.Recorder;
            int countdowns = 0;
            TheatreSaveFile saved = null;
            recorder.OnPrepareRecording += () => countdowns++;
            recorder.OnRecordingSaved += file => saved = file;

            recorder.StopRecord();
            recorder.ResetState();
            Assert.Equal(TheatreRecorder.State.Ready, recorder.RecordingState);
            recorder.StartRecord();
            recorder.StartRecord();
            recorder.StopRecord();
            recorder.ClearStage(true);
            Assert.Equal((TheatreRecorder.State.Prepared, 1), (recorder.RecordingState, countdowns));
            RunUntil(() => recorder.RecordingState == TheatreRecorder.State.Recording);
            Assert.True(prop != null);
            recorder.ResetState();
            Assert.Equal(TheatreRecorder.State.Recording, recorder.RecordingState);
            EngineHost.RunFrames(5);
            recorder.StopRecord();
            RunUntil(() => saved != null);
            recorder.StartRecord();
            Assert.Equal(TheatreRecorder.State.Finished, recorder.RecordingState);

            Assert.True(saved.Temp);
            Assert.Empty(TheatreSaveFiles.GetTheatreSaveFiles());
            Assert.NotNull(LoadedPlayer(saved).GetComponent<AudioSource>().clip);
            recorder.ResetState();
            Assert.Equal(TheatreRecorder.State.Ready, recorder.RecordingState);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>The stage as the recording view leaves it: a background chosen and one prop dragged on.</summary>
        private static (TheatreStage, GameObject) StageWithProp()
        {
            TheatreStage stage = TheatreStagePrefab();
            stage.BackgroundRenderer.Data = new TheatreBackground { BackgroundPath = "backgrounds/snow.png", Background = new Texture2D(8, 8) };
            var prop = new GameObject("ball");
            prop.transform.SetParent(stage.Recordables);
            prop.AddComponent<TheatreRecordable>().Data = new TheatreObject { ObjectPath = "objects/snowball.png" };
            return (stage, prop);
        }

        /// <summary>A fresh stage whose player has loaded the show, as the player view does, from the served theatre corner's bundle.</summary>
        private TheatreStage LoadedPlayer(TheatreSaveFile show)
        {
            TheatreStage player = TheatreStagePrefab();
            AssetBundle bundle = ServedCorner("theater");
            bool loaded = false;
            player.StartCoroutine(Then(player.Player.Load(bundle, show), () => loaded = true));
            RunUntil(() => loaded);
            return player;
        }

        [Fact]
        public void TheReadCornerNarratesAPageWithItsSubtitleThenTurnsToTheNextAndShowsItsSubtitle()
        {
            BookViewSettings.Read.AutoNarrate = true;
            BookViewSettings.Read.AutoPageFlip = true;
            BookViewSettings.Read.DisplaySubtitles = true;
            AssetBundle bundle = ServedCorner("read");
            var index = new XmlDocument();
            index.LoadXml(bundle.LoadAsset<TextAsset>("index.xml").text);
            BookViewSettings.Read.CurrentLanguage = Language.ParseFromXmlNode(index.SelectSingleNode("//language"));
            var (book, audio, subtitles, label) = BookViewWithNarration();
            var pages = Enumerable.Range(0, 6).Select(_ => book.CreateEmptyPage().GetComponent<BookPage>()).ToList();
            book.Initialize(new ViewData());
            audio.Initialize();
            subtitles.Initialize();

            bool loaded = false;
            book.StartCoroutine(Then(LoadBook(book, audio, subtitles, bundle, pages, index), () => loaded = true));
            RunUntil(() => loaded);
            RunUntil(() => label.gameObject.activeInHierarchy);

            Assert.Equal("Pingo in the snow", label.text);
            Assert.True(audio.Source.isPlaying);
            Assert.Equal(0, book.BookPro.CurrentPaper);
            RunUntil(() => book.CurrentPage == 3);
            Assert.False(label.gameObject.activeInHierarchy);
            RunUntil(() => label.gameObject.activeInHierarchy);
            Assert.Equal("Pingo rolls a ball.", label.text);
            Assert.Equal(1, book.BookPro.CurrentPaper);
            Assert.True(pages[1].gameObject.activeSelf && pages[2].gameObject.activeSelf && !pages[0].gameObject.activeSelf);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void APageWordsArePlacedFromTheCentreOfTheirReferenceSizeWithTheirNarrationFlags()
        {
            var page = new XmlDocument();
            page.LoadXml("<page><words narrate=\"1\" ref-width=\"1000\" ref-height=\"500\">" +
                "<word index=\"0\" narrate=\"1\" x=\"250\" y=\"125\" rotation=\"5\" color=\"#FF0000\" font-size=\"30\"><value>Pingo</value></word><!-- note -->" +
                "<word index=\"1\" narrate=\"0\" x=\"500\" y=\"250\" rotation=\"tilted\"><value>!</value></word></words></page>");
            var unsized = new XmlDocument();
            unsized.LoadXml("<page><words narrate=\"0\" ref-height=\"500\"><word x=\"500\" y=\"250\"><value>a</value></word></words></page>");

            var data = new PageData(page);
            var fallback = new PageData(unsized);

            Assert.True(data.Narrate);
            Assert.Equal(2, data.WordDatas.Count);
            WordData pingo = data.WordDatas[0], mark = data.WordDatas[1];
            Assert.Equal(new Vector2(-0.25f, 0.25f), pingo.RelativePosition);
            Assert.Equal((5f, 30f, Color.red, true, true), (pingo.Rotation, pingo.FontSize, pingo.Color, pingo.Narrate, pingo.IsLetterOrDigit));
            Assert.Equal(Vector2.zero, mark.RelativePosition);
            Assert.Equal((0f, Color.white, false, false), (mark.Rotation, mark.Color, mark.Narrate, mark.IsLetterOrDigit));
            Assert.False(fallback.Narrate);
            Assert.Equal(new Vector2(1000, 500), fallback.Size);
            Assert.Equal(Vector2.zero, fallback.WordDatas[0].RelativePosition);
        }

        [Fact]
        public void ADrawnLineIsSavedWithTheColorplateAndComesBackAfterANewStart()
        {
            var (canvas, input, raycaster) = PaintCraftPrefab();
            canvas.SetActivePageConfig(Colorplate());
            var line = raycaster.GetComponent<LineConfig>();
            line.color.Color = Color.red;
            line.brush = ScriptableObject.CreateInstance<Brush>();
            line.brush.Size = 4;

            var pointer = new PointerEventData(null) { pointerId = 0, pointerEnter = canvas.transform.Find("collider").gameObject };
            foreach (int x in new[] { 4, 10, 16, 22, 28 })
            {
                pointer.pointerCurrentRaycast = new RaycastResult { module = raycaster, worldPosition = canvas.transform.position + new Vector3(x - 16, 0, 0) };
                if (x == 4) input.OnBeginDrag(pointer);
                else if (x == 28) input.OnEndDrag(pointer);
                else input.OnDrag(pointer);
            }
            EngineHost.RunFrames(2);

            var config = Colorplate();
            Assert.True(config.UserTexturePath.Exists);
            Assert.True(config.IconSavePath.Exists);
            NewStart();
            (canvas, _, _) = PaintCraftPrefab();
            canvas.SetActivePageConfig(Colorplate());
            Color32[] drawing = canvas.ExportResultImage().GetPixels32();
            Assert.Equal((Color32)Color.red, drawing[16 * 32 + 16]);
            Assert.Equal((Color32)Color.red, drawing[16 * 32 + 5]);
            Assert.Equal((Color32)Color.white, drawing[24 * 32 + 16]);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheCatalogShelvesHoldTheirGroupsBooksAndSearchFiltersNarrowThem()
        {
            StorageManager.Instance.SaveCatalogCache(ListProductsAnswer);
            bool ready = false;
            new GameObject("App").AddComponent<CoroutineSlave>().StartCoroutine(Then(CatalogManager.Instance.Initialize(), () => ready = true));
            RunUntil(() => ready);
            CatalogManager.Instance.UpdateCatalogItems();

            string Keys(System.Collections.Generic.IEnumerable<WapitiCatalogItem> items) => string.Join(" ", items.Select(i => i.ProductKey).OrderBy(k => k));
            var catalog = CatalogManager.Instance;
            Assert.Equal("glace ijs", Keys(catalog.GetCatalogItemsForGroup(catalog.GetPictureProductGroup().Key)));
            Assert.Equal("leest sneeuw", Keys(catalog.GetCatalogItemsForGroup(catalog.GetAVIProductGroup().Key)));
            Assert.Equal("ijs leest", Keys(catalog.GetCatalogItemsForGroup(Assert.Single(catalog.GetSeriesProductGroups()).Key)));

            var search = new CatalogSearch();
            string Found() => Keys(catalog.CatalogItems.Where(i => search.CurrentData.IsMatch(((ICatalogItem)i).Keywords)));
            Toggle pictureBooks = SearchToggle(search, SearchData.FILTER_PB);
            Toggle aviBooks = SearchToggle(search, SearchData.FILTER_AVI);
            Toggle dutch = SearchToggle(search, "lang.nl");
            Assert.Equal("glace ijs leest sneeuw", Found());

            search.CurrentData.AddFilters("PINGUÏN ".TrimEnd(' ').Split(' '));
            Assert.Equal("ijs leest sneeuw", Found());
            Tap(aviBooks);
            Assert.Equal("ijs", Found());
            Tap(aviBooks);
            Tap(pictureBooks);
            Assert.Equal("leest sneeuw", Found());
            Tap(dutch);
            Assert.Equal("", Found());
            Assert.Equal("PINGUÏN", search.CurrentData.VisualFilters);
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
            go.SetActive(false);
            var toggle = go.AddComponent<SearchToggle>();
            var added = new SearchToggle.FilterToggleEvent();
            var removed = new SearchToggle.FilterToggleEvent();
            added.AddListener((k, condition) => search.CurrentData.AddFilter(k, condition));
            removed.AddListener((k, condition) => search.CurrentData.RemoveFilter(k));
            Wire(toggle, ("key", key), ("mode", SearchData.Conditions.Inverted), ("addWhenEnabled", false), ("onAddFilter", added), ("onRemoveFilter", removed));
            go.SetActive(true);
            toggle.UpdateState(search.CurrentData);
            return go.GetComponent<Toggle>();
        }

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

        private static string Product(string key, string groups, string bookType, string level, string levelValue, string locale, string keywords) =>
            $"<product id=\"product-{key}\"><key>{key}</key><update-key>{key}-update</update-key><version>1.0.0</version><product-group-ref-list>" +
            string.Concat(groups.Split('|').Select(g => $"<product-group-ref ref=\"group-{g}\"/>")) + "</product-group-ref-list><meta>" +
            string.Concat(new[] { ("product_type", "Book"), ("book_type", bookType), (level, levelValue), ("locale", locale), ("languages", locale), ("keywords", keywords), ("index", "1"), ("title", key) }
                .Select(m => $"<meta-property name=\"{m.Item1}\">{m.Item2}</meta-property>")) + "</meta></product>";

        [Fact]
        public void TheParentalCodeIsKeptAcrossStartsAndOnlyTheRightCodeRemovesIt()
        {
            Assert.False(ParentalLock.Lock(""));
            Assert.True(ParentalLock.Lock("1111"));
            Assert.False(ParentalLock.Lock("2222"));
            NewStart();

            Assert.True(ParentalLock.IsLocked);
            Assert.False(ParentalLock.AccessGranted("2222"));
            Assert.False(ParentalLock.Unlock("2222"));
            Assert.True(ParentalLock.AccessGranted("1111"));
            Assert.True(ParentalLock.IsLocked);
            Assert.True(ParentalLock.Unlock("1111"));
            NewStart();
            Assert.False(ParentalLock.IsLocked);
            Assert.True(ParentalLock.AccessGranted("anything"));
        }

        /// <summary>One colouring plate as the draw corner makes it from the bundle: a see-through outline and one region, 32 pixels square.</summary>
        private static PenguinPageConfig Colorplate()
        {
            var config = ScriptableObject.CreateInstance<PenguinPageConfig>();
            config.UniqueId = "plate-1";
            config.UpdateKey = "pingo-ijs-nl";
            var outline = new Texture2D(32, 32);
            outline.SetPixels32(Enumerable.Repeat(new Color32(0, 0, 0, 0), 32 * 32).ToArray());
            config.OutlineTexture = outline;
            config.RegionTexture = new Texture2D(32, 32);
            config.Size = new Vector2Int(32, 32);
            return config;
        }

        /// <summary>The PaintCraft prefab the draw corner instantiates: the canvas with its input controller, and the camera whose raycaster carries the line settings.</summary>
        private static (CanvasController, PenguinPhysicsTargetInputController, PhysicsRaycaster) PaintCraftPrefab()
        {
            var root = new GameObject("PaintCraft");
            root.transform.position = Vector3.left * 2048;
            var canvas = Child(root, "canvas").gameObject;
            var input = canvas.AddComponent<PenguinPhysicsTargetInputController>();
            var camera = Child(root, "camera").gameObject;
            camera.AddComponent<ScreenCameraController>();
            camera.AddComponent<LineConfig>();
            return (canvas.GetComponent<CanvasController>(), input, camera.AddComponent<PhysicsRaycaster>());
        }

        /// <summary>The read corner's load order: narration audio, pages, then subtitles.</summary>
        private static IEnumerator LoadBook(BookView book, BookViewAudio audio, BookViewSubtitles subtitles, AssetBundle bundle, List<BookPage> pages, XmlDocument index)
        {
            yield return audio.Load(bundle, index);
            yield return book.SetPages(pages, 0, 0, 2);
            yield return subtitles.Load(bundle, index);
        }

        /// <summary>The read corner's book view: BookView, BookPro, narration audio and subtitles on one object, pages made from the page prefab.</summary>
        private static (BookView, BookViewAudio, BookViewSubtitles, TextMeshProUGUI) BookViewWithNarration()
        {
            var root = new GameObject("BookView", typeof(RectTransform));
            root.SetActive(false);
            var container = Child(root, "container").gameObject.AddComponent<RectTransform>();
            var bookPro = Child(root, "book").gameObject.AddComponent<BookPro>();
            var pagePrefab = EngineHost.CreatePrefab("page", typeof(RectTransform), typeof(Image), typeof(BookPage)).GetComponent<BookPage>();
            Wire(pagePrefab, ("img", pagePrefab.GetComponent<Image>()));
            var book = root.AddComponent<BookView>();
            Wire(book, ("bookContainer", container), ("bookPro", bookPro), ("bookPagePrefab", pagePrefab), ("graphicRaycaster", root.AddComponent<GraphicRaycaster>()));
            var audio = root.AddComponent<BookViewAudio>();
            var playButton = Child(root, "play").gameObject;
            Wire(playButton.AddComponent<UiItem>(), ("target", playButton.GetComponent<RectTransform>()));
            Wire(audio, ("bookViewComponent", book), ("btnPausePlay", playButton.AddComponent<Button>()), ("icoPausePlay", Child(root, "icon").gameObject.AddComponent<Image>()),
                ("audioSource", root.AddComponent<AudioSource>()));
            var subtitles = root.AddComponent<BookViewSubtitles>();
            var subtitleContainer = Child(root, "subtitle").gameObject.AddComponent<RectTransform>();
            var label = Child(subtitleContainer.gameObject, "label").gameObject.AddComponent<TextMeshProUGUI>();
            Wire(subtitles, ("bookViewComponent", book), ("audioComponent", audio), ("subtitleContainer", subtitleContainer), ("lblSubtitle", label));
            root.SetActive(true);
            return (book, audio, subtitles, label);
        }

        /// <summary>The theatre stage prefab: recorder and player share the stage's Animation and its "objects", "audio" and "weather effects" children.</summary>
        private static TheatreStage TheatreStagePrefab()
        {
            var root = new GameObject("TheatreStage");
            root.SetActive(false);
            Transform objects = Child(root, "objects"), audio = Child(root, "audio"), weather = Child(root, "weather effects");
            var background = Child(root, "background").gameObject.AddComponent<TheatreBackgroundView>();
            var camera = Child(root, "camera").gameObject.AddComponent<TheatreCamera>();
            camera.tag = "MainCamera";
            var countdown = Child(root, "countdown").gameObject.AddComponent<SpriteRenderer>();
            var stage = root.AddComponent<TheatreStage>();
            var recorder = root.AddComponent<TheatreRecorder>();
            var player = root.AddComponent<TheatrePlayer>();
            Wire(recorder, ("theatreStage", stage), ("anim", root.GetComponent<Animation>()), ("countdownCircleImage", countdown),
                ("countdownText", Child(root, "countdownText").gameObject.AddComponent<TextMeshPro>()),
                ("slateTop", Child(root, "slateTop")), ("slateBottom", Child(root, "slateBottom")));
            Wire(player, ("theatreStage", stage), ("anim", root.GetComponent<Animation>()), ("audioSource", root.AddComponent<AudioSource>()));
            Wire(stage, ("backgroundRenderer", background), ("recorder", recorder), ("recordables", objects), ("recordablesAudio", audio),
                ("player", player), ("playables", objects), ("playablesAudio", audio), ("theatreCamera", camera), ("weatherEffects", weather));
            root.SetActive(true);
            return stage;
        }

        private static Transform Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child.transform;
        }

        /// <summary>A corner's bundle of the served product pingo-snow-en-us: its folder on the content server, zipped (by the app's zip library) as the download holds it.</summary>
        private AssetBundle ServedCorner(string corner)
        {
            string bundle = Path.Combine(DataFolder, corner + "-" + Guid.NewGuid().ToString("N") + ".bundle");
            Assert.Equal(1, lzip.compressDir(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "products", "pingo-snow-en-us", corner), 0, bundle));
            return AssetBundle.LoadFromFile(bundle);
        }

        private static IEnumerator Then(IEnumerator routine, Action done)
        {
            yield return routine;
            done();
        }
    }
}
