/*
 * Plays each game type through its own classes and checks its rules: only the right moves complete
 * a round, wrong moves are undone, and hints, feedback and failure reports appear as the player
 * sees them. Every test goes through Play. Play builds the game screen in BuildView, creates the
 * game over an asset bundle, and runs Setup as a coroutine on the GameScene. It then calls
 * StartAssignment and waits until the first round is dealt. The first tests use small inline XML
 * and a bundle of one-byte entries from Bundle; the served product's tests read the game corner
 * through PlayServed. Input comes from Tap and Drag between RunFor and RunUntil steps, and
 * failures collects every OnGameFailed message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Xml;
using JalvaNor.Penguin.Scenes.Games;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.Scenes.Games.MemoryRacer;
using JalvaNor.Penguin.Scenes.Games.SpotDifferences;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Platypus.Util;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.App
{
    /// <summary>
    /// The games' rules, each game built as GameView.Load builds it (Load itself also needs the view controller and its
    /// loading view): a GameView with its UI wired as its prefab would be, the GameScene it creates, the game XML and
    /// an asset bundle of blank images, or the served product's game XML and game corner. Input goes to the pieces
    /// through the EventSystems handlers, as the event system sends it to the object under the pointer.
    /// </summary>
    public class GameRulesTests : AppTestBase
    {
        /// <summary>
        /// Set by BuildView for each test; the game, the hint and the feedback are all reached
        /// through this view.
        /// </summary>
        private GameView view;
        private GameScene scene;
        /// <summary>
        /// Kept so the memory test can read how far the round progress has eased.
        /// </summary>
        private RectTransform progressBar;
        /// <summary>
        /// Filled through OnGameFailed; tests that expect a clean game assert it stays empty.
        /// </summary>
        private readonly List<string> failures = new List<string>();

        public GameRulesTests()
        {
            // At 0.05 seconds a frame, RunFor(1.5f) steps at least 30 frames.
            EngineHost.FixedDeltaTime = 0.05f;
        }

        [Fact]
        public void MemoryPairsFoundStayOpenAndTheLastPairCompletesTheRound()
        {
            // Defaults of 2 rounds and 4 cards over two images give two pairs on the board.
            MemoryGame game = PlayMemory();
            List<GameObject> cards = GameObject.Find("Group").GetComponent<CMGroup>().Items;
            // Each card is named after its image, which lets the test find both cards of a pair.
            Assert.Equal(new[] { "a", "a", "b", "b" }, cards.Select(c => c.name).OrderBy(n => n));

            foreach (string pair in new[] { "a", "b" })
            {
                GameObject[] two = cards.Where(c => c.name == pair).ToArray();
                Tap(two[0]);
                Tap(two[1]);
                // Time for both cards to turn and for the pair to be judged before the state is
                // checked.
                RunFor(1.5f);
                Assert.All(two, c => Assert.True(c.GetComponent<CMSwapCard>().IsFront));
                Assert.All(two, c => Assert.False(c.GetComponent<CMInteractable>().Interactable));
            }

            // The second pair found completes round 0, so CurrentRound moves to 1.
            RunUntil(() => game.CurrentRound == 1);
            RunFor(1.5f);
            // One of two rounds is done, so the bar's anchorMax.x heads for 0.5; the lower bound
            // leaves room for an ease that has not quite arrived.
            Assert.InRange(progressBar.anchorMax.x, 0.45f, 0.5f); // the bar eases towards 1 of 2 rounds
            Assert.Empty(failures);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AMemoryMismatchTurnsBothCardsBackAndAThirdCardCannotBeOpenedMeanwhile()
        {
            PlayMemory();
            List<GameObject> cards = GameObject.Find("Group").GetComponent<CMGroup>().Items;
            // a and b form a mismatch; third is the other "a" card, tapped while two cards are
            // already open.
            GameObject a = cards.First(c => c.name == "a"), b = cards.First(c => c.name == "b"), third = cards.Last(c => c.name == "a");

            Tap(a);
            Tap(b);
            Tap(third);
            RunFor(0.5f);
            Assert.True(a.GetComponent<CMSwapCard>().IsFront);
            Assert.True(b.GetComponent<CMSwapCard>().IsFront);
            Assert.False(third.GetComponent<CMSwapCard>().IsFront);

            // By now the mismatched cards have turned back, every card is tappable again, and the
            // hint button has reappeared.
            RunFor(2.5f);
            Assert.All(cards, c => Assert.False(c.GetComponent<CMSwapCard>().IsFront));
            Assert.All(cards, c => Assert.True(c.GetComponent<CMInteractable>().Interactable));
            Assert.True(HintVisible());
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void FinishingTheLastRoundShowsTheFeedbackAndDealsANewAssignment()
        {
            // With one round per assignment, completing that round finishes the assignment.
            MemoryGame game = PlayMemory(rounds: 1);
            List<GameObject> cards = GameObject.Find("Group").GetComponent<CMGroup>().Items;
            // Read by reflection from the view's field; its Visible flag marks the feedback
            // screen.
            var feedback = (UiItem)Field(view, "feedbackView");

            // The groups are taken into a list before any taps, so the taps cannot change what is
            // being iterated.
            foreach (IGrouping<string, GameObject> pair in cards.GroupBy(c => c.name).ToList())
            {
                Tap(pair.First());
                Tap(pair.Last());
                RunFor(1.5f);
            }
            RunUntil(() => feedback.Visible);
            // The feedback shows while the finished assignment is still the current one.
            Assert.Equal(0, game.CurrentAssignment);

            // Only after the feedback does the next assignment come; it hides the feedback and
            // deals four face-down cards again.
            RunUntil(() => game.CurrentAssignment == 1);
            Assert.False(feedback.Visible);
            RunUntil(HintVisible);
            Assert.Equal(4, cards.Count);
            Assert.All(cards, c => Assert.False(c.GetComponent<CMSwapCard>().IsFront));
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AHintTappedWhileTheSecondCardTurnsUpLetsThatTurnCountAndTheRoundGoOn()
        {
            MemoryGame game = PlayMemory();
            List<GameObject> cards = GameObject.Find("Group").GetComponent<CMGroup>().Items;
            GameObject[] a = cards.Where(c => c.name == "a").ToArray(), b = cards.Where(c => c.name == "b").ToArray();

            // Tapping the first card and waiting half a second lets its turn finish before the
            // second tap.
            Tap(a[0]);
            RunFor(0.5f);
            Tap(a[1]);
            RunUntil(() => a[1].GetComponent<CMSwapCard>().IsFront); // half way through its turn
            // The hint is tapped through its Button, whose onClick calls GameView.HintTapped as
            // wired in BuildView.
            Tap(((UiItem)Field(view, "hintButton")).gameObject);
            RunFor(2);
            // If the interrupted turn still counted as a found pair, this second pair finishes the
            // round and RunUntil returns.
            Tap(b[0]);
            Tap(b[1]);
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void APictureMatchedWhileTheHintDarkensTheOtherLeavesTheRoundOpenUntilThatOneIsMatched()
        {
            MatchShadowsGame game = PlayMatchShadows();
            GameObject hint = ((UiItem)Field(view, "hintButton")).gameObject;
            Tap(hint); // takes away the shadow that no picture has
            RunFor(2);
            Tap(hint); // darkens one of the pictures
            // Single requires that the hint darkened exactly one of the two pictures.
            GameObject darkened = Items(game, "imageGroup").Single(p => !p.GetComponent<CMInteractable>().Interactable);
            GameObject other = Items(game, "imageGroup").Single(p => p != darkened);

            // Shadows share their picture's name with "image" replaced by "shadow", so "image_0"
            // finds "shadow_0".
            Drag(other, GameObject.Find(other.name.Replace("image", "shadow")));
            RunFor(3);
            // Three seconds after the other picture is matched, the round must still be open
            // because the darkened one is not matched yet.
            Assert.Equal(0, game.CurrentRound);
            Drag(darkened, GameObject.Find(darkened.name.Replace("image", "shadow")));
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void AGameWithTooFewImagesReportsTheFailureInsteadOfDealing()
        {
            // Six cards need three images but the XML lists two, so dealing fails; Play's default
            // wait also stops once a failure has been reported.
            PlayMemory(cards: 6);

            Assert.Contains("Game needs more images than are provided", failures);
            // After the failure nothing has been dealt into the card group.
            Assert.Empty(GameObject.Find("Group").GetComponent<CMGroup>().Items);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void APictureDroppedOnItsShadowTakesItsPlaceAndTheLastMatchCompletesTheRound()
        {
            MatchShadowsGame game = PlayMatchShadows();

            foreach (string id in new[] { "0", "1" })
            {
                GameObject picture = GameObject.Find("image_" + id), shadow = GameObject.Find("shadow_" + id);
                // The place is read before the drag, because the matched shadow is destroyed.
                Vector3 place = shadow.transform.position;
                Drag(picture, shadow);
                RunFor(1.5f);
                AssertAt(place, picture);
                // A destroyed Unity object converts to false, which is how the shadow's removal is
                // tested.
                Assert.False(shadow, "the matched shadow is gone");
                Assert.False(picture.GetComponent<CMInteractable>().Interactable);
            }

            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(failures);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void APictureDroppedOnAnotherShadowGoesBackAndCanBeDraggedAgain()
        {
            PlayMatchShadows();
            GameObject picture = GameObject.Find("image_0"), shadow = GameObject.Find("shadow_1");
            Vector3 start = picture.transform.position;

            Drag(picture, shadow);
            // Right after the drag the picture still follows the pointer; the way back only plays
            // over the following frames.
            AssertAt(shadow.transform.position, picture); // dragged along with the pointer
            RunFor(1.5f);

            AssertAt(start, picture);
            Assert.True(picture.GetComponent<CMInteractable>().Interactable);
            // The shadow still exists and still takes drops after the wrong picture has left it.
            Assert.True(shadow && shadow.GetComponent<CMDropTarget>().enabled);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TappingTheRightShadowCompletesTheRoundAndAWrongOneDoesNot()
        {
            // Three shadows are drawn from three images; the test takes shadow0 as the right one
            // and shadow2 as a wrong one.
            MatchShadowGame game = Play((v, s, b, x) => new MatchShadowGame(v, s, b, x),
                "<game type='match-shadow' difficulty='1' version='1.0'><settings rounds='2' shadows='3'/>" +
                "<assignment-list><assignment><image-list><image>a.png</image><image>b.png</image><image>c.png</image></image-list></assignment></assignment-list></game>",
                "a.png", "b.png", "c.png");
            GameObject wrong = GameObject.Find("shadow2"), right = GameObject.Find("shadow0");

            Tap(wrong);
            RunFor(3);
            Assert.Equal(0, game.CurrentRound);
            // After a wrong tap the right shadow can still be tapped and the round stays at 0.
            Assert.True(right.GetComponent<CMInteractable>().Interactable);

            Tap(right);
            // Once the right shadow is tapped, the other shadows stop taking taps at once, before
            // the round moves on.
            Assert.False(wrong.GetComponent<CMInteractable>().Interactable);
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void ADifferenceSpottedOnEitherPictureCountsOnceAndTheLastCompletesTheRound()
        {
            // Two areas on a 100 by 100 reference, at 10,10 and 60,60, each 20 by 20; a difference
            // exists once on each picture.
            SpotDifferencesGame game = Play((v, s, b, x) => new SpotDifferencesGame(v, s, b, x),
                "<game type='spot-differences' difficulty='1' version='1.0'><settings rounds='2'/><assignment-list><assignment>" +
                "<correct>left.png</correct><wrong>right.png</wrong><area-list reference-width='100' reference-height='100'>" +
                "<area x='10' y='10' w='20' h='20'/><area x='60' y='60' w='20' h='20'/></area-list></assignment></assignment-list></game>",
                "left.png", "right.png");
            List<GameObject> left = GameObject.Find("leftDifferences").GetComponent<CMGroup>().Items;
            List<GameObject> right = GameObject.Find("rightDifferences").GetComponent<CMGroup>().Items;
            // The progress row gets one slot per area, so two children here.
            Transform checks = GameObject.Find("container").transform;
            Assert.Equal(2, checks.childCount);

            Tap(left[0]);
            RunFor(1.5f);
            // Spotting on the left picture marks the same difference on both pictures, shown by
            // each one's first child being active.
            Assert.True(left[0].transform.GetChild(0).gameObject.activeSelf && right[0].transform.GetChild(0).gameObject.activeSelf);
            // A second tap on the same difference, now on the right picture, must not count again;
            // a tap on the catch zone instead shows the "wrong" mark.
            Tap(right[0]);
            Tap(GameObject.Find("catchZone"));
            Assert.NotNull(GameObject.Find("wrong"));
            RunFor(1.5f);
            // Exactly one slot holds a check after one difference, however many times it was
            // tapped.
            Assert.Equal(1, Enumerable.Range(0, 2).Count(i => checks.GetChild(i).childCount > 0));
            Assert.Equal(0, game.CurrentRound);

            Tap(right[1]);
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(failures);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void APuzzlePieceDroppedOnItsPlaceSettlesThereAndTheLastPieceCompletesTheRound()
        {
            PuzzleGame game = Play((v, s, b, x) => new PuzzleGame(v, s, b, x),
                "<game type='puzzle' difficulty='1' version='1.0'><settings rounds='2' dimensions='2'/>" +
                "<assignment-list><assignment><image-list><image>a.png</image></image-list></assignment></assignment-list></game>",
                "a.png");
            // The puzzle prefab's instance groups the four places the pieces belong to.
            List<GameObject> places = GameObject.Find("puzzle(Clone)").GetComponent<CMGroup>().Items;
            GameObject first = GameObject.Find("piece 0");
            Vector3 start = first.transform.position;

            // Piece 0 dropped on place 1 goes back to its start and leaves the place empty.
            Drag(first, places[1]);
            RunFor(1.5f);
            AssertAt(start, first);
            Assert.Equal(0, places[1].transform.childCount);

            // Piece i belongs on place i; each settles as a child of its place, at its position,
            // and cannot be dragged again.
            for (int i = 0; i < 4; i++)
            {
                GameObject piece = GameObject.Find("piece " + i);
                Drag(piece, places[i]);
                RunFor(1.5f);
                Assert.Same(places[i].transform, piece.transform.parent);
                AssertAt(places[i].transform.position, piece);
                Assert.False(piece.GetComponent<CMInteractable>().Interactable);
            }

            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TwoHalvesOfAPictureDroppedTogetherJoinAndHalvesOfDifferentPicturesDoNot()
        {
            PartsPuzzleGame game = Play((v, s, b, x) => new PartsPuzzleGame(v, s, b, x),
                "<game type='parts-puzzle' difficulty='1' version='1.0'><settings rounds='2' puzzle-count='2'/><assignment-list><assignment><puzzle-list>" +
                "<puzzle><image>a.png</image></puzzle><puzzle direction='vertical'><image>b.png</image></puzzle></puzzle-list></assignment></assignment-list></game>",
                "a.png", "b.png");
            GameObject aOne = GameObject.Find("a one");
            Vector3 start = aOne.transform.position;

            // Half a of picture a dropped onto b's second half must not join and goes back, still
            // draggable.
            Drag(aOne, GameObject.Find("b two").transform.Find("target").gameObject);
            RunFor(1.5f);
            AssertAt(start, aOne);
            Assert.True(aOne.GetComponent<CMInteractable>().Interactable);

            foreach (string picture in new[] { "a", "b" })
            {
                GameObject one = GameObject.Find(picture + " one"), two = GameObject.Find(picture + " two");
                // Matching halves join under a shared parent named "combination".
                Drag(one, two.transform.Find("target").gameObject);
                RunFor(2);
                Assert.Equal("combination", one.transform.parent.name);
                Assert.Same(one.transform.parent, two.transform.parent);
            }

            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        // ---- the served product's games (pingo-snow-en-us): one round of each ----

        [Fact]
        public void TappingTheNumberOfPicturesShownCompletesTheRound()
        {
            // The served count-pictures game; the right button is the one whose stored answer
            // equals the number of pictures on screen.
            CountPicturesGame game = PlayServed((v, s, b, x) => new CountPicturesGame(v, s, b, x), "count-pictures");
            int count = Items(game, "imageGroup").Count;

            Tap(Items(game, "buttonGroup").Single(button => (int)Data(button, "countpictures.answer") == count));
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EachPartDroppedOnItsPlaceInThePictureCompletesTheRound()
        {
            PartOfPictureGame game = PlayServed((v, s, b, x) => new PartOfPictureGame(v, s, b, x), "part-of-picture");
            List<GameObject> places = Items(game, "dropGroup");

            foreach (GameObject part in Items(game, "partGroup").ToList())
            {
                // Each part's drop place is the one carrying the same stored id.
                Drag(part, places.Single(place => Data(place, "partofpicture.id").Equals(Data(part, "partofpicture.id"))));
                RunFor(1.5f);
            }
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TheStoryPicturesLaidInOrderAndCheckedCompleteTheRound()
        {
            StorylineGame game = PlayServed((v, s, b, x) => new StorylineGame(v, s, b, x), "storyline");
            // The check button is read by reflection; it becomes tappable only once every slot is
            // filled.
            var check = (CMInteractable)Field(game, "validateButton");

            foreach (GameObject slot in Items(game, "dropTargetGroup"))
            {
                // Each slot carries its story index, and the tile with that index is dragged onto
                // it.
                Drag(GameObject.Find("tile_" + Data(slot, "storyline.index")), slot);
                RunFor(0.5f);
            }
            RunUntil(() => check.Interactable);
            Tap(check.gameObject);
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EachWordDroppedUnderItsPictureAndCheckedCompletesTheRound()
        {
            MatchWordPictureGame game = PlayServed((v, s, b, x) => new MatchWordPictureGame(v, s, b, x), "match-word-picture");
            var check = (CMInteractable)Field(game, "validationButton");

            foreach (GameObject target in Items(game, "dropTargetGroup"))
            {
                // Each target carries an id, and the drag tile named with that id belongs under
                // it.
                Drag(GameObject.Find("drag tile " + Data(target, "matchwordpicturegame.id")), target);
                RunFor(0.5f);
            }
            RunUntil(() => check.Interactable);
            Tap(check.gameObject);
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void EachPieceDroppedOnItsCellOfTheMatrixCompletesTheRound()
        {
            MatrixGame game = PlayServed((v, s, b, x) => new MatrixGame(v, s, b, x), "matrix");
            List<GameObject> cells = Items(game, "dropGroup");

            foreach (GameObject piece in Items(game, "dragGroup").ToList())
            {
                // Each cell carries the id of the piece that belongs in it.
                Drag(piece, cells.Single(cell => Data(cell, "matrix.piece.id").Equals(Data(piece, "matrix.piece.id"))));
                RunFor(1.5f);
            }
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TappingThePictureThatFillsTheGapInThePatternCompletesTheRound()
        {
            CompletePatternGame game = PlayServed((v, s, b, x) => new CompletePatternGame(v, s, b, x), "complete-pattern");
            // The answer key is read from the game itself, and the answer button with the same
            // image id is tapped.
            var gap = (string)Field(game, "answerKey");

            Tap(Items(game, "answerGroup").Single(answer => (string)Data(answer, "completepattern.image.id") == gap));
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TappingThePictureOfTheSoundHeardCompletesTheRound()
        {
            // The default ready test does not fit this game; it is ready once two picture buttons
            // exist.
            MatchAudioPictureGame game = PlayServed((v, s, b, x) => new MatchAudioPictureGame(v, s, b, x), "match-audio-picture",
                g => Items(g, "buttonGroup").Count == 2);
            RunFor(3); // the sound plays, then the pictures pop in

            // The button whose stored flag is true is the picture of the sound played.
            Tap(Items(game, "buttonGroup").Single(button => (bool)Data(button, "matchaudiopicture.button.correct")));
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void TappingTheCardThatWasShownFirstCompletesTheRound()
        {
            ObjectRecognitionGame game = PlayServed((v, s, b, x) => new ObjectRecognitionGame(v, s, b, x), "object-recognition");

            // The card whose stored flag is true is the card shown first.
            Tap(Items(game, "cardGroup").Single(card => (bool)Data(card, "objectrecognition.correct")));
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(EngineHost.Exceptions);
        }

        [Fact]
        public void RacingPastTheTrackAndTappingThePictureSeenOnItCompletesTheRound()
        {
            MemoryRacerGame game = PlayServed((v, s, b, x) => new MemoryRacerGame(v, s, b, x), "memory-racer");
            // Buttons are named after whether their picture was on the track; the false one is
            // tapped first and must leave the round at 0.
            GameObject seen = GameObject.Find("button True");

            Tap(GameObject.Find("button False"));
            RunFor(1);
            Assert.Equal(0, game.CurrentRound);
            Tap(seen);
            RunUntil(() => game.CurrentRound == 1);
            Assert.Empty(failures);
            Assert.Empty(EngineHost.Exceptions);
        }

        /// <summary>
        /// Two pictures are placed against three shadows, so one shadow has no picture; that is the
        /// shadow the first hint removes.
        /// </summary>
        private MatchShadowsGame PlayMatchShadows() => Play((v, s, b, x) => new MatchShadowsGame(v, s, b, x),
            "<game type='match-shadows' difficulty='1' version='1.0'><settings rounds='2' images='2' shadows='3'/>" +
            "<assignment-list><assignment><image-list><image>a.png</image><image>b.png</image><image>c.png</image></image-list></assignment></assignment-list></game>",
            "a.png", "b.png", "c.png");

        /// <summary>
        /// The card count is set through the XML, so PlayMemory(cards: 6) asks for more images than
        /// the two listed.
        /// </summary>
        private MemoryGame PlayMemory(int rounds = 2, int cards = 4) => Play((v, s, b, x) => new MemoryGame(v, s, b, x),
            $"<game type='memory' difficulty='1' version='1.0'><settings rounds='{rounds}' cards='{cards}'/>" +
            "<assignment-list><assignment><image-list><image>a.png</image><image>b.png</image></image-list></assignment></assignment-list></game>",
            "a.png", "b.png");

        // ---- the game screen, as GameView.Awake and GameView.Load set it up ----

        private T Play<T>(Func<GameView, GameScene, ContentBundle, XmlDocument, T> create, string xml, params string[] images) where T : BaseGame =>
            Play(create, xml, Bundle(images), null);

        /// <summary>Plays the served product's game of this type: its XML from the game corner's index, the corner's files as its bundle.</summary>
        private T PlayServed<T>(Func<GameView, GameScene, ContentBundle, XmlDocument, T> create, string type, Func<T, bool> ready = null) where T : BaseGame
        {
            // The served product's game corner: an index.xml that names each game type's XML file,
            // and the files that XML refers to.
            string corner = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "products", "pingo-snow-en-us", "game");
            var index = new XmlDocument();
            index.Load(Path.Combine(corner, "index.xml"));
            // The matching game element's text is the XML file's path relative to the corner.
            string path = index.SelectSingleNode($"//game[@type='{type}']").InnerText;
            var stream = new MemoryStream();
            // leaveOpen is true, so the stream can still be read after disposing the archive has
            // written its final directory.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (string file in Directory.GetFiles(corner, "*", SearchOption.AllDirectories))
                    zip.CreateEntryFromFile(file, file.Substring(corner.Length + 1).Replace('\\', '/'));
            }
            return Play(create, File.ReadAllText(Path.Combine(corner, path)), AssetBundle.LoadFromMemory(stream.ToArray()), ready);
        }

        /// <summary>Sets the game up and starts its first assignment; ready (by default: the hint shows) tells when its first round is dealt.</summary>
        private T Play<T>(Func<GameView, GameScene, ContentBundle, XmlDocument, T> create, string xml, AssetBundle bundle, Func<T, bool> ready) where T : BaseGame
        {
            BuildView();
            // With XmlResolver set to null, loading the game XML resolves no external resources.
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            T game = create(view, scene, new AssetBundleContentBundle(bundle), doc);
            // The view's currentGame field is set by reflection before Setup runs.
            Wire(view, ("currentGame", game));
            game.OnGameFailed += failures.Add;
            bool setUp = false;
            // Setup is a coroutine, so it runs on the scene's frames and RunUntil steps until it
            // finishes.
            scene.StartCoroutine(SetUp(game, () => setUp = true));
            RunUntil(() => setUp);
            // StartAssignment comes only after Setup is done, in the order Play keeps for every
            // game.
            game.StartAssignment();
            // Without a ready test, a round counts as dealt when the hint shows, or when a failure
            // arrives so that a game that cannot deal does not hang the wait.
            RunUntil(() => ready?.Invoke(game) ?? (HintVisible() || failures.Count > 0));
            return game;
        }

        private static System.Collections.IEnumerator SetUp(BaseGame game, Action done)
        {
            // Yielding the Setup enumerator nests it, so done runs only after Setup finishes.
            yield return game.Setup();
            done();
        }

        private void BuildView()
        {
            // Drag converts positions through Camera.main, which this tagged camera provides.
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();

            GameAssetCollection assets = ScriptableObject.CreateInstance<GameAssetCollection>();
            // Every Sprite field gets a 100 by 100 blank named after the field and every
            // ColorReference field gets white; the lines below fill the fields that need real
            // prefabs.
            foreach (FieldInfo field in typeof(GameAssetCollection).GetFields())
            {
                if (field.FieldType == typeof(Sprite)) field.SetValue(assets, Blank(field.Name));
                else if (field.FieldType == typeof(ColorReference)) field.SetValue(assets, new ColorReference { ConstantValue = Color.white });
            }
            // A particle prefab whose ParticlePlayer is wired to its own ParticleSystem.
            GameObject particles = EngineHost.CreatePrefab("particles", typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(ParticlePlayer));
            assets.PositiveParticlePrefab = particles.GetComponent<ParticlePlayer>();
            Wire(assets.PositiveParticlePrefab, ("particleSystem", particles.GetComponent<ParticleSystem>()));

            assets.CircleParticles = EngineHost.CreatePrefab("circles", typeof(ParticleSystem), typeof(ParticleSystemRenderer)).GetComponent<ParticleSystem>();
            // Digits and letters share one list of four colours.
            assets.DigitColors = assets.LetterColors = new[] { Color.red, Color.green, Color.blue, Color.yellow }.Select(c => new ColorReference { ConstantValue = c }).ToList();
            assets.SpotDifferencesProgressPrefab = ProgressPrefab();
            assets.PuzzleAssets = new PuzzleGame.PuzzleAssets { PuzzlePrefab4 = PuzzlePrefab(), PuzzleMaterial = new Material(Shader.Find("Standard")) };
            assets.AssetCollections = new List<GameExtraAssetCollection> { RacerAssets() };

            GameObject root = new GameObject("GameView", typeof(RectTransform));
            // The root stays inactive until every field is wired, so GameView's Awake runs on the
            // finished setup when it is activated below.
            root.SetActive(false);
            root.AddComponent<GraphicRaycaster>();
            view = root.AddComponent<GameView>();
            // Each UI item is a child whose UiItem targets its own RectTransform and is wired into
            // the view's field of the same name.
            foreach (string item in new[] { "mainUi", "infoButton", "hintButton", "progressIndicator", "feedbackView", "backButton" })
            {
                GameObject child = new GameObject(item, typeof(RectTransform));
                child.transform.SetParent(root.transform);
                UiItem uiItem = child.AddComponent<UiItem>();
                Wire(uiItem, ("target", child.GetComponent<RectTransform>()));
                Wire(view, (item, uiItem));
            }
            ((UiItem)Field(view, "backButton")).gameObject.AddComponent<PenguinButton>();
            // A persistent listener puts HintTapped on the hint Button's onClick, so a tap on the
            // button reaches the view.
            UnityEventTools.AddVoidPersistentListener(((UiItem)Field(view, "hintButton")).gameObject.AddComponent<Button>().onClick, view.HintTapped);
            progressBar = new GameObject("progressBar", typeof(RectTransform)).GetComponent<RectTransform>();
            Wire(view, ("progressBar", progressBar));
            Wire(view, ("hintImage", new GameObject("hintImage", typeof(RectTransform)).AddComponent<Image>()));
            Wire(view, ("hintBackImage", new GameObject("hintBackImage", typeof(RectTransform)).AddComponent<Image>()));
            Wire(view, ("assets", assets));
            root.SetActive(true);
            // The GameScene is found by name; it exists only after the view has been activated.
            scene = GameObject.Find("GameScene").GetComponent<GameScene>();
            // One step lets the screen's start-up run before the game is created.
            EngineHost.Step();
        }

        /// <summary>
        /// The frame count is rounded up, so any fraction of a frame still costs a whole one; 0.5
        /// seconds asks for at least 10 frames.
        /// </summary>
        private static void RunFor(float seconds) => EngineHost.RunFrames((int)Math.Ceiling(seconds / EngineHost.FixedDeltaTime));

        /// <summary>The spot-differences progress row: a UI item holding a container of slots.</summary>
        private static SpotDifferencesProgress ProgressPrefab()
        {
            // The row is a UI item holding a container, with separate empty and check prefabs.
            GameObject prefab = EngineHost.CreatePrefab("progress", typeof(RectTransform), typeof(UiItem), typeof(SpotDifferencesProgress));
            GameObject container = EngineHost.CreatePrefab("container", typeof(RectTransform));
            container.transform.SetParent(prefab.transform);
            SpotDifferencesProgress progress = prefab.GetComponent<SpotDifferencesProgress>();
            Wire(prefab.GetComponent<UiItem>(), ("target", prefab.GetComponent<RectTransform>()));
            Wire(progress, ("ui", prefab.GetComponent<UiItem>()));
            Wire(progress, ("container", container.GetComponent<RectTransform>()));
            Wire(progress, ("emptyPrefab", EngineHost.CreatePrefab("slot", typeof(RectTransform))));
            Wire(progress, ("checkPrefab", EngineHost.CreatePrefab("check", typeof(RectTransform))));
            return progress;
        }

        /// <summary>
        /// The memory racer's prefabs and background: a racer with its body and renderer, a track of clouds and picture
        /// balloons, a progress bar with three hit points, and a background whose rows are clouds.
        /// </summary>
        private static MemoryRacerExtraAssets RacerAssets()
        {
            // Local helpers: Prefab creates a prefab object, and Renderer adds a child prefab
            // carrying one component and returns that component.
            GameObject Prefab(string name, params Type[] components) => EngineHost.CreatePrefab(name, components);
            T Renderer<T>(GameObject parent, string name) where T : Component
            {
                GameObject child = Prefab(name, typeof(T));
                child.transform.SetParent(parent.transform);
                return child.GetComponent<T>();
            }
            GameObject cloud = Prefab("cloud", typeof(SpriteRenderer));
            cloud.GetComponent<SpriteRenderer>().sprite = Blank("cloud");
            // A balloon has a circle and an image renderer as children.
            Balloon balloon = Prefab("balloon", typeof(CircleCollider2D), typeof(Balloon)).GetComponent<Balloon>();
            SpriteRenderer circle = Renderer<SpriteRenderer>(balloon.gameObject, "circle");
            circle.sprite = Blank("circle");
            Wire(balloon, ("circleRenderer", circle), ("imageRenderer", Renderer<SpriteRenderer>(balloon.gameObject, "image")));
            Track track = Prefab("track", typeof(Track)).GetComponent<Track>();
            // The track is given an empty list of heights.
            track.PossibleHeights = new float[0];
            Wire(track, ("cloudPrefab", cloud), ("imagePrefab", balloon));
            // The racer carries its body, animator, renderer and a crash particle child.
            Racer racer = Prefab("racer", typeof(Rigidbody2D), typeof(Animator), typeof(SpriteRenderer), typeof(Racer)).GetComponent<Racer>();
            Wire(racer, ("body", racer.GetComponent<Rigidbody2D>()), ("anim", racer.GetComponent<Animator>()), ("zeppelinRenderer", racer.GetComponent<SpriteRenderer>()),
                ("crashParticles", Renderer<ParticleSystem>(racer.gameObject, "crash")));
            MemoryRacerProgressBar progress = Prefab("race progress", typeof(RectTransform), typeof(UiItem), typeof(MemoryRacerProgressBar)).GetComponent<MemoryRacerProgressBar>();
            Wire(progress.GetComponent<UiItem>(), ("target", progress.GetComponent<RectTransform>()));
            Wire(progress, ("uiItem", progress.GetComponent<UiItem>()), ("progressBar", Renderer<RectTransform>(progress.gameObject, "bar")),
                ("hitPoints", Enumerable.Range(0, 3).Select(i => Renderer<Image>(progress.gameObject, "hit point " + i)).ToList()));
            Background background = Prefab("race background", typeof(Background)).GetComponent<Background>();
            Wire(background, ("clouds", new List<GameObject> { cloud }));
            // One background asset whose close, mid and far rows all use the cloud prefab with
            // default row settings.
            var rows = (MemoryRacerBackground)EngineHost.CreateAsset(typeof(MemoryRacerBackground), asset => Wire(asset,
                ("backgroundAudio", ""), ("closeItems", new List<GameObject> { cloud }), ("midItems", new List<GameObject> { cloud }), ("farItems", new List<GameObject> { cloud }),
                ("closeConfig", new MemoryRacerBackground.RowConfig()), ("midConfig", new MemoryRacerBackground.RowConfig()), ("farConfig", new MemoryRacerBackground.RowConfig())));
            MemoryRacerExtraAssets assets = ScriptableObject.CreateInstance<MemoryRacerExtraAssets>();
            assets.Background = background;
            Wire(assets, ("racer", racer), ("track", track), ("progressBar", progress), ("backgrounds", new List<MemoryRacerBackground> { rows }));
            return assets;
        }

        /// <summary>A 2 by 2 puzzle: square pieces, each a collider with its mesh as a child, in a grouped zone.</summary>
        private static GameObject PuzzlePrefab()
        {
            // The zone is two by two units, to hold four pieces.
            GameObject prefab = EngineHost.CreatePrefab("puzzle", typeof(CMGroup), typeof(CMZone));
            Wire(prefab.GetComponent<CMZone>(), ("size", new Vector2(2, 2)));
            for (int i = 0; i < 4; i++)
            {
                GameObject piece = EngineHost.CreatePrefab("piece " + i, typeof(BoxCollider2D));
                piece.transform.SetParent(prefab.transform);
                // Pieces are centred on the zone: piece 0 at -0.5,-0.5, piece 1 at 0.5,-0.5, piece
                // 2 at -0.5,0.5 and piece 3 at 0.5,0.5.
                piece.transform.localPosition = new Vector3(i % 2 - 0.5f, i / 2 - 0.5f);
                GameObject mesh = EngineHost.CreatePrefab("mesh", typeof(MeshFilter), typeof(MeshRenderer));
                mesh.transform.SetParent(piece.transform, false);
                // Each mesh has unit bounds, one piece per unit cell.
                mesh.GetComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
            }
            return prefab;
        }

        /// <summary>
        /// Reads a game's group field by name through reflection and returns its items.
        /// </summary>
        private static List<GameObject> Items(BaseGame game, string group) => ((CMGroup)Field(game, group)).Items;

        /// <summary>
        /// Reads what the game stored on a piece under a key, used above to find the right answer
        /// or place.
        /// </summary>
        private static object Data(GameObject piece, string key) => piece.GetComponent<CMData>().GetData(key);

        /// <summary>
        /// The hint button's visibility serves as the sign that a round is dealt and waiting for
        /// input.
        /// </summary>
        private bool HintVisible() => ((UiItem)Field(view, "hintButton")).Visible;

        /// <summary>An asset bundle holding one blank image per path.</summary>
        private static AssetBundle Bundle(string[] paths)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                // Each path becomes one zip entry holding a single byte, so the bundle has an
                // entry for every image the XML names.
                foreach (string path in paths) using (Stream entry = zip.CreateEntry(path).Open()) entry.WriteByte(0);
            }
            return AssetBundle.LoadFromMemory(stream.ToArray());
        }

        private static Sprite Blank(string name)
        {
            // Every blank is a 100 by 100 texture with its pivot at the centre.
            Sprite sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }

        // ---- input, as the event system sends it to the object under the pointer ----

        /// <summary>Presses on the piece, moves the pointer onto the target and releases it there.</summary>
        private static void Drag(GameObject piece, GameObject target)
        {
            Camera camera = Camera.main;
            // The pointer's screen position is also written to Input.mousePosition, so code that
            // reads the mouse sees the same point.
            var data = new PointerEventData(null) { pointerDrag = piece, position = Input.mousePosition = camera.WorldToScreenPoint(piece.transform.position) };
            ExecuteEvents.Execute(piece, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.Execute(piece, data, ExecuteEvents.beginDragHandler);
            // A step after beginning the drag lets frame-driven follow-up run before the pointer
            // moves.
            EngineHost.Step();
            data.position = Input.mousePosition = camera.WorldToScreenPoint(target.transform.position);
            ExecuteEvents.Execute(piece, data, ExecuteEvents.dragHandler);
            // Another step while the pointer is over the target, so the piece is there when it is
            // released.
            EngineHost.Step();
            // Release, drop on the target and end of drag come in this order, and the drop goes to
            // the target rather than to the piece.
            ExecuteEvents.Execute(piece, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.Execute(target, data, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(piece, data, ExecuteEvents.endDragHandler);
        }

        /// <summary>Where a piece is on the board; its depth follows the drawing order and is left out.</summary>
        private static void AssertAt(Vector2 expected, GameObject piece) =>
            Assert.True(Vector2.Distance(expected, piece.transform.position) < 0.001f, $"{piece.name} at {piece.transform.position}, expected {expected}");

        /// <summary>
        /// Reads a public or non-public instance field by name, for parts that the view and the
        /// games do not expose.
        /// </summary>
        private static object Field(object target, string field) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
    }
}
