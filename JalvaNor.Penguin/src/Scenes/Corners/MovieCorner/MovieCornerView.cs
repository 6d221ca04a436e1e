/*
 * Plays one video clip from an asset bundle, with a choice of voice language and subtitles. Load
 * reads index.xml from the bundle and splits its language entries into an audio list and a
 * subtitle list. It then resolves the default locale, parses the subtitle text, loads an optional
 * thumbnail and prepares the clip into a RenderTexture. Finally it builds the settings toggles and
 * reveals the content before starting playback. Update polls the player time each frame to show
 * the matching subtitle line, and a language change sets loadingLanguage so that closing the
 * settings panel waits for it before playback resumes. The controls overlay hides itself through a
 * single tracked timer coroutine, and analytics events are sent on open, replay, pause, tap and
 * close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using JalvaNor.Platypus.Util;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Scenes.Corners.Shared;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Controls.Styles;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Object = UnityEngine.Object;

namespace JalvaNor.Penguin.Scenes.Corners.MovieCorner
{
    /// <summary>
    /// Relies on AssetBundleView to fill assetBundle during base.Load; Awake subscribes four
    /// VideoPlayer events that OnDestroy removes again.
    /// </summary>
    public class MovieCornerView : AssetBundleView
    {
        [Header("Views")]
        [SerializeField] private CornerLoader loader;
        [SerializeField] private UiItemBase content;
        [SerializeField] private UiItemBase settingsView;
        /// <summary>
        /// Overlay of playback controls; pnlControlsHideCoroutine holds its pending hide timer so
        /// at most one timer is tracked.
        /// </summary>
        [SerializeField] private UiItemBase pnlControls;
        [SerializeField] private UiItemBase replayView;

        [Header("Controls")]
        [SerializeField] private Button btnShowSettings;
        [SerializeField] private Button btnCloseSettings;
        [SerializeField] private Button btnReplay;
        /// <summary>
        /// Kept in step with playback here: switched on when replaying and off when the clip
        /// reaches its end.
        /// </summary>
        [SerializeField] private Toggle togglePausePlay;

        [Header("Subtitles")]
        [SerializeField] private RectTransform subtitleContainer;
        [SerializeField] private TextMeshProUGUI lblSubtitle;
        /// <summary>
        /// Normal and dyslexia font assets each pair with their material;
        /// UpdateDyslexiaFontSettings swaps font and material together.
        /// </summary>
        [SerializeField] private TMP_FontAsset normalFont;
        [SerializeField] private Material normalFontMaterial;
        [SerializeField] private TMP_FontAsset dyslexiaFont;
        [SerializeField] private Material dyslexiaFontMaterial;

        [Header("Settings")]
        [SerializeField] private PenguinToggle languageTogglePrefab;
        [SerializeField] private ToggleButtonStyle languageTogglePrefabStyle;
        [SerializeField] private RectTransform languageTogglesContainer;
        [SerializeField] private ToggleGroup languageToggleGroup;
        [SerializeField] private RectTransform subtitleLanguageTogglesContainer;
        [SerializeField] private ToggleGroup subtitleLanguageToggleGroup;
        /// <summary>
        /// The anchors provide the settings toggles through GetPrefabObject, and AnalyticsPlay
        /// reads their IsOn state directly.
        /// </summary>
        [SerializeField] private UIPenguinToggleAnchor anchorDisplaySubtitles;
        [SerializeField] private UIPenguinToggleAnchor anchorUseDyslexiaFont;
        [SerializeField] private CanvasGroup useDyslexiaFontCanvasGroup;
        /// <summary>
        /// Deactivated as a group when there is at most one audio language, so the voice choice is
        /// not offered.
        /// </summary>
        [SerializeField] private GameObject[] languageAndDivider;

        [Header("Other")]
        [SerializeField] private VideoPlayer videoPlayer;
        [SerializeField] private AspectRatioFitter fitter;
        [SerializeField] private RawImage videoRenderView;
        [SerializeField] private RawImage thumbnail;

        private string videoUri;

        /// <summary>
        /// Holds languages with AudioTrackIndex of zero or more; subtitleLanguageList holds those
        /// with a non-empty SubtitlePath, so one Language object can sit in both lists.
        /// </summary>
        private readonly List<Language> languageList = new List<Language>();
        private readonly List<Language> subtitleLanguageList = new List<Language>();
        private ushort currentAudioTrackIndex;
        private List<SubtitlePart> subtitlePartList;
        /// <summary>
        /// Resolved by GetLanguage and GetSubtitleLanguage, so each is either an element of its
        /// list or null; toggles compare against them by reference.
        /// </summary>
        private Language currentLanguage;
        private Language currentSubtitleLanguage;
        /// <summary>
        /// Parsed subtitle data queried every frame by Update; it is replaced only after a subtitle
        /// asset loads successfully.
        /// </summary>
        private Subtitle currentSubtitle;

        private bool displaySubtitles;
        private bool useDyslexiaFont;
        /// <summary>
        /// True only when the video was playing as settings opened, so closing resumes playback in
        /// that case and otherwise leaves it paused.
        /// </summary>
        private bool closeSettingsShouldPlayVideo;
        /// <summary>
        /// Set by any settings toggle change and consumed once by CloseSettingsView to send the
        /// changed-settings play event.
        /// </summary>
        private bool settingsHaveChanged;
        private Coroutine pnlControlsHideCoroutine;
        /// <summary>
        /// Starts when the component is created and stops on close; its elapsed time, not the video
        /// time, feeds the watch_percentage event.
        /// </summary>
        private Stopwatch cornerTimer = Stopwatch.StartNew();

        /// <summary>
        /// True only while ChangeLanguage runs; WaitForLanguageLoading polls it each frame.
        /// </summary>
        private bool loadingLanguage;

        /// <summary>
        /// Counts replays within this view instance; it is incremented before sending, so the first
        /// replay reports 1.
        /// </summary>
        private int replayCount;

        /// <summary>
        /// Orders languages by their position in LocaleOrder, with locales not in that list placed
        /// before every listed one and treated as equal among themselves; nulls also sort first.
        /// Example: [TR_TR, unlisted, NL_BE] sorts to [unlisted, NL_BE, TR_TR]. List.Sort is
        /// unstable, so equal entries may change relative order.
        /// </summary>
        private class LanguageComparer : IComparer<Language>
        {
            private static readonly string[] LocaleOrder = {
                AppConstants.LOCALE_NL_BE.ToString(),
                AppConstants.LOCALE_NL_NL.ToString(),
                AppConstants.LOCALE_FR_BE.ToString(),
                AppConstants.LOCALE_TR_TR.ToString()
            };

            public int Compare(Language x, Language y)
            {
                if (x == null && y == null) return 0;
                if (x == null) return -1;
                if (y == null) return 1;

                // Array.IndexOf returns -1 for a locale not in LocaleOrder, which the checks below
                // treat as unlisted.
                int xIndex = Array.IndexOf(LocaleOrder, x.Locale);
                int yIndex = Array.IndexOf(LocaleOrder, y.Locale);

                if (xIndex < 0 && yIndex < 0)
                    return 0;
                if (xIndex < 0)
                    return -1;
                if (yIndex < 0)
                    return 1;

                return xIndex.CompareTo(yIndex);
            }
        }

        /// <summary>
        /// The stored subtitle and dyslexia preferences are read once here, so the settings toggles
        /// built later start from saved values. Loader, content and controls are hidden instantly
        /// so nothing is shown before Load drives them in.
        /// </summary>
        protected override void Awake()
        {
            AppController.Instance.Initialize();

            base.Awake();

            videoPlayer.errorReceived += VideoPlayer_OnErrorReceived;
            videoPlayer.prepareCompleted += VideoPlayer_OnPrepareCompleted;
            videoPlayer.loopPointReached += VideoPlayer_OnFinished;
            videoPlayer.seekCompleted += LogSeekAnalytic;

            displaySubtitles = SettingsManager.Instance.GetBooleanSetting("corner_video_subtitles_enabled");
            useDyslexiaFont = SettingsManager.Instance.GetBooleanSetting("corner_dyslexia_font_enabled");

            loader.SetInstantVisibility(false);
            content.SetInstantVisibility(false);
            pnlControls.SetInstantVisibility(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            videoPlayer.errorReceived -= VideoPlayer_OnErrorReceived;
            videoPlayer.prepareCompleted -= VideoPlayer_OnPrepareCompleted;
            videoPlayer.loopPointReached -= VideoPlayer_OnFinished;
            videoPlayer.seekCompleted -= LogSeekAnalytic;
        }

        protected override void Start()
        {
            base.Start();

            // With this setting off, the settings button is marked IgnoreInSequence and
            // deactivated, so settings cannot be opened at all.
            if (!SettingsManager.Instance.GetBooleanSetting("settings_settings_watch_settings"))
            {
                UiItem uiItem = btnShowSettings.GetComponent<UiItem>();
                if (uiItem != null)
                {
                    uiItem.IgnoreInSequence = true;
                }

                btnShowSettings.gameObject.SetActive(false);
            }

            btnShowSettings.onClick.AddListener(() =>
            {
                // Pauses before showing settings; the flag records whether playback should resume
                // when the panel closes.
                if (videoPlayer.isPlaying)
                {
                    closeSettingsShouldPlayVideo = true;
                }
                videoPlayer.Pause();
                settingsView.SetVisibility(true);
                
                PenguinAnalytics.Custom("watch_open_settings");
            });

            btnCloseSettings.onClick.AddListener(() => {
                // Closing is deferred until any pending language change ends; the inner
                // StartCoroutine is needed because WaitForLanguageLoading accepts a plain Action
                // callback.
                StartCoroutine(WaitForLanguageLoading(() => StartCoroutine(CloseSettingsView())));
            });

            btnReplay.onClick.AddListener(() =>
            {
                // The toggle is switched on before Play so the control shows the playing state as
                // playback restarts.
                togglePausePlay.isOn = true;
                replayView.SetVisibility(false);
                Play();
                ShowPnlControlsAutoHide();

                replayCount++;
                PenguinAnalytics.Custom("watch_replay", new Dictionary<string, object>{ {"value", replayCount} });
            });

            OnClose += () =>
            {
                cornerTimer.Stop();
                // No clip assigned means the video never loaded, so no percentage event is sent.
                if (videoPlayer.clip == null)
                {
                    return;
                }
                // Elapsed corner time in ms divided by clip length in ms, times 100; for example
                // 30000 ms on a 60 s clip gives 50. Loading, pauses and replays all count, so the
                // value can exceed 100.
                float percentage = (float)(100f * cornerTimer.ElapsedMilliseconds / (videoPlayer.clip.length * 1000));
                PenguinAnalytics.Custom("watch_percentage", new Dictionary<string, object>
                {
                    {"title", AppController.Instance.CurrentBundle?.Meta?.Title},
                    {"abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey},
                    {"update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey},
                    {"percentage", percentage}
                });
            };
        }

        /// <summary>
        /// When WaitForLanguageLoading has shown the loader, settings vanish instantly and the
        /// loader animates out before playback resumes; otherwise settings animate away. Either way
        /// the panel ends hidden before the resume-or-show-controls step.
        /// </summary>
        IEnumerator CloseSettingsView()
        {
            if (loader.Visual.Visible)
            {
                settingsView.SetInstantVisibility(false);
                ShowLoadingState(false);
                yield return new WaitWhile(() => loader.Animating);
            }
            else
            {
                settingsView.SetVisibility(false);
            }

            if (closeSettingsShouldPlayVideo)
            {
                Play();
                ShowPnlControlsAutoHide();
            }
            else
            {
                ShowPnlControls();
            }

            // The changed-settings play event is sent at most once per close, then the flag
            // resets.
            if (settingsHaveChanged)
            {
                AnalyticsPlay("watch_play_changed_settings");
                settingsHaveChanged = false;
            }

            closeSettingsShouldPlayVideo = false;
        }

        /// <summary>
        /// Runs the callback in the same frame when no language load is pending. Otherwise it shows
        /// the loader, waits for its animation, then polls every frame until loadingLanguage
        /// clears.
        /// </summary>
        private IEnumerator WaitForLanguageLoading(Action isDone)
        {
            if (!loadingLanguage)
            {
                isDone?.Invoke();
                yield break;
            }

            ShowLoadingState(true);
            yield return new WaitWhile(() => loader.Animating);
            
            while (loadingLanguage)
            {
                yield return null;
            }

            isDone?.Invoke();
        }

        protected override void ShowComplete()
        {
            UnityEngine.Debug.Log("[Movie Corner] Show complete");
            base.ShowComplete();
        }

        public override void VisualShow()
        {
            base.VisualShow();

            // Keeps the screen awake while the view is visible; VisualHide restores the system
            // setting.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        public override void VisualHide()
        {
            base.VisualHide();

            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        /// <summary>
        /// Back is ignored while the loader is visible or animating, so the view cannot be left
        /// mid-load or mid-transition.
        /// </summary>
        public override void OnBackPressed()
        {
            if (loader.Visible || loader.Animating)
            {
                return;
            }

            base.OnBackPressed();
        }

        protected override IEnumerator Load()
        {
            content.SetInstantVisibility(false);
            // Loader content comes from the view meta, falling back to CornerLoader.Data.Invalid
            // when absent.
            loader.Setup(ViewData.GetMeta("cornerloader.data", CornerLoader.Data.Invalid));
            ShowLoadingState(true);
            yield return base.Load();

            // A null assetBundle after base.Load means the bundle failed to load, so the view
            // closes instead of continuing.
            if (assetBundle == null)
            {
                Close();
                yield break;
            }

            AssetBundleRequest assetBundleIndexRequest = assetBundle.LoadAssetAsync<TextAsset>("index.xml");
            yield return assetBundleIndexRequest;
            TextAsset indexData = assetBundleIndexRequest.asset as TextAsset;
            // Without index.xml the loader is hidden and the exception dialog shown, and Load
            // stops.
            if (indexData == null)
            {
                PLog.Error("The assetBundle did not contain an index.xml");
                ShowLoadingState(false);
                AppController.Instance.ShowExceptionDialog();
                yield break;
            }

            var indexDoc = new XmlDocument();
            indexDoc.LoadXml(indexData.text);

            // Selects every language element at any depth; each entry is routed into the audio
            // list, the subtitle list, both or neither.
            XmlNodeList languages = indexDoc.SelectNodes("//language");
            if (languages != null)
            {
                for (int i = 0; i < languages.Count; i++)
                {
                    var language = Language.ParseFromXmlNode(languages[i]);
                    if (language.AudioTrackIndex >= 0)
                    {
                        languageList.Add(language);
                    }
                    if (!string.IsNullOrEmpty(language.SubtitlePath))
                    {
                        subtitleLanguageList.Add(language);
                    }
                }
            }

            // The default locale is NL_BE; if the bundle lacks it, the first entry of each list is
            // used. LoadAudio only picks the language, and PrepareVideo applies its track later.
            yield return LoadAudio(AppConstants.LOCALE_NL_BE.ToString());
            yield return LoadSubs(AppConstants.LOCALE_NL_BE.ToString());

            // The overlay is optional: a missing element leaves the thumbnail untouched, while a
            // missing asset makes SetThumbnail hide it.
            string overlayPath = indexDoc.SelectSingleNode("//video-overlay")?.InnerText;
            if (overlayPath != null)
            {
                AssetBundleRequest thumbnailRequest = assetBundle.LoadAssetAsync<Texture2D>(overlayPath);
                yield return thumbnailRequest;
                SetThumbnail(thumbnailRequest.asset as Texture2D);
            }

            // The clip path comes from the first video element; a null asset makes PrepareVideo
            // log and return without preparing.
            AssetBundleRequest videoRequest = assetBundle.LoadAssetAsync<VideoClip>(indexDoc.SelectSingleNode("//video")?.InnerText);
            yield return videoRequest;
            PrepareVideo(videoRequest.asset as VideoClip);

            // Set settings only once the video is prepared to make sure that the audiotracks are available
            InitSettings();

            // Waits for the loader animation, hides the loader and fades content in, then waits
            // for both animations before starting playback.
            yield return new WaitWhile(() => loader.Animating);
            content.SetInstantVisibility(false);
            ShowLoadingState(false);
            content.SetVisibility(true);
            yield return new WaitWhile(() => loader.Animating);
            yield return new UiItemBase.WaitForAnimationToComplete(content);
            Play();
            ShowPnlControlsAutoHide();

            AnalyticsPlay("watch_play_base_settings");

            // The toggles were created with UseSound false while their initial isOn was set; sound
            // is enabled only after that setup.
            for (int i = 0; i < languageTogglesContainer.childCount; i++)
            {
                languageTogglesContainer.GetChild(i).GetComponent<PenguinToggle>().UseSound = true;
            }
            for (int i = 0; i < subtitleLanguageTogglesContainer.childCount; i++)
            {
                subtitleLanguageTogglesContainer.GetChild(i).GetComponent<PenguinToggle>().UseSound = true;
            }
        }

        /// <summary>
        /// Only resolves currentLanguage without touching the player; written as an iterator so it
        /// chains with yield return like LoadSubs.
        /// </summary>
        private IEnumerator LoadAudio(string locale)
        {
            currentLanguage = GetLanguage(locale);
            if (currentLanguage == null)
            {
                PLog.Error("Failed to get any language.");
                ShowLoadingState(false);
                AppController.Instance.ShowExceptionDialog();
                yield break;
            }
        }

        /// <summary>
        /// Resolves the subtitle language, loads its text asset asynchronously and parses it into a
        /// new Subtitle. On any failure the loader is hidden, the exception dialog is shown and the
        /// earlier currentSubtitle stays in place.
        /// </summary>
        private IEnumerator LoadSubs(string locale)
        {
            currentSubtitleLanguage = GetSubtitleLanguage(locale);
            if (currentSubtitleLanguage == null)
            {
                PLog.Error("Failed to get any subtitle language.");
                ShowLoadingState(false);
                AppController.Instance.ShowExceptionDialog();
                yield break;
            }

            AssetBundleRequest assetBundleRequest = assetBundle.LoadAssetAsync<TextAsset>(currentSubtitleLanguage.SubtitlePath);
            yield return assetBundleRequest;
            TextAsset subtitleData = assetBundleRequest.asset as TextAsset;
            if (subtitleData == null)
            {
                PLog.Error($"Failed to load subtitle '{currentSubtitleLanguage.SubtitlePath}'");
                ShowLoadingState(false);
                AppController.Instance.ShowExceptionDialog();
                yield break;
            }

            currentSubtitle = new Subtitle();
            currentSubtitle.Load(subtitleData.text);
        }

        /// <summary>
        /// Only runs while playing; a time with no subtitle part yields empty text, which clears
        /// the label between cues. While paused the last text stays shown.
        /// </summary>
        private void Update()
        {
            if (displaySubtitles && videoPlayer.isPlaying && currentSubtitle != null)
            {
                SubtitlePart subtitlePart = currentSubtitle.GetSubtitlePart((float)videoPlayer.time);
                lblSubtitle.text = subtitlePart != null ? subtitlePart.Text : "";
            }
        }

        protected override void ShowLoadingState(bool loading)
        {
            loader.SetVisibility(loading);
        }

        private void SetThumbnail(Texture2D thumbnailTex2D)
        {
            if (thumbnailTex2D == null)
            {
                thumbnail.gameObject.SetActive(false);
                PLog.Error("Thumbnail is null!");
                return;
            }

            thumbnail.texture = thumbnailTex2D;
            // The thumbnail carries its own AspectRatioFitter, sized from the texture's aspect
            // ratio.
            thumbnail.GetComponent<AspectRatioFitter>().aspectRatio = thumbnailTex2D.AspectRatio();
            thumbnail.gameObject.SetActive(true);
        }

        /// <summary>
        /// Display ratio is width over height scaled by the pixel aspect ratio: 1920x1080 at 1/1
        /// gives 1.78, and 1440x1080 at 4/3 also gives 1.78.
        /// </summary>
        private void PrepareVideo(VideoClip clip)
        {
            if (clip == null)
            {
                PLog.Error("Watch clip is null!");
                return;
            }

            // log video-info
            LogVideoData(clip);

            // output
            uint w = clip.width;
            int h = (int)clip.height;
            float r = (int)w * 1f / h * (clip.pixelAspectRatioNumerator / (float)clip.pixelAspectRatioDenominator);
            
            // The render target matches the clip's pixel size with a 24-bit depth buffer and is
            // shared by the player output and the on-screen RawImage.
            var aTexture = new RenderTexture((int)w, h, 24);

            fitter.aspectRatio = r;
            videoRenderView.texture = aTexture;
            videoPlayer.targetTexture = aTexture;

            // clip
            videoPlayer.clip = clip;
            // The audio track is chosen before Prepare, while the player is not playing, since
            // UpdateAudioTrack refuses to switch during playback.
            UpdateAudioTrack(currentLanguage);

            // pause on prepared
            videoPlayer.playOnAwake = false;
            // With playOnAwake off, preparing does not start playback; Load calls Play only after
            // the content animation.
            videoPlayer.Prepare();
        }

        /// <summary>
        /// Routes audio to the AudioSource on the player object using the language's track index,
        /// or track 0 when no language is known. With the invert setting the index is mirrored,
        /// e.g. 3 tracks: index 0 becomes 2 and 2 becomes 0.
        /// </summary>
        private void UpdateAudioTrack(Language language)
        {
            if (videoPlayer.isPlaying)
            {
                PLog.Warning("Trying to change the video language, but the video is still playing.");
                return;
            }

            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            AudioSource source = videoPlayer.gameObject.GetComponent<AudioSource>(true);
            ushort audioTrackIndex;
            if (language != null)
            {
                audioTrackIndex = (ushort)language.AudioTrackIndex;
            }
            else
            {
                PLog.Warning("No current language was available, playing the first audio track");
                audioTrackIndex = 0;
            }

            if (SettingsManager.Instance.GetBooleanSetting("settings_settings_watch_invert_languages"))
            {
                audioTrackIndex = (ushort)(videoPlayer.clip.audioTrackCount - 1 - audioTrackIndex);
            }

            videoPlayer.SetTargetAudioSource(audioTrackIndex, source);
        }

        /// <summary>
        /// Once prepared, the controls are shown with auto-hide and each audio track's language
        /// code is logged for debugging.
        /// </summary>
        private void VideoPlayer_OnPrepareCompleted(VideoPlayer source)
        {
            // video loaded succesfully, handle more stuff
            ShowPnlControlsAutoHide();

            for (ushort i = 0; i < source.audioTrackCount; i++)
            {
                PLog.Debug($"Language audiotrack {i}: '{source.GetAudioLanguageCode(i)}'");
            }
        }

        private void VideoPlayer_OnErrorReceived(VideoPlayer source, string message)
        {
            PLog.Error($"Videoplayer error: {message}");
        }

        /// <summary>
        /// At the clip end the pause/play toggle is switched off and the controls stay visible with
        /// no hide timer, so replay is reachable.
        /// </summary>
        private void VideoPlayer_OnFinished(VideoPlayer source)
        {
            togglePausePlay.isOn = false;
            ShowPnlControls();
        }

        /// <summary>
        /// Returns the first exact locale match, else the list's first entry, and null only for an
        /// empty list. The first entry follows document order before InitSettings sorts, comparer
        /// order afterwards.
        /// </summary>
        private Language GetLanguage(string locale)
        {
            foreach (Language language in languageList)
            {
                if (language.Locale == locale)
                {
                    return language;
                }
            }

            if (languageList.Count > 0)
            {
                return languageList[0];
            }

            return null;
        }

        private Language GetSubtitleLanguage(string locale)
        {
            foreach (Language language in subtitleLanguageList)
            {
                if (language.Locale == locale)
                {
                    return language;
                }
            }

            if (subtitleLanguageList.Count > 0)
            {
                return subtitleLanguageList[0];
            }

            return null;
        }

        /// <summary>
        /// Reacts only to a toggle turning on, so the group switching the previous one off triggers
        /// nothing; reselecting the current language does nothing.
        /// </summary>
        private void LanguageToggleChanged(PenguinToggle toggle)
        {
            if (toggle.isOn)
            {
                var language = toggle.Value as Language;
                if (language != null && language != currentLanguage)
                {
                    // select different language
                    StartCoroutine(ChangeLanguage(language.Locale));
                }
            }
        }

        private void SubtitleLanguageToggleChanged(PenguinToggle toggle)
        {
            if (toggle.isOn)
            {
                var language = toggle.Value as Language;
                if (language != null && language != currentSubtitleLanguage)
                {
                    // select different language
                    StartCoroutine(ChangeSubtitleLanguage(language.Locale));
                }
            }
        }

        /// <summary>
        /// Selecting a voice language also reloads subtitles for the same locale. The player is
        /// stopped because UpdateAudioTrack refuses while playing, and loadingLanguage clears only
        /// after the new track is set.
        /// </summary>
        private IEnumerator ChangeLanguage(string locale)
        {
            loadingLanguage = true;
            yield return LoadAudio(locale);
            yield return LoadSubs(locale);

            videoPlayer.Stop();
            UpdateAudioTrack(currentLanguage);
            loadingLanguage = false;
        }

        /// <summary>
        /// Shows the loader around the subtitle load but leaves loadingLanguage untouched, so
        /// closing settings does not wait for it.
        /// </summary>
        private IEnumerator ChangeSubtitleLanguage(string locale)
        {
            ShowLoadingState(true);
            yield return LoadSubs(locale);
            ShowLoadingState(false);
        }

        /// <summary>
        /// Rebuilds both toggle lists from the sorted language lists and hides the voice section
        /// when there is at most one audio language. Each listener is added after the initial isOn
        /// is assigned, so the initial selection does not mark settings as changed.
        /// </summary>
        private void InitSettings()
        {
            // clear any previous language setting
            foreach (PenguinToggle child in languageTogglesContainer.GetComponentsInChildren<PenguinToggle>())
            {
                Destroy(child.gameObject);
            }

            foreach (PenguinToggle child in subtitleLanguageTogglesContainer.GetComponentsInChildren<PenguinToggle>())
            {
                Destroy(child.gameObject);
            }

            languageList.Sort(new LanguageComparer());
            subtitleLanguageList.Sort(new LanguageComparer());

            if (languageList.Count <= 1)
            {
                languageAndDivider.ForEach(obj => obj.SetActive(false));
            }
            
            foreach (Language language in languageList)
            {
                PenguinToggle toggle = Instantiate(languageTogglePrefab, languageTogglesContainer, false);
                toggle.UseSound = false;
                toggle.UseOnSoundOnly = true;
                toggle.Style = languageTogglePrefabStyle;
                // The label is the first two locale characters upper-cased; a locale shorter than
                // two characters makes Substring throw ArgumentOutOfRangeException.
                toggle.Label.text = language.Locale.Substring(0, 2).ToUpper();
                toggle.group = languageToggleGroup;
                toggle.Value = language;
                toggle.transform.localScale = Vector3.one;
                toggle.isOn = language == currentLanguage;
                toggle.onValueChanged.AddListener(isOn =>
                {
                    settingsHaveChanged = true;
                    LanguageToggleChanged(toggle);
                });
            }

            foreach (Language language in subtitleLanguageList)
            {
                PenguinToggle toggle = Instantiate(languageTogglePrefab, subtitleLanguageTogglesContainer, false);
                toggle.UseSound = false;
                toggle.UseOnSoundOnly = true;
                toggle.Style = languageTogglePrefabStyle;
                toggle.Label.text = language.Locale.Substring(0, 2).ToUpper();
                toggle.group = subtitleLanguageToggleGroup;
                toggle.Value = language;
                toggle.transform.localScale = Vector3.one;
                toggle.isOn = language == currentSubtitleLanguage;
                toggle.onValueChanged.AddListener(isOn =>
                {
                    settingsHaveChanged = true;
                    SubtitleLanguageToggleChanged(toggle);
                });
            }
            
            // Subtitle and dyslexia toggles apply their change at once and persist it through
            // SettingsManager, saving on every change.
            PenguinToggle toggleDisplaySubtitles = anchorDisplaySubtitles.GetPrefabObject<PenguinToggle>();
            toggleDisplaySubtitles.isOn = displaySubtitles;
            toggleDisplaySubtitles.onValueChanged.AddListener(isOn =>
            {
                settingsHaveChanged = true;
                displaySubtitles = isOn;
                UpdateSubtitleSettings();
                SettingsManager.Instance.SetBooleanSetting("corner_video_subtitles_enabled", isOn);
                SettingsManager.Instance.Save();
            });

            PenguinToggle toggleUseDyslexiaFont = anchorUseDyslexiaFont.GetPrefabObject<PenguinToggle>();
            toggleUseDyslexiaFont.isOn = useDyslexiaFont;
            toggleUseDyslexiaFont.onValueChanged.AddListener(isOn =>
            {
                settingsHaveChanged = true;
                useDyslexiaFont = isOn;
                UpdateDyslexiaFontSettings();
                SettingsManager.Instance.SetBooleanSetting("corner_dyslexia_font_enabled", isOn);
                SettingsManager.Instance.Save();
            });

            // Applies the stored preferences to the subtitle container and font before the user
            // touches any toggle.
            UpdateSubtitleSettings();
            UpdateDyslexiaFontSettings();
        }

        /// <summary>
        /// Hides subtitles when disabled, and dims the dyslexia option to 0.3 alpha and makes it
        /// non-interactive, since it only affects subtitles.
        /// </summary>
        private void UpdateSubtitleSettings()
        {
            subtitleContainer.gameObject.SetActive(displaySubtitles);
            useDyslexiaFontCanvasGroup.interactable = displaySubtitles;
            useDyslexiaFontCanvasGroup.alpha = displaySubtitles ? 1f : 0.3f;
        }

        private void UpdateDyslexiaFontSettings()
        {
            lblSubtitle.font = useDyslexiaFont ? dyslexiaFont : normalFont;
            lblSubtitle.fontMaterial = useDyslexiaFont ? dyslexiaFontMaterial : normalFontMaterial;
        }

        private static void LogVideoData(VideoClip clip)
        {
            PLog.Debug("Watch clip data:");
            PLog.Debug($"original path: '{clip.originalPath}'");
            PLog.Debug($"name: '{clip.name}'");
            PLog.Debug($"dimension: {clip.width}x{clip.height}");
            PLog.Debug($"length: '{clip.length}'");
            PLog.Debug($"audio tracks: '{clip.audioTrackCount}'");
        }

        private void Play()
        {
            videoPlayer.Play();
        }

        /// <summary>
        /// Pausing keeps the controls shown with no timer, while resuming schedules them to hide
        /// after 5 seconds.
        /// </summary>
        public void ToggleVideoPlayPause()
        {
            if (videoPlayer.isPlaying)
            {
                videoPlayer.Pause();
                ShowPnlControls();
                PenguinAnalytics.Custom("watch_paused", new Dictionary<string, object>{ {"value", true} });
            }
            else
            {
                Play();
                HidePnlControls(5);
                PenguinAnalytics.Custom("watch_paused", new Dictionary<string, object>{ {"value", false} });
            }
        }

        /// <summary>
        /// Cancels any pending hide timer so the controls stay visible until something hides them.
        /// </summary>
        public void ShowPnlControls()
        {
            if (pnlControlsHideCoroutine != null)
            {
                StopCoroutine(pnlControlsHideCoroutine);
                pnlControlsHideCoroutine = null;
            }
            pnlControls.SetVisibility(true);
        }

        public void ShowPnlControlsAutoHide()
        {
            pnlControls.SetVisibility(true);
            HidePnlControls(5.0f);
        }

        /// <summary>
        /// Visible controls hide after a zero-second wait, which still takes a frame; hidden
        /// controls show with auto-hide and log a tap event.
        /// </summary>
        public void TogglePnlControls()
        {
            if (pnlControls.Visible)
            {
                HidePnlControls(0);
            }
            else
            {
                ShowPnlControlsAutoHide();
                PenguinAnalytics.Custom("watch_screen_tap");
            }
        }

        /// <summary>
        /// Stops the previous timer first so only the latest delay counts: a 5 s hide at t=0
        /// followed by another at t=3 hides at t=8.
        /// </summary>
        public void HidePnlControls(float time)
        {
            if (pnlControlsHideCoroutine != null)
            {
                StopCoroutine(pnlControlsHideCoroutine);
                pnlControlsHideCoroutine = null;
            }
            pnlControlsHideCoroutine = StartCoroutine(HidePnlControlsCoroutine(time));
        }

        /// <summary>
        /// Clears the handle after hiding so ShowPnlControls and HidePnlControls see no pending
        /// timer.
        /// </summary>
        IEnumerator HidePnlControlsCoroutine(float time)
        {
            yield return new WaitForSeconds(time);

            pnlControls.SetVisibility(false);
            pnlControlsHideCoroutine = null;
        }

        private void LogSeekAnalytic(VideoPlayer source)
        {
        }
        
        /// <summary>
        /// Reads subtitle and font state from the anchors' toggles and the voice locale from
        /// currentLanguage, together with the bundle keys from AppController.
        /// </summary>
        private void AnalyticsPlay(string eventName)
        {
            PenguinAnalytics.Custom(eventName, new Dictionary<string, object>
            {
                {"update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey},
                {"abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey},
                {"voice_language", currentLanguage.Locale},
                {"subtitle_enabled", anchorDisplaySubtitles.IsOn},
                {"dyslexia_font_enabled", anchorUseDyslexiaFont.IsOn}
            });
        }
    }
}
