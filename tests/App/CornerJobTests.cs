using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Scenes.Corners;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using JalvaNor.Penguin.Scenes.Corners.GameCorner;
using JalvaNor.Penguin.Scenes.Corners.GameDifficultySelect;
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
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection;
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
    /// corner is opened by the product page's own button and used by its controls.
    /// </summary>
    public class CornerJobTests : AppViewFixture
    {
        private const string ProductKey = "pingo-ijs-nl-be";

        public CornerJobTests()
        {
            EngineHost.FixedDeltaTime = 0.05f;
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
        public void TheDrawCornerPaintsALineInThePickedColourOnTheChosenPlateSavesItSizesASecondBrushAndShowsThePaintingAgainAfterANewStart()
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

            // A tap on the second brush chooses it and shows the size picker, whose first size draws at a quarter of its fourth;
            // once the picker has hidden, a tap on the chosen brush shows it again.
            var brushes = Field<List<BrushToggle>>(draw, "brushes");
            BrushToggle brush = brushes[1];
            var sizes = Field<SizeSelect>(draw, "sizeSelect");
            var line = input.GetComponent<LineConfig>();
            Tap(brush.gameObject);
            Assert.True(brush.GetComponent<Toggle>().isOn && !brushes[0].GetComponent<Toggle>().isOn && sizes.IsVisible);
            Assert.True(colour.Toggle.isOn); // the brush shares the first one's swatch, so the picked colour stays marked
            Assert.Same(brush.Brush, line.brush);
            List<Image> images = Field<List<Image>>(sizes, "scaleImages");
            Click(images[3].GetComponent<Button>());
            Assert.Equal(1f, line.scale);
            Click(images[0].GetComponent<Button>());
            Assert.Equal(0.25f, line.scale);
            RunUntil(() => !sizes.IsVisible);
            Tap(brush.gameObject);
            Assert.True(sizes.IsVisible);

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
            PlayARound(HintAndInfo(Opened<GameView>(g => g.IsInitialized))).OnBackPressed();
            corner = Opened<GameCornerView>(c => c.IsInitialized);
            // The buttons beside the toggle: hard shows the hard games, a second tap on it changes nothing, easy the easy ones.
            Button Difficulty(string button) => Field<GameObject>(corner, "regularDifficultyGroup").transform.Find(button).GetComponent<Button>();
            string[] easy = GameButtons(corner).Select(b => b.name).ToArray();
            Click(Difficulty("hardButton"));
            RunUntil(() => GameButtons(corner).Count == 8 && !easy.Contains(GameButtons(corner)[0].name));
            PenguinImageButton hardGame = GameButtons(corner)[0];
            Click(Difficulty("hardButton"));
            Wait(0.5f);
            Assert.Same(hardGame, GameButtons(corner)[0]);
            Click(Difficulty("easyButton"));
            RunUntil(() => GameButtons(corner).Select(b => b.name).SequenceEqual(easy));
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

            // My collection's games tab: a game's tile opens the choice of difficulty, whose hard starts that game (the served
            // memory game has one difficulty); backing out of it returns to My games, which lists every game type, each opening the choice again.
            corner.OnBackPressed();
            Click(Field<Button>(Opened<BackFlipView>(), "btnClose"));
            var shelf = Field<CatalogCollectionFilter>(Opened<CatalogView>(), "collectionFilter");
            Click(Tab(shelf, "game"));
            CatalogItemControl memory = null;
            RunUntil(() => (memory = shelf.Controls.FirstOrDefault(c => (Field<object>(c, "currentCatalogItem") as GameCatalogItem)?.GameType == "memory" && c.UiItem.Visible)) != null);
            Click(Field<Button>(memory, "coverButton"));
            Click(Field<UiItemBase>(Opened<GameDifficultySelectView>(), "panelDifficulty").GetComponentsInChildren<Button>()[1]);
            GameView played = Opened<GameView>(g => g.IsInitialized);
            Assert.Equal("games/memory.xml", played.ViewData.GetMeta<string>(GameView.ARG_XML_PATH_KEY));
            RunUntil(() => Field<UiItem>(played, "hintButton").Visible); // dealt
            played.OnBackPressed();
            MyGamesView myGames = Opened<MyGamesView>(v => v.IsInitialized);
            Assert.Equal(16, Field<GridLayoutGroup>(myGames, "grid").transform.childCount);
            Click(Field<PenguinButton>(myGames.GetComponentInChildren<PenguinImageButton>(), "penguinButton"));
            Opened<GameDifficultySelectView>();
        }

        /// <summary>The tab of the my-collection shelf that shows the named filter.</summary>
        private static Button Tab(CatalogCollectionFilter shelf, string filter) =>
            Field<Button>(shelf.GetComponentsInChildren<FilterButton>().Single(tab => tab.Filter == filter), "button");

        private static List<PenguinImageButton> GameButtons(GameCornerView corner) =>
            Field<GameObject>(corner, "gameTypeContainer").GetComponentsInChildren<PenguinImageButton>().ToList();

        /// <summary>The game's hint button runs its hint; its info button plays the info clip and is off until the clip has played.</summary>
        private static GameView HintAndInfo(GameView game)
        {
            Button hint = Field<UiItem>(game, "hintButton").GetComponent<Button>(), info = Field<UiItem>(game, "infoButton").GetComponent<Button>();
            RunUntil(() => hint.isActiveAndEnabled);
            Click(hint);
            Assert.Same(Field<Sprite>(game, "hintSpriteActive"), Field<Image>(game, "hintImage").sprite);
            RunUntil(() => hint.IsInteractable()); // once the hint has played
            Click(info);
            Assert.True(!info.IsInteractable() && UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name == "info"));
            RunUntil(() => info.IsInteractable());
            return game;
        }

        /// <summary>The picture that starts with the sound heard is tapped, as the event system sends a tap to the piece under the pointer.</summary>
        private static GameView PlayARound(GameView game)
        {
            var played = (BaseGame)Field<object>(game, "currentGame");
            RunUntil(() => Field<UiItem>(game, "hintButton").Visible); // the pictures have popped in
            GameObject answer = GameObject.Find("answer_p");
            Tap(answer);
            RunUntil(() => played.CurrentRound == 1);
            return game;
        }

        /// <summary>
        /// Each round, once its pictures have popped in, the picture that goes with the sound is tapped; after the last round
        /// a tap on the feedback ends it before its two seconds, and the game's assignment ends.
        /// </summary>
        private static void PlayToTheEnd(GameView game)
        {
            var played = (BaseGame)Field<object>(game, "currentGame");
            while (played.CurrentRound < played.RoundCount)
            {
                int round = played.CurrentRound;
                GameObject answer = null;
                RunUntil(() => (answer = GameObject.FindObjectsOfType<CMInteractable>().Select(i => i.gameObject)
                    .FirstOrDefault(o => o.name.EndsWith(" - True") && o.transform.localScale == Vector3.zero)) != null); // about to pop in
                Vector3 last = Vector3.zero;
                RunUntil(() => { Vector3 now = answer.transform.localScale; bool settled = now == last && now != Vector3.zero; last = now; return settled; });
                Tap(answer);
                RunUntil(() => played.CurrentRound != round);
            }
            var feedback = Field<UiItemBase>(game, "feedbackView");
            RunUntil(() => feedback.Visible && !feedback.Animating);
            float tapped = Time.time;
            Click(feedback.GetComponent<Button>());
            RunUntil(() => played.CurrentAssignment > 0);
            Assert.InRange(Time.time - tapped, 0f, 1.5f);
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
            Click(Tab(shelf, "favorite"));
            RunUntil(() => shelf.Controls.Any(c => Shown(c) == book && c.UiItem.Visible));

            Click(Field<Button>(shelf.Controls.First(c => Shown(c) == book), "favoriteButton"));
            Assert.False(AppController.Instance.Favorites.IsFavorite(book));
        }

        [Fact]
        public void TheMovieCornerPlaysInItsLanguageShowsTheSubtitlesOnceTurnedOnPausesAndPlaysOnAtItsToggleAndShowsOrHidesItsControlsAtATapOnTheFilm()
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
            // A tap on the play/pause pauses the film at its time with its controls shown, a second one plays on;
            // a tap on the film hides the controls, another shows them.
            GameObject playPause = Field<Toggle>(movie, "togglePausePlay").gameObject;
            var controls = Field<UiItemBase>(movie, "pnlControls");
            Tap(playPause);
            double paused = player.time;
            Wait(0.3f);
            Assert.Equal((false, paused, true), (player.isPlaying, player.time, controls.Visible));
            Tap(playPause);
            Assert.True(player.isPlaying);
            Button film = Field<RawImage>(movie, "videoRenderView").GetComponent<Button>();
            Click(film);
            RunUntil(() => !controls.Visible);
            Click(film);
            Assert.True(controls.Visible);
            RunUntil(() => subtitle.text == "Hij leert schaatsen.");
            RunUntil(() => !player.isPlaying);
        }

        [Fact]
        public void TheTheatreRecordsAShowPlaysItBackPausedAndPlayedOnListsItAndDeletesIt()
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
            TheatreStage shown = Field<TheatreStage>(player, "theatreStage");
            Transform played = shown.Playables.Find(prop.name);
            // A tap on the stage shows the controls, whose play/pause pauses the show where it is and plays it on to its end.
            var controls = Field<UiItemBase>(player, "pnlControls");
            RunUntil(() => played.localPosition.x > 0.5f && !controls.Visible);
            Click(player.transform.Find("stage").GetComponent<Button>());
            Assert.True(controls.Visible);
            Button playPause = controls.transform.Find("btnPlayPause").GetComponent<Button>();
            Click(playPause);
            float x = played.localPosition.x;
            Wait(0.3f);
            Assert.Equal((false, x), (shown.Player.isPlaying, played.localPosition.x));
            Click(playPause);
            Assert.True(shown.Player.isPlaying && played.localPosition.x > x); // on from where it was
            RunUntil(() => Field<UiItemBase>(player, "pnlOverlay").Visible); // at its end, the replay
            player.OnBackPressed();

            corner = Opened<TheatreCornerView>(v => v.IsInitialized);
            MoviePreviewUIItem listed = Assert.Single(corner.GetComponentsInChildren<MoviePreviewUIItem>());
            Assert.Equal(saved.SaveId, listed.File.SaveId);
            Click(Field<Button>(listed, "deleteButton"));
            Click(Popup(), "buttonAnchorRight");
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
    }
}
