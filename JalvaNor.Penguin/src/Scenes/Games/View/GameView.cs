/*
 * Hosts one mini-game inside an asset-bundle view. Awake creates the GameScene root with a tiled
 * backdrop and hides all UI. Load then reads the game's XML from the bundle at the path given in
 * the view metadata, builds the matching BaseGame from the root's type attribute, runs its Setup
 * coroutine, sets the camera color, shows the UI and starts the assignment. While the view is
 * open, Update runs an idle timer that pulses the hint button, and the game calls back into the
 * view for hints, progress, the feedback banner and raycast blocking.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Corners.GameCorner.Scripts;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Views;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using UnityEngine.EventSystems;
using Action = System.Action;

namespace JalvaNor.Penguin.Scenes.Games.View
{
    public class GameView : AssetBundleView
    {
        /// <summary>
        /// Metadata key for the bundle asset path of the game XML. If it is absent, Load goes back
        /// instead of loading.
        /// </summary>
        public const string ARG_XML_PATH_KEY = "gameview.xml.path";
        /// <summary>
        /// Metadata key for an HTML color string such as #RRGGBB used as the camera background. A
        /// missing or invalid value gives gray.
        /// </summary>
        public const string ARG_BACKGROUND_COLOR_KEY = "gameview.bg.color";
        
        [Header("Buttons")]
        [SerializeField] private UiItemBase mainUi;
        [SerializeField] private UiItem backButton;
        [SerializeField] private UiItem infoButton;
        [SerializeField] private UiItem hintButton;
        
        [Header("Indicators")]
        [SerializeField] private GameButtonCollection gameButtonCollection;
        [SerializeField] private UiItem progressIndicator;
        [SerializeField] private RectTransform progressBar;
        
        [Header("Game assets")]
        [SerializeField] private GameAssetCollection assets;

        [Header("Hint references")]
        [SerializeField] private Image hintImage;
        [SerializeField] private Image hintBackImage;
        [SerializeField] private Sprite hintSpriteDefault;
        [SerializeField] private Sprite hintSpriteActive;
        [SerializeField] private Color hintBackColor = Color.white;
        [SerializeField] private Color hintBackColorActive = Color.white;

        [Header("Feedback")]
        [SerializeField] private UiItemBase feedbackView;
        //Game data
        private GameScene scene;
        private Camera cam;

        private BaseGame currentGame;

        private int difficulty;
        
        /// <summary>
        /// False while the hint pulse animation plays, which pauses the idle countdown.
        /// </summary>
        private bool doHintCountdown = true;
        /// <summary>
        /// Set by SkipFeedback, or by the 2 second timeout, to end the hold in ShowFeedbackRoutine.
        /// </summary>
        private bool skipFeedback;
        /// <summary>
        /// Source of the game info clip, kept so it can be stopped on hide or destroy.
        /// </summary>
        private AudioSource infoSource;

        /// <summary>
        /// Seconds without key, mouse or touch input before the hint button pulses.
        /// </summary>
        private const float HINT_INTERVAL = 20f;
        private float hintTimer;

        protected override void Awake()
        {
            base.Awake();
            //Init GameScene
            scene = new GameObject("GameScene").AddComponent<GameScene>();
            // The game scene is a separate root object rather than a child of this view, which is
            // why OnDestroy destroys it explicitly.
            scene.transform.position = LayoutHelper.GetGameCenter();
            scene.Assets = assets;

            //Setup background
            Color bgTint = Color.grey;
            cam = Camera.main;
            cam.backgroundColor = bgTint;
            SpriteRenderer bg = new GameObject("background").AddComponent<SpriteRenderer>();
            bg.transform.SetParent(scene.transform);
            bg.transform.position = Vector3.forward * 50f;
            bg.sprite = assets.BackgroundSprite;
            bg.drawMode = SpriteDrawMode.Tiled;
            bg.tileMode = SpriteTileMode.Continuous;
            bg.sortingLayerName = "Back";
            bg.size = LayoutHelper.GetBackgroundSize();
            bg.color = assets.BackgroundPatternColor;
            // Scaling down and dividing size by the same factor keeps the covered area while
            // drawing the tiles smaller. A size of 20 by 10 becomes about 33.3 by 16.7, which at
            // scale 0.6 still spans 20 by 10.
            bg.transform.localScale *= 0.6f;
            bg.size /= 0.6f;

            mainUi.SetInstantVisibility(false);
            
            backButton.SetInstantVisibility(false);
            // Load clears IgnoreInSequence again for the back button, and for the info button only
            // when the game has an info clip.
            backButton.IgnoreInSequence = true;
            infoButton.SetInstantVisibility(false);
            infoButton.IgnoreInSequence = true;
            hintButton.SetInstantVisibility(false);
            hintButton.IgnoreInSequence = true;

            feedbackView.SetInstantVisibility(false);

            //Setup progress bar
            SetProgress(0f, 1f, false);
            // The bar was emptied instantly above, and the indicator stays hidden until the game
            // calls SetProgressActive.
            progressIndicator.IgnoreInSequence = true;
            progressIndicator.SetInstantVisibility(false);

            //back button 

            cam.gameObject.GetComponent<Physics2DRaycaster>(true);
            backButton.GetComponent<PenguinButton>().onClick.AddListener(
                delegate
                {
                    if (currentGame != null)
                    {
                        int round = currentGame.CurrentRound;
                        int total = currentGame.RoundCount;

                        
                    }
                });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stops the info audio first, then lets the game clean up before its scene is
            // destroyed and unreferenced assets are unloaded.
            CleanupAudio();
            currentGame?.Cleanup();
            if (scene != null) { Destroy(scene.gameObject); }
            Resources.UnloadUnusedAssets();
        }

        private void Update()
        {
            CheckHint();
        }

        protected override IEnumerator Load()
        {
            backButton.IgnoreInSequence = false;
            yield return base.Load();
            ShowLoadingState(true);

            // The as cast gives null for a missing or non-string value, which sends the user back.
            string path = ViewData.Metadata[ARG_XML_PATH_KEY] as string;
            currentGame = null;
            if (path != null)
            {
                AssetBundleRequest request = assetBundle.LoadAssetAsync<TextAsset>(path);
                yield return request;
                string gameXml = (request.asset as TextAsset).text;
                
                XmlDocument doc = new XmlDocument();
                // A null resolver keeps the parser from fetching external DTDs or entities named
                // in the XML.
                doc.XmlResolver = null;
                string error = null;
                try
                {
                    doc.LoadXml(gameXml);
                }
                catch (XmlException e)
                {
                    error = e.Message;
                }
                
                // A parse error or a document with no root shows an error popup whose button
                // closes the view, and loading stops here.
                if (doc.DocumentElement == null || !string.IsNullOrEmpty(error))
                {
                    OnGameFailed(!string.IsNullOrEmpty(error) ? error : "Game xml not valid");
                    ViewController.Instance.HideLoadingView();
                    
                    yield break;
                }

                string type = doc.DocumentElement.GetAttribute("type");

                print("Loading game of type " + type);

                // The root must carry an integer difficulty attribute. GetAttribute returns an
                // empty string when it is missing, and int.Parse then throws.
                difficulty = int.Parse(doc.DocumentElement.GetAttribute("difficulty"));
                // For an unknown type, GetGame shows a not-implemented dialog and returns null.
                // Loading then continues with no game, so the UI appears but no info button or
                // assignment starts.
                currentGame = GetGame(type, doc);
                
                if (currentGame != null)
                {
                    currentGame.OnGameFailed += OnGameFailed;
                    // Waits for the game's own setup coroutine before the loading state is lifted.
                    yield return StartCoroutine(currentGame.Setup());

                }
            }
            else
            {
                OnBackPressed();
                yield break;
            }

            // Example: "#4080C0" parses and is used, while "blue-ish" logs a warning and falls
            // back to gray, as an empty value does.
            string colorStr = ViewData.GetMeta<string>(ARG_BACKGROUND_COLOR_KEY);
            if (!string.IsNullOrEmpty(colorStr))
            {
                if (!ColorUtility.TryParseHtmlString(colorStr, out Color parsedColor))
                {
                    PLog.Warning("Invalid color passed to GameView: " + colorStr);
                    parsedColor = Color.gray;
                }
                cam.backgroundColor = parsedColor;
            }
            else
            {
                cam.backgroundColor = Color.gray;
            }
            
            ShowLoadingState(false);
            mainUi.SetVisibility(true);
            
            // The info button is shown only when the game type has button data with an info clip,
            // and that is what lets InfoTapped look the clip up.
            GameButtonData gameButtonData = currentGame != null ? gameButtonCollection.FindButtonData(currentGame.GameType) : null;
            if (gameButtonData != null && gameButtonData.GameInfo != null)
            {
                infoButton.IgnoreInSequence = false;
                infoButton.SetVisibility(true);
            }
            
            currentGame?.StartAssignment();
        }

        public override void VisualHide()
        {
            base.VisualHide();
            // Hiding stops the info clip so it does not keep playing after the view is hidden.
            CleanupAudio();
            
        }

        private void OnGameFailed(string message)
        {
            // The popup's button closes the whole game view.
            PopupView.Show("game error", message, "close game", Close);
        }

        private BaseGame GetGame(string gameType, XmlDocument gameXml)
        {
            // Each game reads its content through this wrapper around the loaded bundle.
            ContentBundle bundle = new AssetBundleContentBundle(assetBundle);
            // Maps the XML root's type string to a game class, and each game receives this view,
            // the scene, the content bundle and the parsed XML. match-shadows and match-shadow are
            // separate types.
            switch (gameType)
            {
                default:
                {
                    AppController.Instance.ShowNotImplementedDialog();
                    return null;
                }
                case "memory":
                {
                    return new MemoryGame(this, scene, bundle, gameXml);
                }
                case "count-pictures":
                {
                    return new CountPicturesGame(this, scene, bundle, gameXml);
                }
                case "match-shadows":
                {
                    return new MatchShadowsGame(this, scene, bundle, gameXml);
                }
                case "match-shadow":
                {
                    return new MatchShadowGame(this, scene, bundle, gameXml);
                }
                case "spot-differences":
                {
                    return new SpotDifferencesGame(this, scene, bundle, gameXml);
                }
                case "part-of-picture":
                {
                    return new PartOfPictureGame(this, scene, bundle, gameXml);
                }
                case "storyline":
                {
                    return new StorylineGame(this, scene, bundle, gameXml);
                }
                case "match-image-sound":
                {
                    return new MatchImageSoundGame(this, scene, bundle, gameXml);
                }
                case "memory-racer":
                {
                    return new MemoryRacerGame(this, scene, bundle, gameXml);
                }
                case "match-word-picture":
                {
                    return new MatchWordPictureGame(this, scene, bundle, gameXml);
                }
                case "puzzle":
                {
                    return new PuzzleGame(this, scene, bundle, gameXml);
                }
                case "matrix":
                {
                    return new MatrixGame(this, scene, bundle, gameXml);
                }
                case "complete-pattern":
                {
                    return new CompletePatternGame(this, scene, bundle, gameXml);
                }
                case "parts-puzzle":
                {
                    return new PartsPuzzleGame(this, scene, bundle, gameXml);
                }
                case "match-audio-picture":
                {
                    return new MatchAudioPictureGame(this, scene, bundle, gameXml);
                }
                case "object-recognition":
                {
                    return new ObjectRecognitionGame(this, scene, bundle, gameXml);
                }
            }
        }

        public void HintTapped()
        {
            currentGame?.ShowHint();
        }

        public void InfoTapped()
        {
            // Expects a loaded game with button data; Load shows the info button only in that
            // case.
            GameButtonData data = gameButtonCollection.FindButtonData(currentGame.GameType);
            AudioClip infoClip = data.GameInfo;
            if (infoClip != null)
            {
                infoSource = AudioManager.Instance.PlayAudio(infoClip);
                // The button stays non-interactive until the clip ends, so a second tap cannot
                // start the clip again over itself.
                StartCoroutine(DisableWhilePlaying(infoButton.gameObject, infoSource));
            }
        }

        private void CleanupAudio()
        {
            if (infoSource != null)
            {
                infoSource.Stop();
                infoSource = null;
            }
        }

        public void UIBlockRayCast(bool blocking)
        {
            GraphicsRaycaster.enabled = blocking;
        }

        private static IEnumerator DisableWhilePlaying(GameObject o, AudioSource source)
        {
            CanvasGroup cg = o.GetComponent<CanvasGroup>(true);
            cg.interactable = false;
            // Polls the source every frame. The button becomes interactive again once playback
            // stops for any reason, including CleanupAudio.
            yield return new WaitWhile(() => source.isPlaying);
            cg.interactable = true;
        }

        public void SetHintVisibility(bool visible)
        {
            hintButton.SetVisibility(visible);
        }

        public void SetHintInteraction(bool interactable)
        {
            // Uses a CanvasGroup on the button, the same route DisableWhilePlaying uses for the
            // info button.
            hintButton.gameObject.GetComponent<CanvasGroup>(true).interactable = interactable; 
        } 

        public void SetHintActive(bool active)
        {
            // Swaps the icon and back color between the normal and highlighted looks; CheckHint
            // uses the highlighted look to flag the idle hint.
            hintImage.sprite = active ? hintSpriteActive : hintSpriteDefault;
            hintBackImage.color = active ? hintBackColorActive : hintBackColor;
        }

        public void SetProgressActive(bool active)
        {
            progressIndicator.SetVisibility(active);
        }

        public void SetProgress(float currentProgress, float maxProgress, bool animated = true)
        {
            // Progress is a ratio clamped to 0..1 and stored in the bar's right anchor, so 3 of 4
            // gives 0.75 and 5 of 4 gives 1.
            float prog = Mathf.Clamp01(currentProgress/maxProgress);
            if (animated) { StartCoroutine(SetProgressRoutine(prog)); }
            else { progressBar.anchorMax = new Vector2(prog, 1f); }
        }

        /// <summary>
        /// Lerps the anchor from its current x toward the target over about one second of frames. A
        /// call made while an earlier one runs starts from wherever the bar is at that moment.
        /// </summary>
        private IEnumerator SetProgressRoutine(float targetProgress)
        {
            float startProgress = progressBar.anchorMax.x;

            for (float progress = 0f; progress <= 1f; progress += Time.deltaTime)
            {
                progressBar.anchorMax = new Vector2(Mathf.Lerp(startProgress, targetProgress, progress), 1f);
                yield return null; 
            }
        }

        public void SkipFeedback()
        {
            skipFeedback = true;
        }

        /// <summary>
        /// Plays the finish sound, shows the feedback view and waits for its show animation. It
        /// then holds for 2 seconds or until SkipFeedback is called, hides the view and waits for
        /// the hide animation. Callers can yield on it to continue only after the banner is gone.
        /// </summary>
        public IEnumerator ShowFeedbackRoutine()
        {
            // Reset first, so a SkipFeedback call made before this routine started does not cut
            // the banner short.
            skipFeedback = false;

            AudioManager.Instance.PlayAudio(Sounds.Instance.GameFinished);
            feedbackView.SetVisibility(true);
            // The do-while reads Animating for the first time only one frame after SetVisibility.
            do
            {
                yield return null;
            } while (feedbackView.Animating);

            float timer = 2f;
            while (!skipFeedback)
            {
                if ((timer -= Time.deltaTime) < 0f){ skipFeedback = true; }
                yield return null;
            }

            feedbackView.SetVisibility(false);
            do
            {
                yield return null;
            } while (feedbackView.Animating);

            skipFeedback = false;
        }

        private void CheckHint()
        {
            // Any held key or mouse button, or a touch, resets the idle time, even while the pulse
            // animation has the countdown paused.
            if (Input.anyKey || Input.touchCount > 0)
            {
                hintTimer = 0;
            }
            if (!doHintCountdown) return;
            
            // After 20 seconds with no input, the hint button turns highlighted, stops taking taps
            // and pops four times. OnComplete then restores it and restarts the countdown from
            // zero.
            if ((hintTimer += Time.deltaTime) > HINT_INTERVAL)
            {
                hintTimer = 0;
                SetHintActive(true);
                SetHintInteraction(false);
                doHintCountdown = false;
                DOTween.Sequence()
                    .Append(AnimationHelper.Pop(hintButton.gameObject))
                    .Append(AnimationHelper.Pop(hintButton.gameObject))
                    .Append(AnimationHelper.Pop(hintButton.gameObject))
                    .Append(AnimationHelper.Pop(hintButton.gameObject))
                    .OnComplete(() =>
                    {
                        SetHintActive(false);
                        SetHintInteraction(true);
                        hintTimer = 0;
                        doHintCountdown = true;
                    });
            }
        }
    }
}
