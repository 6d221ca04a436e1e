/*
 * Lets the player pick a difficulty for one game type across all owned bundles, then loads a
 * random matching bundle and opens its GameView. Load reads the game type and colour from view
 * meta, collects owned catalog items whose bundle holds that type, and gathers the union of their
 * difficulties. More than two difficulties shows an age panel first, where PickYoung or PickOld
 * narrows the list. PickEasy and PickHard then take the lowest or highest remaining value.
 * StartGame loads the bundle's index.xml, looks up the game, and puts a MyGamesView entry into the
 * history before opening the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Scenes.Corners.GameMyGames;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.GameDifficultySelect {
    public class GameDifficultySelectView : SimpleView {

        public const string ARG_GAME_TYPE = "game.difficulty.select.type";
        public const string ARG_GAME_COLOR = "game.difficulty.select.color";

        [SerializeField] private UiItemBase panelAge;
        [SerializeField] private UiItemBase panelDifficulty;

        private List<int> possibleDifficulties;
        private string gameType;
        private Color gameColor;

        private List<Bundle> gameBundles;


        /// <summary>
        /// Both panels start hidden and out of the view's show sequence; ShowAge and ShowDifficulty
        /// later choose which one joins it.
        /// </summary>
        protected override void Awake() {
            base.Awake();

            panelDifficulty.SetInstantVisibility(false);
            panelDifficulty.IgnoreInSequence = true;

            panelAge.SetInstantVisibility(false);
            panelAge.IgnoreInSequence = true;
        }

        public override void OnBackPressed() {
            base.OnBackPressed();
        }

        protected override IEnumerator Load() {
            yield return base.Load();

            // Defaults to "NONE" and grey when the opener gave no meta.
            gameType = ViewData.GetMeta(ARG_GAME_TYPE, "NONE");
            gameColor = ViewData.GetMeta(ARG_GAME_COLOR, Color.gray);

            possibleDifficulties = new List<int>();
            // The filter collects the union of difficulties from every matching bundle while it
            // runs: those at which the bundle holds the game type.
            List<WapitiCatalogItem> items = CatalogManager.Instance.GetMyCollectionCatalogItems(
                catalogItem => {
                    // Items with no bundle or no activation are left out and add no difficulties.
                    if (catalogItem.Bundle == null || catalogItem.Activation == null) {
                        return false;
                    }

                    // Example: a bundle with difficulties 1, 2 and 3 that holds the game type only
                    // at 2 and 3 gives [2, 3].
                    List<int> diffs = catalogItem.Bundle.Content.GetDifficulties().FindAll(diff => catalogItem.Bundle.Content.GetGameTypes(diff).Contains(gameType));

                    if (diffs.Count <= 0) {
                        return false;
                    }

                    foreach (int diff in diffs) {
                        if (!possibleDifficulties.Contains(diff)) {
                            possibleDifficulties.Add(diff);
                        }
                    }

                    return true;
                }, b => b
            );

            // Only the bundles of items that passed the filter remain, so StartGame chooses among
            // bundles that hold this game type.
            gameBundles = new List<Bundle>();
            foreach (var item in items) {
                if (item.Bundle != null) {
                    gameBundles.Add(item.Bundle);
                }
            }


            // The list is sorted ascending. No entries closes the view, more than two asks for age
            // first, and one or two goes straight to easy and hard. For example, [1, 2, 3, 4]
            // shows the age panel and [2, 3] shows the difficulty panel.
            possibleDifficulties.Sort();
            if (possibleDifficulties.Count <= 0) {
                PLog.Warning("[GameDifficultySelectView] no possible difficulties found, how is this even opened?");
                InTransition = false;
                Close();
            } else if (possibleDifficulties.Count > 2) {
                ShowAge();
            } else {
                ShowDifficulty();
            }
        }

        /// <summary>
        /// Drops 3 and 4; for example, [1, 2, 3, 4] becomes [1, 2].
        /// </summary>
        public void PickYoung() {
            if (possibleDifficulties.Contains(3)) {
                possibleDifficulties.Remove(3);
            }

            if (possibleDifficulties.Contains(4)) {
                possibleDifficulties.Remove(4);
            }

            ShowDifficulty();
        }

        /// <summary>
        /// Drops 1 and 2; for example, [1, 2, 3, 4] becomes [3, 4].
        /// </summary>
        public void PickOld() {
            if (possibleDifficulties.Contains(1)) {
                possibleDifficulties.Remove(1);
            }

            if (possibleDifficulties.Contains(2)) {
                possibleDifficulties.Remove(2);
            }

            ShowDifficulty();
        }

        /// <summary>
        /// Takes the lowest value left; with a single entry, easy and hard pick the same
        /// difficulty.
        /// </summary>
        public void PickEasy() {
            possibleDifficulties.Sort();
            int diffEasy = possibleDifficulties[0];
            
            StartCoroutine(StartGame(diffEasy));
        }

        /// <summary>
        /// Takes the highest value left.
        /// </summary>
        public void PickHard() {
            possibleDifficulties.Sort();
            int diffEasy = possibleDifficulties[possibleDifficulties.Count - 1];
            
            StartCoroutine(StartGame(diffEasy));
        }

        private IEnumerator StartGame(int difficulty) {
            // Filters by difficulty only. If no bundle has that difficulty, the warning is logged
            // and all game bundles are used instead.
            List<Bundle> selectedBundles = gameBundles.FindAll(b => b.Content.GetDifficulties().Contains(difficulty));
            if (selectedBundles.Count <= 0) {
                PLog.Warning($"No valid bundles found for game {gameType} and difficulty {difficulty}");
                selectedBundles = gameBundles;
            }

            Bundle bundle = selectedBundles.GetRandom();

            ViewData gameData = new ViewData {
                UnloadAssetBundleWhenClosed = true
            };

            // Loads the game corner part of the chosen bundle; the coroutine waits for it before
            // reading index.xml.
            AssetLoader loader = AssetManager.LoadAssetBundle(bundle.GetCornerAssetBundlePath(CornerType.Game));
            yield return loader.LoadAsset();

            AssetBundle gameBundle = loader.Result.Result as AssetBundle;
            AssetBundleRequest indexRequest = gameBundle.LoadAssetAsync<TextAsset>("index.xml");
            yield return indexRequest;

            TextAsset indexFile = indexRequest.asset as TextAsset;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(indexFile.text);
            Model.Bundle.Games games = new Model.Bundle.Games();
            games.Load(doc);

            Game game = games.GetGame(difficulty, gameType);
            gameData.AssetBundle = gameBundle;
            gameData.Metadata.Add("gameview.xml.path", game.XmlPath);
            // The colour is passed as "#RRGGBB", the same key and format that GameCornerView uses.
            gameData.Metadata.Add("gameview.bg.color", "#" + ColorUtility.ToHtmlStringRGB(gameColor));
            gameData.UnloadAssetBundleWhenClosed = true;
            
            PLog.Info("GameDifficultySelectView", ViewController.Instance.ViewHistory.Peek().ViewType.ToString(), "StartGame");
            // When this view was not opened from MyGamesView, a MyGamesView entry is put at the
            // front of a copy of the history, and the copy replaces the history before the game
            // opens.
            if (ViewController.Instance.ViewHistory.Peek().ViewType != typeof(MyGamesView)) {
                List<ViewController.HistoryEntry> history = new List<ViewController.HistoryEntry>(ViewController.Instance.ViewHistory);
                history.Insert(0, new ViewController.HistoryEntry(typeof(MyGamesView), null));
                ViewController.Instance.SetHistory(history);
            }
            
            ViewController.Instance.OpenView<GameView>(gameData);
        }
        
        /// <summary>
        /// Only the visible panel takes part in the sequence; the other is hidden and ignored.
        /// </summary>
        private void ShowAge() {
            panelAge.SetVisibility(true);
            panelAge.IgnoreInSequence = false;

            panelDifficulty.SetVisibility(false);
            panelDifficulty.IgnoreInSequence = true;
        }

        private void ShowDifficulty() {
            panelAge.SetVisibility(false);
            panelAge.IgnoreInSequence = true;

            panelDifficulty.SetVisibility(true);
            panelDifficulty.IgnoreInSequence = false;
        }
        
    }
}
