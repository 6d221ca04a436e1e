/*
 * Runs a picture-book reading corner: it loads the book's index XML from an asset bundle, builds
 * one toggle per narration language, loads audio, page sprites and subtitles in order, and then
 * reveals the book. Settings toggles write straight into BookViewSettings.Read and raise
 * settingsHaveChanged, so the next return to the book view logs an analytics event and saves the
 * settings. Each page flip loads the sprites of the spread that has just become visible. A
 * language change reloads audio and subtitles in a coroutine while loadingLanguage is set, and
 * returning to the book view waits for that reload to finish. The screen is kept awake while the
 * view is shown.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Scenes.Corners.NarrationCorner;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.ReadCorner
{
    public class ReadCornerView : BaseBookCorner
    {
        #region Definitions
        /// <summary>
        /// Fallback material paths, loaded with Resources.Load and therefore relative to a
        /// Resources folder; the default path is used only when the subtitle label has no material
        /// of its own.
        /// </summary>
        const string FONT_DEFAULT_PATH = "Fonts & Materials/Montserrat/Montserrat-Bold SDF subtitle";
        const string FONT_DYSLEXIA_PATH = "Fonts & Materials/Dyslexie/Dyslexie Regular LP170707 SDF subtitle";

        protected override string ReferenceWidth { get; } = "reference-width";
        protected override string ReferenceHeight { get; } = "reference-height";
        /// <summary>
        /// Values read by BaseBookCorner; FirstPageForResetButton has no initializer, so it is 0.
        /// </summary>
        protected override int FirstPageForUIArrows { get; } = 1;
        protected override int FirstPageForResetButton { get; }
        #endregion

        #region Properties

        [Header("Subtitles")]
        [SerializeField]
        private TextMeshProUGUI lblSubtitle;

        [SerializeField]
        private TMP_FontAsset fontDefault;

        [SerializeField]
        private TMP_FontAsset fontDyslexia;

        [Header("Settings")]
        [SerializeField]
        private RectTransform languageTogglesContainer;

        [SerializeField]
        private PenguinToggle languageTogglePrefab;

        [SerializeField]
        private ToggleGroup languageToggleGroup;

        [SerializeField]
        private GameObject languageSettings;

        [SerializeField]
        private UIPenguinToggleAnchor anchorAutoNarrate;

        [SerializeField]
        private UIPenguinToggleAnchor anchorAutoBrowse;

        [SerializeField]
        private UIPenguinToggleAnchor anchorDisplaySubtitles;

        [SerializeField]
        private UIPenguinToggleAnchor anchorDisplayDyslexiaFont;

        /// <summary>
        /// Passed to SetupPenguinToggle together with the auto-narrate toggle.
        /// </summary>
        [SerializeField]
        private CanvasGroup[] autoNarrateCanvasChildGroups;

        [SerializeField]
        private CanvasGroup[] displaySubtitlesCanvasChildGroups;

        [Header("Read corner component(s)")]
        [SerializeField]
        private BookViewSubtitles subtitleComponent;

        /// <summary>
        /// Replaced by a freshly parsed document on every Load, so any serialized value is
        /// overwritten.
        /// </summary>
        [SerializeField]
        private XmlDocument indexDoc;

        /// <summary>
        /// Both materials are resolved once in Awake and swapped in by UseDyslexiaFont.
        /// </summary>
        private Material fontDefaultMaterial;
        private Material fontDyslexiaMaterial;

        /// <summary>
        /// Set to true for the whole run of ChangeLanguage; WaitForLanguageLoading polls it once
        /// per frame.
        /// </summary>
        private bool loadingLanguage;
        private Coroutine loadingRoutine;

        /// <summary>
        /// Whether narration was playing when the settings were opened; ShowBookViewRoutine uses it
        /// to restore playback, and switching auto-narrate on forces it to true.
        /// </summary>
        private bool previousPlayState;

        private bool settingsHaveChanged;
        #endregion

        #region Overriden methods
        protected override void Awake()
        {
            base.Awake();
            // Materials must exist before Load calls UseDyslexiaFont.
            LoadFontMaterials();
        }

        public override void Initialize(ViewData vd)
        {
            base.Initialize(vd);

            bookViewComponent.Initialize(vd);
            audioComponent.Initialize();
            subtitleComponent.Initialize();

            // When the read-settings switch is off, the settings button is hidden, and its UiItem
            // is flagged so that UI sequences skip it instead of showing it again.
            bool isEnabled = SettingsManager.Instance.GetBooleanSetting("settings_settings_read_settings");

            if (!isEnabled)
            {
                UiItem uiItem = btnShowSettings.GetComponent<UiItem>();

                if (uiItem != null)
                {
                    uiItem.IgnoreInSequence = true;
                }

                btnShowSettings.gameObject.SetActive(false);
            }

            // Page index currentPaper * 2 + 1 is the left page of the visible spread; for example,
            // currentPaper 2 gives index 5, so pages 5 and 6 are loaded.
            bookViewComponent.BookPro.OnFlip.AddListener(() => { StartCoroutine(LoadAndSetSpread(bookViewComponent.BookPro.currentPaper * 2 + 1)); });
            bookViewComponent.BookPro.OnFlip.AddListener(ToggleUIArrowVisibility);

            AddAnalytics();
        }

        public override void VisualShow()
        {
            base.VisualShow();
            // Stops the device from dimming during narration; VisualHide restores the system
            // setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        public override void VisualHide()
        {
            base.VisualHide();
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
        #endregion

        #region Analytics methods
        private void AddAnalytics()
        {
            // Three listeners log the same page-turn event and differ only in the "mode" value, so
            // each way of turning a page is told apart.
            bookViewComponent.BookPro.FlipPageHotSpotOnClickAddListener(() =>
            {
                string eventName = "read_pb_turn_page";
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("mode", "tap_page");
                PenguinAnalytics.Custom(eventName, dict);
            });

            ArrowOnClickAddListener(() =>
            {
                string eventName = "read_pb_turn_page";
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("mode", "tap_arrow");
                PenguinAnalytics.Custom(eventName, dict);
            });

            bookViewComponent.BookPro.OnBeginTween.AddListener(() =>
            {
                string eventName = "read_pb_turn_page";
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("mode", "drag");
                PenguinAnalytics.Custom(eventName, dict);
            });

            clickZoneBackground.OnClick.AddListener(() =>
            {
                PenguinAnalytics.Custom("read_pb_screen_tap", null);
            });

            btnShowSettings.onClick.AddListener(() =>
            {
                PenguinAnalytics.Custom("read_pb_open_settings", null);
            });

            audioComponent.ButtonPausePlay.onClick.AddListener(() =>
            {
                string eventName = "read_pb_paused";
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("value", BookViewSettings.IsPaused ? "true" : "false");
                PenguinAnalytics.Custom(eventName, dict);
            });
        }
        #endregion

        #region Loading methods
        private void LoadFontMaterials()
        {
            // The label's own material is kept when it has one; otherwise the default is loaded
            // from Resources.
            fontDefaultMaterial = lblSubtitle.fontMaterial != null ? lblSubtitle.fontMaterial : Resources.Load(FONT_DEFAULT_PATH, typeof(Material)) as Material;
            fontDyslexiaMaterial = Resources.Load(FONT_DYSLEXIA_PATH, typeof(Material)) as Material;
        }
        #endregion

        #region Menu navigation methods
        public override void OnBackPressed()
        {
            // Back presses are ignored while the loader is on screen or still animating.
            if (loader.Visible || loader.Animating)
                return;

            // With settings open, back returns to the book instead of leaving the corner.
            if (settingsView.Visible)
                ShowBookView();
            else
                base.OnBackPressed();
        }
        #endregion

        #region Loading methods
        protected override IEnumerator Load()
        {
            ShowLoadingState(true);
            // Content is made visible only after the loader has finished animating in.
            yield return new WaitWhile(() => loader.Animating);

            content.SetInstantVisibility(true);

            // Load index doc (containing the page-list).
            yield return base.Load();

            // index.xml holds the page list and the language data that every later step reads.
            var command = assetBundle.LoadAssetAsync<TextAsset>("index.xml");
            yield return command;
            var rawDoc = command.asset as TextAsset;
            indexDoc = new XmlDocument();
            indexDoc.LoadXml(rawDoc.text);

            SetLanguageList(indexDoc);

            int current = BookViewSettings.Read.CurrentLanguageIndex;
            // A stored index out of range falls back to the first language; for example, index 3
            // with two languages selects languageList[0].
            BookViewSettings.Read.CurrentLanguage = languageList[current < languageList.Count ? current : 0];

            // Also covers a list entry that is itself null.
            if (BookViewSettings.Read.CurrentLanguage == null)
            {
                bookViewComponent.CatchError("Failed to get language from language array index: " + 
                BookViewSettings.Read.CurrentLanguageIndex + 
                ", using first locale in language list instead " + 
                languageList[0].Locale);

                BookViewSettings.Read.CurrentLanguage = languageList[0];
            }

            SetupLanguageSettings();

            yield return audioComponent.Load(assetBundle, indexDoc);

            // Playback starts from the beginning of the newly loaded audio.
            audioComponent.Source.time = 0;

            XmlNode pageList = indexDoc.SelectSingleNode("//page-list");

            // These can stay sequential, as they need to get ratio info from the index (images with relative values).
            yield return SetImageNodeList(pageList);

            CreatePlaceholderPages(true);

            yield return bookViewComponent.SetPages(pages, 0, 0, 2);

            // Only the cover and the first spread (pages 1 and 2) are loaded up front; later
            // spreads load on flip.
            BookPage cover = pages[0].GetComponent<BookPage>();

            yield return LoadAndSetPageSprite(0, cover);
            yield return LoadAndSetSpread(1);

            yield return subtitleComponent.Load(assetBundle, indexDoc);

            // Applies the stored font choice once the subtitles are in place.
            UseDyslexiaFont(BookViewSettings.Read.UseDyslexiaFont);

            // Language toggles are created with UseSound off in SetupLanguageSettings; sound is
            // turned on only here, once loading is done.
            for (int i = 0; i < languageTogglesContainer.childCount; i++)
            {
                languageTogglesContainer.GetChild(i).GetComponent<PenguinToggle>().UseSound = true;
            }

            ToggleUIArrowVisibility();

            content.SetVisibility(true);

            ShowLoadingState(false);

            yield return new WaitWhile(() => loader.Animating);

            // Logged once per load with the settings as they stand at that moment.
            AnalyticsPlay("read_pb_play_base_settings");
        }

        /// <summary>
        /// Loads the sprites of a spread only when at least one page follows it; with 10 pages,
        /// index 7 loads pages 7 and 8, while index 8 loads nothing.
        /// </summary>
        private IEnumerator LoadAndSetSpread(int index)
        {
            if (index + 2 >= pages.Count || index < 0)
                yield break;

            BookPage left = pages[index].GetComponent<BookPage>();
            yield return LoadAndSetPageSprite(index, left);

            BookPage right = pages[index + 1].GetComponent<BookPage>();
            yield return LoadAndSetPageSprite(index + 1, right);
        }
        #endregion

        #region Show and hide methods
        protected override IEnumerator ShowBookViewRoutine()
        {
            // Subtitles are paused before any wait, so they do not advance while a language reload
            // is pending.
            subtitleComponent.Pause();

            yield return WaitForLanguageLoading();

            audioComponent.SetPlayVisibility(true);
            bookView.SetInstantVisibility(true);
            controlsUi.SetInstantVisibility(true);

            ResetUIIdle();

            // The sprite shows play when narration was paused when the settings were opened, and
            // pause otherwise.
            audioComponent.SetPlaySprite(!previousPlayState);

            if (!BookViewSettings.Read.AutoNarrate)
            {
                subtitleComponent.ShowSubtitle(false);
            }

            if (settingsView.Visible)
                yield return ShowAndWaitForAnimation(false, settingsView);

            if (loader.Visual.Visible)
            {
                ShowLoadingState(false);
                yield return new WaitWhile(() => loader.Animating);
            }

            // Settings are saved and logged only when a toggle was changed, and the flag is
            // cleared so the next return does not log again.
            if (settingsHaveChanged)
            {
                AnalyticsPlay("read_pb_play_changed_settings");
                settingsHaveChanged = false;
                SettingsManager.Instance.Save();
            }

            // Without auto-narrate the routine ends here and playback stays paused.
            if (!BookViewSettings.Read.AutoNarrate)
                yield break;

            // Resumes by invoking the pause/play button's click, so its own handlers and its
            // analytics listener run as for a real tap.
            if (previousPlayState)
                audioComponent.ButtonPausePlay.onClick.Invoke();
        }

        protected override IEnumerator ShowSettingsViewRoutine()
        {
            // Must be read before SetPauseButton changes the paused state below.
            previousPlayState = !BookViewSettings.IsPaused;

            subtitleComponent.Pause();

            audioComponent.SetPauseButton(true);

            // Show settings.
            yield return ShowAndWaitForAnimation(true, settingsView);

            // Disable loader and book view.
            loader.SetInstantVisibility(false);
            bookView.SetInstantVisibility(false);
        }

        /// <summary>
        /// Returns at once when no reload is running; otherwise it shows the loader, waits for it
        /// to animate in, and then waits frame by frame until ChangeLanguage clears the flag.
        /// </summary>
        private IEnumerator WaitForLanguageLoading()
        {
            if (!loadingLanguage)
                yield break;

            ShowLoadingState(true);
            yield return new WaitWhile(() => loader.Animating);
            while (loadingLanguage)
                yield return null;
        }
        #endregion

        #region Settings methods
        protected override void InitializeSettings()
        {
            // Clean up existing languages.
            foreach (PenguinToggle toggle in languageTogglesContainer.GetComponentsInChildren<PenguinToggle>())
            {
                Destroy(toggle.gameObject);
            }

            // Turning auto-narrate off hides the pause/play button and drops it from UI sequences;
            // turning it on shows the button only if its UiItem is visible, and sets
            // previousPlayState so that returning to the book starts playback.
            SetupPenguinToggle(anchorAutoNarrate, BookViewSettings.Read.AutoNarrate, isOn =>
            {
                settingsHaveChanged = true;
                BookViewSettings.Read.AutoNarrate = isOn;
                var item = audioComponent.ButtonPausePlay.GetComponent<UiItem>();
                audioComponent.ButtonPausePlay.gameObject.SetActive(isOn && item.Visible);
                item.IgnoreInSequence = !isOn;
                if (isOn)
                    previousPlayState = true;
            }, autoNarrateCanvasChildGroups); 

            SetupPenguinToggle(anchorAutoBrowse, BookViewSettings.Read.AutoPageFlip, isOn =>
            {
                settingsHaveChanged = true;
                BookViewSettings.Read.AutoPageFlip = isOn;
            });

            SetupPenguinToggle(anchorDisplaySubtitles, BookViewSettings.Read.DisplaySubtitles, isOn =>
            {
                settingsHaveChanged = true;
                BookViewSettings.Read.DisplaySubtitles = isOn;
                // Hides the current subtitle so that the new setting applies from the next
                // subtitle shown.
                subtitleComponent.ShowSubtitle(false);
            }, displaySubtitlesCanvasChildGroups);

            SetupPenguinToggle(anchorDisplayDyslexiaFont, BookViewSettings.Read.UseDyslexiaFont, isOn =>
            {
                settingsHaveChanged = true;
                BookViewSettings.Read.UseDyslexiaFont = isOn;
                UseDyslexiaFont(isOn);
            });
        }

        /// <summary>
        /// Font asset and material are swapped together so that the material matches the atlas of
        /// the chosen font.
        /// </summary>
        private void UseDyslexiaFont(bool isOn)
        {
            lblSubtitle.font = isOn ? fontDyslexia : fontDefault;
            lblSubtitle.fontMaterial = isOn ? fontDyslexiaMaterial : fontDefaultMaterial;
        }

        private void SetupLanguageSettings()
        {
            // The section is hidden with zero or one language, but the toggles are still created.
            if (languageList.Count <= 1)
            {
                languageSettings.SetActive(false);
            }

            foreach (var language in languageList)
            {
                var toggle = Instantiate(languageTogglePrefab);
                toggle.UseSound = false;
                toggle.UseOnSoundOnly = true;
                // The label is the first two characters of the locale, upper-cased; for example,
                // "nb-NO" becomes "NB". Substring throws if the locale is shorter than two
                // characters.
                toggle.Label.text = language.Locale.Substring(0, 2).ToUpper();
                toggle.group = languageToggleGroup;
                toggle.Value = language;
                toggle.transform.SetParent(languageTogglesContainer);
                toggle.transform.localScale = Vector3.one;
                // isOn is set before the listener is added, so the initial selection does not
                // start a language change.
                toggle.isOn = language == BookViewSettings.Read.CurrentLanguage;

                toggle.onValueChanged.AddListener(isOn =>
                {
                    // Fires for the toggle switching off as well as for the one switching on; only
                    // the one switching on changes the language.
                    settingsHaveChanged = true;
                    LanguageToggleChanged(toggle);
                });
            }
        }

        private void LanguageToggleChanged(PenguinToggle toggle)
        {
            if (toggle.isOn)
            {
                var value = toggle.Value as Language;
                // A toggle turning on for the language already active does nothing, which avoids
                // reloading audio when the group re-selects it.
                if (value != BookViewSettings.Read.CurrentLanguage)
                {
                    // The index is stored so that a later Load selects the same language.
                    BookViewSettings.Read.CurrentLanguageIndex = languageList.IndexOf(value);
                    BookViewSettings.Read.CurrentLanguage = languageList[BookViewSettings.Read.CurrentLanguageIndex];
                    
                    StartCoroutine(ChangeLanguage());
                }
            }
        }

        /// <summary>
        /// Audio is loaded first, then the subtitles for the new language, and then the subtitle
        /// part list is rebuilt from them; the flag is cleared only after all three steps.
        /// </summary>
        private IEnumerator ChangeLanguage()
        {
            loadingLanguage = true;

            yield return audioComponent.LoadAudioFromPath(assetBundle, BookViewSettings.Read.CurrentLanguage.AudioPath);
            yield return subtitleComponent.LoadSubtitlesAccordingToLanguage(assetBundle);

            subtitleComponent.SetPartList();
            subtitleComponent.ShowSubtitle(false);

            loadingLanguage = false;
        }
        #endregion

        #region Analytics methods
        /// <summary>
        /// Bundle keys come through null-conditional access, so a missing bundle or meta yields
        /// null values instead of an exception; CurrentLanguage, however, must be set.
        /// </summary>
        private void AnalyticsPlay(string eventName)
        {
            PenguinAnalytics.Custom(eventName, new Dictionary<string, object>
            {
                { "update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey },
                { "abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey },
                { "voice_language", BookViewSettings.Read.CurrentLanguage.Locale },
                { "automatic_narration", BookViewSettings.Read.AutoNarrate },
                { "automatic_page_flip", BookViewSettings.Read.AutoPageFlip },
                { "subtitle_enabled", BookViewSettings.Read.DisplaySubtitles },
                { "dyslexia_font_enabled", BookViewSettings.Read.UseDyslexiaFont },
            });
        }
        #endregion
    }
}
