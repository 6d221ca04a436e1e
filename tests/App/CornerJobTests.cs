using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.Corners;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using JalvaNor.Penguin.Scenes.Corners.GameCorner;
using JalvaNor.Penguin.Scenes.Corners.GameMyGames;
using JalvaNor.Penguin.Scenes.Corners.MovieCorner;
using JalvaNor.Penguin.Scenes.Corners.NarrationCorner;
using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner;
using JalvaNor.Penguin.Scenes.Games;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Landing;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection;
using JalvaNor.Penguin.Scenes.General.Parental;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Scenes.Startup.NotificationsView;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Utils;
using PaintCraft.Controllers;
using PaintCraft.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using LocalisableTextMeshProUGUI = JalvaNor.Platypus.Localisation.LocalisableTextMeshProUGUI;

namespace Program.Tests.App
{
    /// <summary>
    /// The corners' jobs from the start: the demo user logs in, the product pingo-ijs-nl-be gets the try's own activation
    /// (the content server refuses every licence), is opened from its catalog item and downloaded from the server, and each
    /// corner is opened by the product page's own button and used by its controls. Then the rules of some corner parts,
    /// run through the app's own components as a scene or prefab holds them.
    /// </summary>
    public class CornerJobTests : AppViewFixture
    {
        private const string ProductKey = "pingo-ijs-nl-be";

        public CornerJobTests()
        {
            EngineHost.FixedDeltaTime = 0.05f;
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
        public void TheReadCornerTurnsItsPagesToTheEndAndBackToTheCoverAndNarratesEachWithItsOwnSubtitles()
        {
            ReadCornerView read = OpenCorner<ReadCornerView>(DownloadedProductPage(), "btnRead");
            BookView book = Field<BookView>(read, "bookViewComponent");
            AudioSource narration = Field<BookViewAudio>(read, "audioComponent").Source;
            TextMeshProUGUI subtitle = Field<TextMeshProUGUI>(Field<BookViewSubtitles>(read, "subtitleComponent"), "lblSubtitle");
            Click(read.btnShowSettings);
            Toggle(Field<UIPenguinToggleAnchor>(read, "anchorAutoNarrate").GetPrefabObject<PenguinToggle>());
            Toggle(Field<UIPenguinToggleAnchor>(read, "anchorDisplaySubtitles").GetPrefabObject<PenguinToggle>());
            Click(Field<Button>(read, "btnCloseSettings"));

            RunUntil(() => narration.isPlaying && subtitle.text == "Pingo op het ijs");
            Assert.Equal(0, book.BookPro.CurrentPaper);
            Tap(Field<ClickZone>(read, "rightArrowClickZone"));
            RunUntil(() => book.BookPro.CurrentPaper == 1);
            RunUntil(() => narration.isPlaying && subtitle.text == "Pingo staat op het ijs.");
            RunUntil(() => subtitle.text == "Hij glijdt en valt.");
            RunUntil(() => !narration.isPlaying);
            Tap(Field<ClickZone>(read, "rightArrowClickZone"));
            RunUntil(() => book.BookPro.CurrentPaper == 2);
            RunUntil(() => narration.isPlaying && subtitle.text == "Hij lacht en probeert opnieuw.");
            RunUntil(() => !narration.isPlaying);
            Tap(Field<ClickZone>(read, "replayArrowClickZone")); // the last page offers to start again
            RunUntil(() => book.BookPro.CurrentPaper == 0);
            RunUntil(() => narration.isPlaying && subtitle.text == "Pingo op het ijs");
            RunUntil(() => !narration.isPlaying);
            Assert.Equal("Pingo op het ijs", subtitle.text); // the cover's text alone
        }

        [Fact]
        public void TheNarrationCornerSpeaksATappedWordWithHelpReadsAloudSpreadBySpreadInNarrateModeAndNothingInDoItYourselfMode()
        {
            NarrationCornerView narration = OpenCorner<NarrationCornerView>(DownloadedProductPage(), "btnNarration");
            BookViewAudio audio = Field<BookViewAudio>(narration, "audioComponent");
            AudioSource voice = audio.Source;
            Color highlight = Field<Color>(Field<BookViewText>(narration, "textComponent"), "highlightColor");
            ClickableWord Word(string text) => UnityEngine.Object.FindObjectsOfType<ClickableWord>().Single(w => w.Label.text == text);
            void TapOnceShown(string button) // the corner takes taps again once a panel has come up
            {
                RunUntil(() => narration.GraphicRaycaster.enabled);
                Click(Field<Button>(narration, button));
            }

            TapOnceShown("diyWithHelpButton");
            ClickableWord word = Word("staat");
            RunUntil(() => narration.GraphicRaycaster.enabled && word.ClickZone.Interactable); // the shown word is a tap target
            Assert.False(voice.isPlaying);
            ((IPointerClickHandler)word).OnPointerClick(new PointerEventData(EventSystem.current));
            RunUntil(() => voice.isPlaying && voice.clip.name == "slow" && word.Label.color == highlight);
            RunUntil(() => !voice.isPlaying);
            Assert.InRange(voice.time, 0.12f, 0.3f); // the tapped word's own stretch of the slow narration

            TapOnceShown("btnReturnToSetupView");
            TapOnceShown("narrateButton");
            RunUntil(() => narration.GraphicRaycaster.enabled);
            Click(audio.ButtonPausePlay);
            if (BookViewSettings.IsPaused) Click(audio.ButtonPausePlay); // the button toggles the app-wide pause, which starts off unpaused
            RunUntil(() => voice.isPlaying && voice.clip.name == "normal" && Word("staat").Label.color == highlight);
            Assert.Equal(NarrationCornerView.ReadMode.Narrate, narration.CurrentReadMode);
            // Once the spread is read, the book turns by itself; play reads on from the next spread.
            BookPro book = Field<BookView>(narration, "bookViewComponent").BookPro;
            RunUntil(() => book.CurrentPaper == 2 && book.interactable && BookViewSettings.IsPaused);
            Click(audio.ButtonPausePlay);
            RunUntil(() => voice.isPlaying && Word("lacht").Label.color == highlight);
            TapOnceShown("btnShowSettings"); // the settings pause the reading; closed again, it reads on
            RunUntil(() => !voice.isPlaying);
            TapOnceShown("btnCloseSettings");
            RunUntil(() => voice.isPlaying);

            TapOnceShown("btnReturnToSetupView");
            TapOnceShown("diyWithHelpButton");
            word = Word("probeert");
            RunUntil(() => narration.GraphicRaycaster.enabled && word.ClickZone.Interactable);
            ((IPointerClickHandler)word).OnPointerClick(new PointerEventData(EventSystem.current));
            RunUntil(() => voice.isPlaying && voice.clip.name == "slow" && word.Label.color == highlight);

            TapOnceShown("btnReturnToSetupView");
            TapOnceShown("diyButton");
            RunUntil(() => narration.GraphicRaycaster.enabled && !word.ClickZone.Interactable); // no word is a tap target
            Assert.Equal(NarrationCornerView.ReadMode.DIY, narration.CurrentReadMode);
            ((IPointerClickHandler)word).OnPointerClick(new PointerEventData(EventSystem.current));
            Wait(0.1f);
            Assert.False(voice.isPlaying);
        }

        [Fact]
        public void TheDrawCornerPaintsALineInThePickedColourOnTheChosenPlateSavesItAndShowsItAgainAfterANewStart()
        {
            DrawCornerView draw = OpenCorner<DrawCornerView>(DownloadedProductPage(), "btnDraw");
            var input = Find<PenguinPhysicsTargetInputController>();
            var canvas = input.GetComponent<CanvasController>();
            Colorplate second = ChoosePlate(draw, 1);
            Assert.Same(second.PageConfig, canvas.PageConfig);
            BrushColorToggle colour = Field<RectTransform>(draw, "colorToggleContainer").GetComponentsInChildren<BrushColorToggle>().Last();
            Toggle(colour.Toggle);
            Color picked = Field<BrushColors>(colour, "currentColors").PaintColor;
            Assert.Equal(picked, input.GetComponent<LineConfig>().color.Color);

            Color32[] page = canvas.ExportResultImage().GetPixels32();
            DrawLine(input);
            var plate = (PenguinPageConfig)canvas.PageConfig;
            RunUntil(() => plate.UserTexturePath.Exists && plate.IconSavePath.Exists);
            Color32[] drawing = canvas.ExportResultImage().GetPixels32();
            Assert.NotEqual(page[4 * 8 + 4], drawing[4 * 8 + 4]);

            draw = OpenCorner<DrawCornerView>(DownloadedProductPage(), "btnDraw");
            Assert.NotEqual(drawing, Find<CanvasController>().ExportResultImage().GetPixels32());
            Assert.Equal("pingo-ijs-plate-2", ChoosePlate(draw, 1).PageConfig.UniqueId);
            Assert.Equal(drawing, Find<CanvasController>().ExportResultImage().GetPixels32());
        }

        /// <summary>Taps the thumbnail of the given colouring plate, once the thumbnails have popped in; the plate.</summary>
        private static Colorplate ChoosePlate(DrawCornerView draw, int index)
        {
            ColorplateThumbnailToggle thumbnail = null;
            RunUntil(() => (thumbnail = Field<RectTransform>(draw, "colorplateThumbnailContainer").GetComponentsInChildren<ColorplateThumbnailToggle>().ElementAtOrDefault(index)) != null);
            Toggle(thumbnail.GetComponent<Toggle>());
            return thumbnail.Colorplate;
        }

        /// <summary>A stroke across the middle of the page, as the event system hands it to the canvas's input.</summary>
        private static void DrawLine(PenguinPhysicsTargetInputController input)
        {
            // The stand-in casts no rays: the event system's hit comes through the raycaster that sees the input's collider.
            var raycaster = input.GetComponent<PhysicsRaycaster>();
            var pointer = new PointerEventData(EventSystem.current) { pointerId = 0, pointerEnter = input.transform.Find("collider").gameObject };
            foreach (int x in new[] { -3, -1, 1, 3 })
            {
                pointer.pointerCurrentRaycast = new RaycastResult { module = raycaster, worldPosition = input.transform.position + new Vector3(x, 0, 0) };
                if (x == -3) input.OnBeginDrag(pointer);
                else if (x == 3) input.OnEndDrag(pointer);
                else input.OnDrag(pointer);
            }
        }

        [Fact]
        public void TheGameCornerLoadsEachGameOfBothDifficultiesOneIsPlayedARoundAnotherToItsEndAndMyGamesListsThemAll()
        {
            GameCornerView corner = OpenCorner<GameCornerView>(DownloadedProductPage(), "btnGame");
            Click(Field<PenguinButton>(GameButtons(corner).Single(b => b.name == "game button match-image-sound"), "penguinButton"));
            PlayARound(Opened<GameView>(g => g.IsInitialized)).OnBackPressed();
            corner = Opened<GameCornerView>(c => c.IsInitialized);
            var loaded = new List<string>();
            foreach (bool hard in new[] { false, true })
            {
                if (hard) Toggle(Field<Toggle>(corner, "difficultyToggle"));
                RunUntil(() => GameButtons(corner).Count == 8 && !loaded.Contains(GameButtons(corner)[0].name.Replace("game button ", "")));
                for (int i = 0; i < 8; i++)
                {
                    PenguinImageButton button = GameButtons(corner)[i];
                    string type = button.name.Replace("game button ", "");
                    loaded.Add(type);
                    Click(Field<PenguinButton>(button, "penguinButton"));
                    GameView game = Opened<GameView>(g => g.IsInitialized);
                    Assert.Equal("games/" + type + ".xml", game.ViewData.GetMeta<string>(GameView.ARG_XML_PATH_KEY));
                    Assert.NotNull(Field<object>(game, "currentGame"));
                    if (type == "match-audio-picture") PlayToTheEnd(game);
                    game.OnBackPressed();
                    corner = Opened<GameCornerView>(c => c.IsInitialized);
                }
            }
            Assert.Equal(16, loaded.Distinct().Count());

            // My games is where a game started from the difficulty choice returns to; the view controller opens it as then.
            ViewController.Instance.OpenView<MyGamesView>();
            MyGamesView myGames = Opened<MyGamesView>(v => v.IsInitialized);
            Assert.Equal(16, Field<GridLayoutGroup>(myGames, "grid").transform.childCount);
        }

        private static List<PenguinImageButton> GameButtons(GameCornerView corner) =>
            Field<GameObject>(corner, "gameTypeContainer").GetComponentsInChildren<PenguinImageButton>().ToList();

        /// <summary>The picture that starts with the sound heard is tapped, as the event system sends a tap to the piece under the pointer.</summary>
        private static GameView PlayARound(GameView game)
        {
            var played = (BaseGame)Field<object>(game, "currentGame");
            RunUntil(() => Field<UiItem>(game, "hintButton").Visible); // the pictures have popped in
            GameObject answer = GameObject.Find("answer_p");
            var tap = new PointerEventData(EventSystem.current) { pointerCurrentRaycast = new RaycastResult { worldPosition = answer.transform.position } };
            ExecuteEvents.Execute(answer, tap, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(answer, tap, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(answer, tap, ExecuteEvents.pointerClickHandler);
            RunUntil(() => played.CurrentRound == 1);
            return game;
        }

        /// <summary>Each round, once its pictures have popped in, the picture that goes with the sound is tapped; the game's assignment ends after its last round.</summary>
        private static void PlayToTheEnd(GameView game)
        {
            var played = (BaseGame)Field<object>(game, "currentGame");
            while (played.CurrentAssignment == 0)
            {
                int round = played.CurrentRound;
                GameObject answer = null;
                RunUntil(() => (answer = GameObject.FindObjectsOfType<CMInteractable>().Select(i => i.gameObject)
                    .FirstOrDefault(o => o.name.EndsWith(" - True") && o.transform.localScale == Vector3.zero)) != null); // about to pop in
                Vector3 last = Vector3.zero;
                RunUntil(() => { Vector3 now = answer.transform.localScale; bool settled = now == last && now != Vector3.zero; last = now; return settled; });
                var tap = new PointerEventData(EventSystem.current) { pointerCurrentRaycast = new RaycastResult { worldPosition = answer.transform.position } };
                ExecuteEvents.Execute(answer, tap, ExecuteEvents.pointerDownHandler);
                ExecuteEvents.Execute(answer, tap, ExecuteEvents.pointerUpHandler);
                ExecuteEvents.Execute(answer, tap, ExecuteEvents.pointerClickHandler);
                RunUntil(() => played.CurrentRound != round || played.CurrentAssignment > 0);
            }
        }

        [Fact]
        public void TheHeartOfACollectedBookMakesItAFavouriteThatTheFavouritesTabShowsAndTakesItOffAgain()
        {
            Click(Field<Button>(DownloadedProductPage(), "btnClose"));
            CatalogView catalog = Opened<CatalogView>();
            var shelf = Field<CatalogCollectionFilter>(catalog, "collectionFilter");
            CatalogItemControl collected = null;
            RunUntil(() => (collected = shelf.Controls.FirstOrDefault(c => Shown(c)?.ProductKey == ProductKey && Field<Button>(c, "favoriteButton").isActiveAndEnabled)) != null);
            WapitiCatalogItem book = Shown(collected);

            Click(Field<Button>(collected, "favoriteButton"));
            Assert.True(AppController.Instance.Favorites.IsFavorite(book));
            shelf.FilterTapped("favorite"); // the favourites tab, as the shelf's tab buttons call it
            RunUntil(() => shelf.Controls.Any(c => Shown(c) == book && c.UiItem.Visible));

            Click(Field<Button>(shelf.Controls.First(c => Shown(c) == book), "favoriteButton"));
            Assert.False(AppController.Instance.Favorites.IsFavorite(book));
        }

        [Fact]
        public void TheMovieCornerPlaysInItsLanguageAndShowsTheSubtitlesOnceTurnedOn()
        {
            MovieCornerView movie = OpenCorner<MovieCornerView>(DownloadedProductPage(), "btnWatch");
            VideoPlayer player = Field<VideoPlayer>(movie, "videoPlayer");
            TextMeshProUGUI subtitle = Field<TextMeshProUGUI>(movie, "lblSubtitle");
            Click(Field<Button>(movie, "btnShowSettings"));
            Assert.False(player.isPlaying);
            PenguinToggle language = Assert.Single(Field<RectTransform>(movie, "languageTogglesContainer").GetComponentsInChildren<PenguinToggle>());
            Assert.Equal(("NL", true), (language.Label.text, language.isOn));
            Assert.True(Assert.Single(Field<RectTransform>(movie, "subtitleLanguageTogglesContainer").GetComponentsInChildren<PenguinToggle>()).isOn);
            Toggle(Field<UIPenguinToggleAnchor>(movie, "anchorDisplaySubtitles").GetPrefabObject<PenguinToggle>());
            Click(Field<Button>(movie, "btnCloseSettings"));

            RunUntil(() => player.isPlaying && subtitle.text == "Pingo staat op het ijs.");
            Assert.True(Field<RectTransform>(movie, "subtitleContainer").gameObject.activeSelf);
            RunUntil(() => subtitle.text == "Hij leert schaatsen.");
            RunUntil(() => !player.isPlaying);
        }

        [Fact]
        public void TheTheatreRecordsAShowPlaysItBackListsItAndDeletesIt()
        {
            TheatreCornerView corner = OpenCorner<TheatreCornerView>(DownloadedProductPage(), "btnTheater");
            Click(corner, "btnCreate");
            TheatreRecordingView recording = Opened<TheatreRecordingView>(v => v.IsInitialized);
            TheatreStage stage = Find<TheatreStage>();
            RunUntil(() => Field<TheatreObjectSelector>(recording, "draggableCharacterContainer").isActiveAndEnabled);
            Toggle(Field<RectTransform>(recording, "theatreBackgroundToggleContainer").GetComponentsInChildren<Toggle>().First(t => !t.isOn));
            var character = Field<TheatreObjectSelector>(recording, "draggableCharacterContainer").GetComponentsInChildren<DraggableObjectUIItem>().First();
            ((IPointerClickHandler)character).OnPointerClick(new PointerEventData(EventSystem.current));
            Transform prop = Assert.Single(stage.Recordables.Cast<Transform>());
            TheatreSaveFile saved = null;
            stage.Recorder.OnRecordingSaved += file => saved = file;
            PenguinButton record = Field<PenguinButton>(Field<TheatreRecordButton>(recording, "theatreRecordButton"), "button");

            Click(record);
            RunUntil(() => stage.Recorder.RecordingState == TheatreRecorder.State.Recording);
            for (int frame = 0; frame <= 20; frame++)
            {
                prop.position = new Vector3(frame * 0.1f, 1f, 0f);
                EngineHost.Step();
            }
            Click(record);
            RunUntil(() => saved != null);
            Assert.Contains("backgrounds/igloo.png", saved.JsonData);

            Click(Field<Button>(recording, "playRecordingButton"));
            TheatrePlayerView player = Opened<TheatrePlayerView>(v => v.IsInitialized);
            Transform played = Field<TheatreStage>(player, "theatreStage").Playables.Find(prop.name);
            RunUntil(() => played.localPosition.x > 1.5f);
            player.OnBackPressed();

            corner = Opened<TheatreCornerView>(v => v.IsInitialized);
            MoviePreviewUIItem listed = Assert.Single(corner.GetComponentsInChildren<MoviePreviewUIItem>());
            Assert.Equal(saved.SaveId, listed.File.SaveId);
            Click(Field<Button>(listed, "deleteButton"));
            RunUntil(() => Find<PopupView>() != null && Find<PopupView>().IsInitialized);
            Click(Find<PopupView>(), "buttonAnchorRight");
            RunUntil(() => corner.GetComponentsInChildren<MoviePreviewUIItem>().Length == 0);
            Assert.Empty(TheatreSaveFiles.GetTheatreSaveFiles());
        }

        /// <summary>
        /// From the start: logged in, the product has the try's own activation, its catalog item is tapped, and on its
        /// product page the download is tapped (or, once downloaded, the page shows its corners at once).
        /// </summary>
        private BackFlipView DownloadedProductPage()
        {
            EngineHost.FixedDeltaTime = 0; // the start and the server's answers run in real time
            StartApp();
            View start = Opened<View>(v => v is LandingView || v is CatalogView || v is NotificationsView && v.IsInitialized);
            if (start is NotificationsView) // a new start of the logged-in user shows the messages first
            {
                EngineHost.RunFrames(2);
                Click(Find<LastCard>(), "anchorBtnPrimary");
            }
            else if (!(start is CatalogView)) LogInAsDemo();
            CatalogView catalog = Opened<CatalogView>(v => v.IsInitialized);
            CatalogItemControl item = null;
            RunUntil(() => (item = catalog.GetComponentsInChildren<CatalogItemControl>().FirstOrDefault(c => Shown(c)?.ProductKey == ProductKey && c.UiItem.Visible)) != null);
            SetTheTrysActivation(Shown(item));
            Click(Field<Button>(item, "coverButton"));
            BackFlipView page = Opened<BackFlipView>();
            if (Shown(item).Bundle == null) Click(page, "btnDownloadAnchor");
            RunUntil(() => Shown(item).Bundle != null && Field<UiItemBase>(page, "cornerPanel").gameObject.activeInHierarchy, 30);
            EngineHost.FixedDeltaTime = 0.05f;
            return page;
        }

        private static WapitiCatalogItem Shown(CatalogItemControl control) => Field<object>(control, "currentCatalogItem") as WapitiCatalogItem;

        /// <summary>
        /// The try's own activation of the shown product: the user's activation list as the server's list_activations
        /// answer would hold it (a current demo licence for the catalog's product), loaded as the manager loads that answer,
        /// and the item's activation reloaded as the product page reloads it after a borrow.
        /// </summary>
        private static void SetTheTrysActivation(WapitiCatalogItem item)
        {
            XNamespace ns = "urn:jalvanor:content-server";
            XElement product = XDocument.Parse(StorageManager.Instance.LoadCatalogCache()).Descendants(ns + "product").First(p => (string)p.Element(ns + "key") == item.ProductKey);
            var answer = new XElement(ns + "list-activations-result",
                new XElement(ns + "activation-list", new XElement(ns + "activation", new XAttribute("id", "activation-try"),
                    new XElement(ns + "current", "true"), new XElement(ns + "timestamp", DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'")),
                    new XElement(ns + "license-ref", new XAttribute("ref", "license-try")), new XElement(ns + "product-ref", new XAttribute("ref", (string)product.Attribute("id"))),
                    new XElement(ns + "user-ref", new XAttribute("ref", "user-try")))),
                new XElement(ns + "license-list", new XElement(ns + "license", new XAttribute("id", "license-try"), new XElement(ns + "key", "try"), new XElement(ns + "revision", "1"),
                    new XElement(ns + "meta", new XElement(ns + "meta-property", new XAttribute("name", "license_type"), "demo")))),
                new XElement(ns + "product-list", product),
                new XElement(ns + "user-list", new XElement(ns + "user", new XAttribute("id", "user-try"), new XElement(ns + "key", UserManager.Instance.CurrentUser.Key))));
            typeof(ActivationsManager).GetMethod("LoadActivationsUserXml", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ActivationsManager.Instance, new object[] { answer.ToString() });
            item.Activation = ActivationsManager.Instance.GetMostValuedActivationByProductKey(item.ProductKey);
        }

        /// <summary>Taps the product page's corner button; the corner once it has loaded.</summary>
        private static T OpenCorner<T>(BackFlipView page, string button) where T : View
        {
            Click(Field<Button>(page, button));
            return Opened<T>(v => v.IsInitialized);
        }

        private static void Tap(ClickZone zone)
        {
            Assert.True(zone.isActiveAndEnabled, zone.name + " can be tapped");
            zone.OnPointerClick(new PointerEventData(EventSystem.current));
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
