/*
 * Loads a game corner's asset bundle, reads its index.xml into a Games model, and builds one
 * button per game type for the chosen difficulty; clicking a button opens a GameView. Load runs as
 * a coroutine: it shows the loader, waits for the base bundle load, parses the index, picks the
 * easy and hard difficulty values, and fades the content in once the loader stops animating. The
 * chosen difficulty lives in currentDifficulty and is also written to ViewData meta under
 * ARG_DIFFICULTY, so a later Load restores it. When the index lists exactly two difficulties a
 * toggle switches between them; with any other non-zero count, the four-button group replaces the
 * toggle.
 */
using System;
using System.Collections;
using System.Xml;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Corners.Shared;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Colors;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Scenes.Corners.GameCorner.Scripts;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Managers;
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.Corners.GameCorner {
    public class GameCornerView : AssetBundleView {
        public const string ARG_DIFFICULTY = "gamecornerview.difficulty";

        [SerializeField] private CornerLoader loader;
        [SerializeField] private UiItemBase content;

        [SerializeField] private GameObject gameTypeContainer;
        [SerializeField] private UiItemBase gameTypeAnimation;

        [Header("Difficulty select debug")]
        [SerializeField] private GameObject debugDifficultyGroup;
        [SerializeField] private UIPenguinTextButtonAnchor btn1Anchor;
        [SerializeField] private UIPenguinTextButtonAnchor btn2Anchor;
        [SerializeField] private UIPenguinTextButtonAnchor btn3Anchor;
        [SerializeField] private UIPenguinTextButtonAnchor btn4Anchor;

        [Header("Difficulty select regular")]
        [SerializeField] private GameObject regularDifficultyGroup;
        [SerializeField] private Toggle difficultyToggle;
        [SerializeField] private PenguinColorSetter difficultyColor;
        [SerializeField] private ColorReference easyColor;
        [SerializeField] private ColorReference hardColor;

        [SerializeField] private PenguinImageButton gameButtonPrefab;
        [SerializeField] private GameButtonCollection gameButtonCollection;

        private Model.Bundle.Games games;
        private int currentDifficulty;
        /// <summary>
        /// Overwritten in Load from the bundle's difficulty list. With exactly two entries these
        /// become the first and second entry; with another non-zero count only easyDifficulty
        /// becomes 1. A null or empty list leaves -2 and -1.
        /// </summary>
        private int easyDifficulty = -2;
        private int hardDifficulty = -1;
        
        
        #region UIView

        /// <summary>
        /// Back is ignored while the loader is shown or animating, so the view cannot close
        /// mid-load. Setting unloadAssetBundle here also undoes the false that ShowGameView sets
        /// when a game shares this bundle.
        /// </summary>
        public override void OnBackPressed() {
            if (loader.Visible || loader.Animating) {
                return;
            }

            unloadAssetBundle = true;
            base.OnBackPressed();
        }

        /// <summary>
        /// Both start hidden with no animation, so Load can fade the loader in and later swap it
        /// for the content.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            loader.SetInstantVisibility(false);
            content.SetInstantVisibility(false);
        }

        protected override void Start() {
            base.Start();
            // Hidden by default; Load shows this group again when the index does not list exactly
            // two difficulties.
            debugDifficultyGroup.SetActive(false);

            //// debug code
            btn1Anchor.GetPrefabObject().SetOnClick(() => SetDifficulty(1, true));
            btn2Anchor.GetPrefabObject().SetOnClick(() => SetDifficulty(2, true));
            btn3Anchor.GetPrefabObject().SetOnClick(() => SetDifficulty(3, true));
            btn4Anchor.GetPrefabObject().SetOnClick(() => SetDifficulty(4, true));

            //// regular code
            regularDifficultyGroup.SetActive(true);
            difficultyToggle.onValueChanged.AddListener(ToggleDifficulty);
        }

        /// <summary>
        /// Records the difficulty and disables whichever of the four buttons matches it, so the
        /// current level cannot be picked again. It also syncs the toggle and colour, then rebuilds
        /// the game buttons, either after a hide animation (show true) or at once (show false).
        /// </summary>
        private void SetDifficulty(int diff, bool show) {
            currentDifficulty = diff;
            btn1Anchor.GetPrefabObject().IsEnabled = diff != 1;
            btn2Anchor.GetPrefabObject().IsEnabled = diff != 2;
            btn3Anchor.GetPrefabObject().IsEnabled = diff != 3;
            btn4Anchor.GetPrefabObject().IsEnabled = diff != 4;

            // Setting isOn raises onValueChanged. Without detaching first, ToggleDifficulty would
            // run again and flip the difficulty straight back.
            difficultyToggle.onValueChanged.RemoveListener(ToggleDifficulty);
            difficultyToggle.isOn = currentDifficulty == hardDifficulty;
            difficultyColor.SetColorReference(currentDifficulty == hardDifficulty ? hardColor : easyColor);
            difficultyToggle.onValueChanged.AddListener(ToggleDifficulty);

            // The old buttons fade out first, and the list is rebuilt only in OnHideComplete. The
            // raycaster is off in between, so taps cannot reach buttons that are about to be
            // destroyed. The handler unsubscribes itself, so it runs once per change.
            if (show) {
                Action populate = null;
                populate = () => {
                    gameTypeAnimation.OnHideComplete -= populate;
                    PopulateGameTypeSelect(diff, true);
                    GraphicsRaycaster.enabled = true;
                };
                gameTypeAnimation.OnHideComplete += populate;
                gameTypeAnimation.SetVisibility(false);
                GraphicsRaycaster.enabled = false;
            } else {
                PopulateGameTypeSelect(diff, false);
            }

            // Stored in view meta so that Load picks this difficulty again through ARG_DIFFICULTY
            // instead of falling back to easy.
            ViewData.SetMeta(ARG_DIFFICULTY, currentDifficulty);
        }

        /// <summary>
        /// Ignores the toggle's value and flips between the stored levels; for example, with easy
        /// 3, hard 4 and current 3, it sets 4.
        /// </summary>
        private void ToggleDifficulty(bool useless) {
            SetDifficulty(currentDifficulty == hardDifficulty ? easyDifficulty : hardDifficulty, true);
        }

        // for some reason this button keeps firing the method more than once, so we need this extra check
        public void SetDifficultyEasy() {
            // Acts only from hard, so repeated calls while easy is already set do nothing.
            if (currentDifficulty == hardDifficulty) {
                ToggleDifficulty(false);
            }
        }

        // for some reason this button keeps firing the method more than once, so we need this extra check
        public void SetDifficultyHard() {
            // Acts only from easy, so repeated calls while hard is already set do nothing.
            if (currentDifficulty == easyDifficulty) {
                ToggleDifficulty(false);
            }
        }

        protected override IEnumerator Load() {
            content.SetInstantVisibility(false);
            // Falls back to CornerLoader.Data.Invalid when the opener passed no
            // "cornerloader.data" meta.
            loader.Setup(ViewData.GetMeta("cornerloader.data", CornerLoader.Data.Invalid));
            ShowLoadingState(true);

            // The base load must finish first, because assetBundle is read right after.
            yield return base.Load();

            AssetBundleRequest request = assetBundle.LoadAssetAsync<TextAsset>("index.xml");
            yield return request;

            // C# forbids a yield inside a try that has a catch, so only the synchronous parsing
            // sits here. On failure the dialog is shown and the coroutine ends with the loader
            // still visible.
            try {
                TextAsset indexFile = request.asset as TextAsset;
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(indexFile.text);

                games = new Model.Bundle.Games();
                games.Load(doc.DocumentElement);

                var diffs = games.GetDifficultyList();
                // Example: a list of [3, 4] gives easy 3 and hard 4 with the toggle; a list of [1,
                // 2, 3] switches to the four buttons with easy set to 1.
                if (diffs != null && diffs.Count > 0) {
                    if (diffs.Count == 2) {
                        easyDifficulty = diffs[0];
                        hardDifficulty = diffs[1];
                    } else {
                        debugDifficultyGroup.SetActive(true);
                        regularDifficultyGroup.SetActive(false);
                        easyDifficulty = 1;
                    }
                }

                // A difficulty saved in meta wins over easyDifficulty. The show flag is false
                // because there is no old button list to fade out yet.
                int diff = ViewData.GetMeta(ARG_DIFFICULTY, easyDifficulty);
                SetDifficulty(diff, false);
            } catch (Exception e) {
                AppController.Instance.ShowExceptionDialog(e);
                yield break;
            }
            
            // Waits for the loader's show animation to finish before swapping it for the content.
            yield return new WaitWhile(() => loader.Animating);

            content.SetInstantVisibility(false);
            ShowLoadingState(false);
            AudioManager.Instance.PlayAudio(Sounds.Instance.GameStartAnimationOverview, 0.0f);
            content.SetVisibility(true);

            yield return new WaitWhile(() => loader.Animating);
        }
        #endregion

        #region Internal methods

        private void PopulateGameTypeSelect(int difficulty, bool show) {
            // Destroy takes effect at the end of the frame, so childCount stays the same while
            // this loop runs and every old child is reached.
            for (int i = 0; i < gameTypeContainer.transform.childCount; i++) {
                Destroy(gameTypeContainer.transform.GetChild(i).gameObject);
            }

            foreach (string gameType in games.GetGameTypes(difficulty)) {
                PenguinImageButton btn = Instantiate(gameButtonPrefab);
                btn.name = "game button " + gameType;
                // SetParent keeps the world transform by default, which can change the scale under
                // the container; the next line resets it.
                btn.transform.SetParent(gameTypeContainer.transform);
                btn.transform.localScale = Vector3.one;

                // Unknown game types get the collection's default data, so each button still gets
                // an image and colour.
                GameButtonData gameData = gameButtonCollection.FindButtonData(gameType);
                btn.SetImage(gameData.Image);
                // The foreach variable is fresh on each pass, so each closure opens its own game
                // type.
                btn.SetOnClick(() => ShowGameView(difficulty, gameType, gameData.GameColor));
            }

            if (show) {
                gameTypeAnimation.SetVisibility(true);
            }
        }

        /// <summary>
        /// A game with its own AssetBundlePath is handed over by URI. Otherwise the game lives in
        /// this bundle, so unloadAssetBundle is cleared to keep it loaded for the GameView. The XML
        /// path and the background colour are passed as "#RRGGBB".
        /// </summary>
        private void ShowGameView(int difficulty, string gameType, Color backgroundColor) {
            Game game = games.GetGame(difficulty, gameType);

            if (game != null) {
                ViewData gameData = new ViewData();

                if (game.AssetBundlePath != null) {
                    gameData.AssetBundleUri = game.AssetBundlePath;
                } else {
                    unloadAssetBundle = false;
                    gameData.AssetBundle = assetBundle;
                    gameData.Metadata.Add("gameview.xml.path", game.XmlPath);
                    gameData.Metadata.Add("gameview.bg.color", "#" + ColorUtility.ToHtmlStringRGB(backgroundColor));
                }

                ViewController.Instance.OpenView<GameView>(gameData);
            } else {
                PLog.Warning($"[GameCornerView] No game found for difficulty '{difficulty}' and type '{gameType}'");
            }
        }


        /// <summary>
        /// The loading state is nothing more than the loader's visibility.
        /// </summary>
        protected override void ShowLoadingState(bool loading) {
            loader.SetVisibility(loading);
        }

        #endregion
    }
}
