/*
 * Holds every user-interface and game sound clip as one shared asset and finds the one copy to
 * use. On first use, the static Instance accessor calls Initialize. Initialize tries an asset
 * bundle under the persistent data folder, then one under StreamingAssets, and otherwise creates
 * an empty object whose clips are all null. Callers read clips through the typed properties. They
 * can also pass a property name string to GetAudio, and GetAudioFiles lists the names that string
 * can take. Most properties return their one serialized clip, while the array-backed ones pick one
 * clip per read through GetRandom.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Audio
{
    /// <summary>
    /// Must stay a ScriptableObject so that Initialize can pull it out of a bundle with
    /// LoadAllAssets and build an empty fallback with CreateInstance.
    /// </summary>
    public class Sounds : ScriptableObject
    {
        const string TAG = "Sounds";
        /// <summary>
        /// Relative to Application.persistentDataPath. The folder part, "audio", is what Initialize
        /// creates when no bundle file is there yet.
        /// </summary>
        const string defaultPath = "audio/audio-bundle";
        /// <summary>
        /// Relative to Application.streamingAssetsPath, and searched only after the persistent-data
        /// bundle has not produced an instance.
        /// </summary>
        const string streamingAssetsPath = "audio-bundle";
        /// <summary>
        /// Shared backing field for Instance. It is set by a bundle load, by the empty fallback or
        /// by SetInstance.
        /// </summary>
        static Sounds instance;

        /// <summary>
        /// For example, if persistentDataPath is P, this is P combined with "audio/audio-bundle".
        /// The value is worked out again on each read.
        /// </summary>
        public static string DefaultPath => Path.Combine(Application.persistentDataPath, defaultPath);

        public static string StreamingAssetsPath => Path.Combine(Application.streamingAssetsPath, streamingAssetsPath);

        /// <summary>
        /// Lazy accessor: the first read, or any read after the field has become null, runs the
        /// whole Initialize search before returning.
        /// </summary>
        public static Sounds Instance
        {
            get
            {
                // The comparison uses UnityEngine.Object equality, so an instance that has been
                // destroyed also counts as null here and causes a reload.
                if (instance == null)
                    Initialize();
                return instance;
            }
            // Private, so outside code can replace the instance only through SetInstance.
            private set 
            {
                 instance = value; 
            }
        }

        /// <summary>
        /// The sources are tried in a fixed order: the persistent-data bundle, then the
        /// StreamingAssets bundle, then an empty instance. The first bundle that holds at least one
        /// Sounds asset wins, and the method returns early. It can be called again while an
        /// instance already exists; a successful load then replaces it.
        /// </summary>
        public static void Initialize()
        {
            PLog.Info(TAG, $"Loading audio at {DefaultPath}");
            // A missing file is logged as info, not as an error, and the code goes on to
            // StreamingAssets.
            if (!File.Exists(DefaultPath))
            {
                PLog.Info(TAG, $"No audio bundle found at {DefaultPath}");
                // Path.GetDirectoryName turns DefaultPath into its "audio" folder. CreateDirectory
                // does nothing if that folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(DefaultPath));
            }
            else
            {
                // AssetBundle.LoadFromFile returns null, not an exception, when the file is not a
                // usable bundle, so the null check below handles that case.
                AssetBundle bundle = AssetBundle.LoadFromFile(DefaultPath);
                if (bundle != null)
                {
                    // When a bundle holds more than one Sounds asset, the first one in the
                    // returned array is used and the rest are ignored.
                    Sounds[] sounds = bundle.LoadAllAssets<Sounds>();
                    if (sounds != null && sounds.Length > 0)
                    {
                        Instance = sounds[0];
                        PLog.Info(TAG, "Loaded audio successfully");
                        return;
                    }
                }
                // Reached when the bundle failed to load or held no Sounds asset. Control then
                // falls through to the StreamingAssets attempt instead of giving up.
                PLog.Error(TAG, "Loading audio failed");

            }

            // Catch Android .apk StreamingAsset edge-case: File.Exists will return false for StreamingAssets files.
            PLog.Info(TAG, "Loading audio from StreamingAssets");
            // On Android the existence check is skipped and the load is always tried. A missing
            // bundle there ends in the error log below, not in the "not found" branch.
            if (Application.platform == RuntimePlatform.Android || File.Exists(StreamingAssetsPath))
            {
                // Same steps as the persistent-data attempt: load the bundle, take the first
                // Sounds asset and return.
                AssetBundle bundle = AssetBundle.LoadFromFile(StreamingAssetsPath);
                if (bundle != null)
                {
                    Sounds[] sounds = bundle.LoadAllAssets<Sounds>();
                    if (sounds != null && sounds.Length > 0)
                    {
                        Instance = sounds[0];
                        PLog.Info(TAG, "Loaded audio successfully");
                        return;
                    }
                }
                PLog.Error(TAG, "Loading audio failed");
            }
            else
                PLog.Info(TAG, $"No audio bundle found at {StreamingAssetsPath}");

            // This is reached only when both bundle attempts produced nothing. An instance set
            // earlier, whether by a previous load or by SetInstance, is kept rather than
            // overwritten with an empty one.
            if (instance != null)
                return;

            // The fallback object has no clips assigned, so every single-clip property returns
            // null and every array property returns null through its empty-array check. Callers
            // must therefore accept null clips.
            Instance = CreateInstance<Sounds>();
        }

        /// <summary>
        /// Sets the shared instance directly, skipping Initialize and its logging. Passing null
        /// makes the next Instance read run the bundle search again.
        /// </summary>
        public static void SetInstance(Sounds newInstance)
        {
            instance = newInstance;
        }

        /// <summary>
        /// Resolves a clip by the exact, case-sensitive name of a public property. The clip is read
        /// from the shared Instance, not from the object this method is called on. For example,
        /// GetAudio("PageFlip") gives a random page-flip clip, while GetAudio("None") or any
        /// unknown name gives null.
        /// </summary>
        public AudioClip GetAudio(string audioName)
        {
            // The default reflection lookup also finds public static properties, such as Instance
            // and DefaultPath. Their values are not AudioClips, so the cast below turns them into
            // null. A null name throws ArgumentNullException.
            PropertyInfo propertyInfo = typeof(Sounds).GetProperty(audioName);
            if (propertyInfo != null)
                return propertyInfo.GetValue(Instance) as AudioClip;
            return null;
        }

        /// <summary>
        /// Builds the list of names that GetAudio accepts, for example to fill a selection list.
        /// Each entry after the first is the name of one public instance property of type
        /// AudioClip.
        /// </summary>
        public static List<string> GetAudioFiles()
        {
            // Only instance properties are listed, so the static properties never appear.
            // Inherited ScriptableObject properties are filtered out by the type test below.
            PropertyInfo[] properties = typeof(Sounds).GetProperties(BindingFlags.Instance | BindingFlags.Public);

            // "None" is always the first entry. No property has that name, so passing it back to
            // GetAudio returns null. The capacity is only a size hint.
            List<string> audioFiles = new List<string>(properties.Length) { "None" };
            foreach (PropertyInfo property in properties)
            {
                // Derived properties such as SelectColour pass this test too, so they are listed
                // next to the ones backed by fields. The list keeps the order that reflection
                // returns and is not sorted.
                if (property.PropertyType == typeof(AudioClip))
                    audioFiles.Add(property.Name);
            }

            return audioFiles;
        }

        #region General (PB + AVI

        /// <summary>
        /// Each Header groups the serialized fields below it in the Unity inspector and has no
        /// effect at run time.
        /// </summary>
        [Header("General (PB + AVI")]
        [SerializeField] AudioClip[] buttonTap = new AudioClip[0];
        /// <summary>
        /// Returns null for an empty array instead of calling GetRandom, so a bundle without
        /// button-tap clips gives null rather than an error. Every other array-backed property
        /// below uses the same guard.
        /// </summary>
        public AudioClip ButtonTap => buttonTap.Length > 0 ? buttonTap.GetRandom() : null;

        [SerializeField] AudioClip animatedButtonTap;
        /// <summary>
        /// Each single-clip property returns its serialized field unchanged, so it is null when no
        /// clip was assigned in the loaded asset.
        /// </summary>
        public AudioClip AnimatedButtonTap => animatedButtonTap;

        [SerializeField] AudioClip buttonRelease;
        public AudioClip ButtonRelease => buttonRelease;

        [SerializeField] AudioClip closeButtonTap;
        public AudioClip CloseButtonTap => closeButtonTap;

        [SerializeField] AudioClip swipe;
        public AudioClip Swipe => swipe;

        [SerializeField] AudioClip slide;
        public AudioClip Slide => slide;

        [SerializeField] AudioClip verification;
        public AudioClip Verification => verification;

        [SerializeField] AudioClip error;
        public AudioClip Error => error;

        [SerializeField] AudioClip notification;
        public AudioClip Notification => notification;

        [SerializeField] AudioClip startApp;
        public AudioClip StartApp => startApp;

        [SerializeField] AudioClip closeApp;
        public AudioClip CloseApp => closeApp;

        [SerializeField] AudioClip typing;
        public AudioClip Typing => typing;

        [SerializeField] AudioClip toggleOn;
        public AudioClip ToggleOn => toggleOn;

        [SerializeField] AudioClip toggleOff;
        public AudioClip ToggleOff => toggleOff;

        [SerializeField] AudioClip openActivityCorner;
        public AudioClip OpenActivityCorner => openActivityCorner;

        [SerializeField] AudioClip closeActivityCorner;
        public AudioClip CloseActivityCorner => closeActivityCorner;

        [SerializeField] AudioClip loaderIn;
        public AudioClip LoaderIn => loaderIn;

        [SerializeField] AudioClip loaderOut;
        public AudioClip LoaderOut => loaderOut;

        [SerializeField] AudioClip inlineLoaderIn;
        public AudioClip InlineLoaderIn => inlineLoaderIn;

        [SerializeField] AudioClip inlineLoader;
        public AudioClip InlineLoader => inlineLoader;

        [SerializeField] AudioClip inlineLoaderOut;
        public AudioClip InlineLoaderOut => inlineLoaderOut;

        [SerializeField] AudioClip serverFail;
        public AudioClip ServerFail => serverFail;

        [SerializeField] AudioClip serverUnavailable;
        public AudioClip ServerUnavailable => serverUnavailable;

        [SerializeField] AudioClip serverTempUnavailable;
        public AudioClip ServerTempUnavailable => serverTempUnavailable;

        [SerializeField] AudioClip userOffline;
        /// <summary>
        /// Last clip of the general group. Its property name is what callers pass to GetAudio to
        /// fetch it by string.
        /// </summary>
        public AudioClip UserOffline => userOffline;

        #endregion

        #region Landing

        /// <summary>
        /// Clips grouped under the Landing header.
        /// </summary>
        [Header("Landing")]
        [SerializeField] AudioClip loginStartAnimation;
        public AudioClip LoginStartAnimation => loginStartAnimation;

        [SerializeField] AudioClip landingPopInEvrovo;
        public AudioClip LandingPopInEvrovo => landingPopInEvrovo;

        [SerializeField] AudioClip landingPopInLabel;
        public AudioClip LandingPopInLabel => landingPopInLabel;

        [SerializeField] AudioClip landingPopInButton;
        public AudioClip LandingPopInButton => landingPopInButton;

        [SerializeField] AudioClip landingPopInScan;
        public AudioClip LandingPopInScan => landingPopInScan;

        [SerializeField] AudioClip[] landingPopOut = new AudioClip[0];
        /// <summary>
        /// Each read may return a different pop-out clip from the array, so a caller that needs the
        /// same clip twice must keep the first result.
        /// </summary>
        public AudioClip LandingPopOut => landingPopOut.Length > 0 ? landingPopOut.GetRandom() : null;

        [SerializeField] AudioClip scanButtonTap;
        public AudioClip ScanButtonTap => scanButtonTap;

        [SerializeField] AudioClip scanBook;
        public AudioClip ScanBook => scanBook;
        #endregion

        #region Catalog

        /// <summary>
        /// Clips grouped under the Catalog header.
        /// </summary>
        [Header("Catalog")]
        [SerializeField] AudioClip catalogIntroSound;
        public AudioClip CatalogIntroSound => catalogIntroSound;

        [SerializeField] AudioClip tapBookToBackflip;
        public AudioClip TapBookToBackflip => tapBookToBackflip;

        [SerializeField] AudioClip tapCloseBackToCatalog;
        public AudioClip TapCloseBackToCatalog => tapCloseBackToCatalog;

        [SerializeField] AudioClip likeButtonTapOn;
        public AudioClip LikeButtonTapOn => likeButtonTapOn;

        [SerializeField] AudioClip likeButtonTapOff;
        public AudioClip LikeButtonTapOff => likeButtonTapOff;

        [SerializeField] AudioClip paymentOk;
        public AudioClip PaymentOk => paymentOk;

        [SerializeField] AudioClip borrowOk;
        public AudioClip BorrowOk => borrowOk;

        [SerializeField] AudioClip sunPeeping;
        public AudioClip SunPeeping => sunPeeping;

        [SerializeField] AudioClip[] childLaugh = new AudioClip[0];
        /// <summary>
        /// Random pick among the child-laugh clips, or null when none are assigned.
        /// </summary>
        public AudioClip ChildLaugh => childLaugh.Length > 0 ? childLaugh.GetRandom() : null;

        [SerializeField] AudioClip laughPb;
        public AudioClip LaughPb => laughPb;

        [SerializeField] AudioClip laughAvi;
        public AudioClip LaughAvi => laughAvi;

        [SerializeField] AudioClip blimpFloatingBy;
        public AudioClip BlimpFloatingBy => blimpFloatingBy;

        [SerializeField] AudioClip backflipIconHoverReading;
        public AudioClip BackflipIconHoverReading => backflipIconHoverReading;

        [SerializeField] AudioClip backflipIconHoverWatch;
        public AudioClip BackflipIconHoverWatch => backflipIconHoverWatch;

        [SerializeField] AudioClip backflipIconHoverTheatre;
        public AudioClip BackflipIconHoverTheatre => backflipIconHoverTheatre;

        [SerializeField] AudioClip backflipIconHoverPlay;
        public AudioClip BackflipIconHoverPlay => backflipIconHoverPlay;

        [SerializeField] AudioClip backflipIconHoverDraw;
        public AudioClip BackflipIconHoverDraw => backflipIconHoverDraw;

        [SerializeField] AudioClip tabSwitchPb;
        /// <summary>
        /// The declaration order here is TabSwitchFun before TabSwitchPb, but each property still
        /// returns the field that has its own name.
        /// </summary>
        public AudioClip TabSwitchFun => tabSwitchFun;

        [SerializeField] AudioClip tabSwitchFun;
        public AudioClip TabSwitchPb => tabSwitchPb;

        [SerializeField] AudioClip tabSwitchAvi;
        public AudioClip TabSwitchAvi => tabSwitchAvi;

        [SerializeField] AudioClip tabSwitchWatch;
        public AudioClip TabSwitchWatch => tabSwitchWatch;

        [SerializeField] AudioClip tabSwitchDraw;
        public AudioClip TabSwitchDraw => tabSwitchDraw;

        [SerializeField] AudioClip tabSwitchGame;
        public AudioClip TabSwitchGame => tabSwitchGame;

        [SerializeField] AudioClip tabSwitchFav;
        public AudioClip TabSwitchFav => tabSwitchFav;

        #endregion

        #region Settings

        /// <summary>
        /// Clips grouped under the Settings header.
        /// </summary>
        [Header("Settings")]
        [SerializeField] AudioClip settingsOpen;
        public AudioClip SettingsOpen => settingsOpen;

        [SerializeField] AudioClip settingsClose;
        public AudioClip SettingsClose => settingsClose;

        [SerializeField] AudioClip settingsButton;
        public AudioClip SettingsButton => settingsButton;

        [SerializeField] AudioClip settingsToggleOn;
        public AudioClip SettingsToggleOn => settingsToggleOn;

        [SerializeField] AudioClip settingsToggleOff;
        public AudioClip SettingsToggleOff => settingsToggleOff;

        #endregion

        #region Watch

        /// <summary>
        /// Clips grouped under the Watch header.
        /// </summary>
        [Header("Watch")]
        [SerializeField] AudioClip watchLoading;
        public AudioClip WatchLoading => watchLoading;

        #endregion

        #region Read

        /// <summary>
        /// Clips grouped under the Read header.
        /// </summary>
        [Header("Read")]
        [SerializeField] AudioClip readLoading;
        public AudioClip ReadLoading => readLoading;

        [SerializeField] AudioClip firstPageFlip;
        public AudioClip FirstPageFlip => firstPageFlip;

        [SerializeField] AudioClip[] pageFlip = new AudioClip[0];
        /// <summary>
        /// Random pick among the page-flip clips, separate from the single clip used for the first
        /// page flip.
        /// </summary>
        public AudioClip PageFlip => pageFlip.Length > 0 ? pageFlip.GetRandom() : null;

        #endregion

        #region Draw

        /// <summary>
        /// Clips grouped under the Draw header.
        /// </summary>
        [Header("Draw")]
        [SerializeField]
        AudioClip drawLoading;
        public AudioClip DrawLoading => drawLoading;

        [SerializeField] AudioClip drawStartAnimation;
        public AudioClip DrawStartAnimation => drawStartAnimation;

        [SerializeField] AudioClip selectBackground;
        public AudioClip SelectBackground => selectBackground;

        /// <summary>
        /// Has no field of its own and returns the same clip as SelectColorPenseel. Because it is a
        /// public AudioClip property, GetAudioFiles lists it and GetAudio resolves it.
        /// </summary>
        public AudioClip SelectColour => SelectColorPenseel;

        [SerializeField] AudioClip selectColorWasco;
        public AudioClip SelectColorWasco => selectColorWasco;

        [SerializeField] AudioClip selectColorPenseel;
        public AudioClip SelectColorPenseel => selectColorPenseel;

        [SerializeField] AudioClip selectColorViltstift;
        public AudioClip SelectColorViltstift => selectColorViltstift;

        [SerializeField] AudioClip selectColorGlitterstift;
        public AudioClip SelectColorGlitterstift => selectColorGlitterstift;

        [SerializeField] AudioClip selectColorVerfpot;
        public AudioClip SelectColorVerfpot => selectColorVerfpot;

        [SerializeField] AudioClip cycleColoursSlide;
        public AudioClip CycleColoursSlide => cycleColoursSlide;

        [SerializeField] AudioClip cycleColoursTap;
        public AudioClip CycleColoursTap => cycleColoursTap;

        [SerializeField] AudioClip selectToolWasco;
        public AudioClip SelectToolWasco => selectToolWasco;

        [SerializeField] AudioClip selectToolPenseel;
        public AudioClip SelectToolPenseel => selectToolPenseel;

        [SerializeField] AudioClip selectToolViltstift;
        public AudioClip SelectToolViltstift => selectToolViltstift;

        [SerializeField] AudioClip selectToolGlitterstift;
        public AudioClip SelectToolGlitterstift => selectToolGlitterstift;

        [SerializeField] AudioClip selectToolVerfpot;
        public AudioClip SelectToolVerfpot => selectToolVerfpot;

        [SerializeField] AudioClip resetButtonTap;
        public AudioClip ResetButtonTap => resetButtonTap;

        #endregion

        #region Game-General

        /// <summary>
        /// Clips grouped under the Game-General header.
        /// </summary>
        [Header("Game-General")]
        [SerializeField] AudioClip gameLoading;
        public AudioClip GameLoading => gameLoading;

        [SerializeField] AudioClip gameStartAnimationSelection;
        public AudioClip GameStartAnimationSelection => gameStartAnimationSelection;

        [SerializeField] AudioClip gameStartAnimationOverview;
        public AudioClip GameStartAnimationOverview => gameStartAnimationOverview;

        [SerializeField] AudioClip[] gameFeedbackPositive = new AudioClip[0];
        /// <summary>
        /// The positive and negative feedback arrays are picked from separately; each returns null
        /// when its own array is empty.
        /// </summary>
        public AudioClip GameFeedbackPositive => gameFeedbackPositive.Length > 0 ? gameFeedbackPositive.GetRandom() : null;

        [SerializeField] AudioClip[] gameFeedbackNegative = new AudioClip[0];
        public AudioClip GameFeedbackNegative => gameFeedbackNegative.Length > 0 ? gameFeedbackNegative.GetRandom() : null;

        [SerializeField] AudioClip cardSlide;
        public AudioClip CardSlide => cardSlide;

        [SerializeField] AudioClip popAnimation;
        public AudioClip PopAnimation => popAnimation;

        [SerializeField] AudioClip popIn;
        public AudioClip PopIn => popIn;

        [SerializeField] AudioClip popOut;
        public AudioClip PopOut => popOut;

        [SerializeField] AudioClip[] slideIn = new AudioClip[0];
        /// <summary>
        /// The slide-in and slide-out arrays are separate serialized arrays and are picked from
        /// separately, unlike the single GameSlide clip below.
        /// </summary>
        public AudioClip SlideIn => slideIn.Length > 0 ? slideIn.GetRandom() : null;

        [SerializeField] AudioClip[] slideOut = new AudioClip[0];
        public AudioClip SlideOut => slideOut.Length > 0 ? slideOut.GetRandom() : null;

        [SerializeField] AudioClip gameSlide;
        public AudioClip GameSlide => gameSlide;

        [SerializeField] AudioClip tipButtonTap;
        public AudioClip TipButtonTap => tipButtonTap;

        [SerializeField] AudioClip chooseGameTap;
        public AudioClip ChooseGameTap => chooseGameTap;

        [SerializeField] AudioClip snapAsset;
        public AudioClip SnapAsset => snapAsset;

        [SerializeField] AudioClip dropAsset;
        public AudioClip DropAsset => dropAsset;

        [SerializeField] AudioClip difficultyIncrease;
        public AudioClip DifficultyIncrease => difficultyIncrease;

        [SerializeField] AudioClip[] gameFinished = new AudioClip[0];
        /// <summary>
        /// Random pick among the game-finished clips, or null when none are assigned.
        /// </summary>
        public AudioClip GameFinished => gameFinished.Length > 0 ? gameFinished.GetRandom() : null;

        [SerializeField] AudioClip spotlightOn;
        public AudioClip SpotlightOn => spotlightOn;

        [SerializeField] AudioClip spotlightOff;
        public AudioClip SpotlightOff => spotlightOff;

        [SerializeField] AudioClip[] flipCard = new AudioClip[0];
        /// <summary>
        /// Random pick among the card-flip clips, or null when none are assigned.
        /// </summary>
        public AudioClip FlipCard => flipCard.Length > 0 ? flipCard.GetRandom() : null;

        #endregion

        #region Game-Memory Racer

        /// <summary>
        /// Clips grouped under the Game-Memory Racer header.
        /// </summary>
        [Header("Game-Memory Racer")]
        [SerializeField] AudioClip ambienceArctic;
        public AudioClip AmbienceArctic => ambienceArctic;

        [SerializeField] AudioClip ambienceDesert;
        public AudioClip AmbienceDesert => ambienceDesert;

        [SerializeField] AudioClip ambienceValley;
        public AudioClip AmbienceValley => ambienceValley;

        [SerializeField] AudioClip ambienceHills;
        public AudioClip AmbienceHills => ambienceHills;

        [SerializeField] AudioClip blimpFlying;
        public AudioClip BlimpFlying => blimpFlying;

        [SerializeField] AudioClip blimpDamagedFlying;
        public AudioClip BlimpDamagedFlying => blimpDamagedFlying;

        [SerializeField] AudioClip blimpDamaged2Flying;
        public AudioClip BlimpDamaged2Flying => blimpDamaged2Flying;

        [SerializeField] AudioClip blimpCrash;
        public AudioClip BlimpCrash => blimpCrash;

        [SerializeField] AudioClip[] thunderAndLightningHit = new AudioClip[0];
        /// <summary>
        /// The hit clips and the general thunder clips are two separate arrays, each with its own
        /// empty-array guard.
        /// </summary>
        public AudioClip ThunderAndLightningHit => thunderAndLightningHit.Length > 0 ? thunderAndLightningHit.GetRandom() : null;

        [SerializeField] AudioClip[] thunderAndLightning = new AudioClip[0];
        public AudioClip ThunderAndLightning => thunderAndLightning.Length > 0 ? thunderAndLightning.GetRandom() : null;

        [SerializeField] AudioClip catchBalloon;
        public AudioClip CatchBalloon => catchBalloon;

        [SerializeField] AudioClip finishSound;
        public AudioClip FinishSound => finishSound;

        [SerializeField] AudioClip endLineUpAnimation;
        public AudioClip EndLineUpAnimation => endLineUpAnimation;

        #endregion

        #region Game-Complete Pattern

        /// <summary>
        /// Clips grouped under the Game-Complete Pattern header.
        /// </summary>
        [Header("Game-Complete Pattern")]
        [SerializeField] AudioClip questionMarkPop;
        public AudioClip QuestionMarkPop => questionMarkPop;

        #endregion

        #region Theatre

        /// <summary>
        /// Clips grouped under the Theatre header.
        /// </summary>
        [Header("Theatre")]
        [SerializeField] AudioClip curtainSlideOpen;
        public AudioClip CurtainSlideOpen => curtainSlideOpen;

        [SerializeField] AudioClip curtainSlideClose;
        public AudioClip CurtainSlideClose => curtainSlideClose;

        [SerializeField] AudioClip theatreLoading;
        public AudioClip TheatreLoading => theatreLoading;

        [SerializeField] AudioClip startAnimation;
        public AudioClip StartAnimation => startAnimation;

        [SerializeField] AudioClip objectSpinnerUp;
        public AudioClip ObjectSpinnerUp => objectSpinnerUp;

        [SerializeField] AudioClip objectSpinnerDown;
        public AudioClip ObjectSpinnerDown => objectSpinnerDown;

        [SerializeField] AudioClip countDown;
        public AudioClip CountDown => countDown;

        [SerializeField] AudioClip countDownClapper;
        public AudioClip CountDownClapper => countDownClapper;

        [SerializeField] AudioClip stopRecordingButton;
        public AudioClip StopRecordingButton => stopRecordingButton;

        [SerializeField] AudioClip theatreSelectBackground;
        public AudioClip TheatreSelectBackground => theatreSelectBackground;

        [SerializeField] AudioClip theatrePlaceAsset;
        public AudioClip TheatrePlaceAsset => theatrePlaceAsset;

        [SerializeField] AudioClip assetUpscale;
        public AudioClip AssetUpscale => assetUpscale;

        [SerializeField] AudioClip assetDownscale;
        public AudioClip AssetDownscale => assetDownscale;

        [SerializeField] AudioClip assetRotateL;
        public AudioClip AssetRotateL => assetRotateL;

        [SerializeField] AudioClip assetRotateR;
        public AudioClip AssetRotateR => assetRotateR;

        [SerializeField] AudioClip assetMirror;
        public AudioClip AssetMirror => assetMirror;

        [SerializeField] AudioClip assetThrashOrDelete;
        public AudioClip AssetThrashOrDelete => assetThrashOrDelete;

        [SerializeField] AudioClip weatherWind;
        public AudioClip WeatherWind => weatherWind;

        [SerializeField] AudioClip weatherSnow;
        public AudioClip WeatherSnow => weatherSnow;

        [SerializeField] AudioClip weatherRain;
        public AudioClip WeatherRain => weatherRain;

        [SerializeField] AudioClip weatherStorm;
        /// <summary>
        /// Last property of the class. A new clip follows the same field-and-property pattern and
        /// becomes reachable through GetAudio and GetAudioFiles with no other change.
        /// </summary>
        public AudioClip WeatherStorm => weatherStorm;

        #endregion
    }
}
