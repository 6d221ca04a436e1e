/*
 * Keeps subtitle text in step with the narration audio for the two visible book pages, and
 * advances the book when narration ends. Loading reads the subtitle asset for the current
 * language. Restart then builds the part list for the spread and positions the audio at its first
 * part. SyncSubtitles polls the audio time every frame and moves to the next part after a short
 * gap. After the last part it either flips the page or pauses. Pause stops the audio and every
 * coroutine on this component, so pending delayed plays and flips are cancelled too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.NarrationCorner
{
    [RequireComponent(typeof(BookView))]
    [RequireComponent(typeof(BookViewAudio))]
    public class BookViewSubtitles : BookViewComponent
    {
        private const float SUBTITLE_Y_POSITION_FROM_BOOK_BOTTOM = 25f;
        /// <summary>
        /// Seconds of silence before each subtitle part starts, and the delay before an automatic
        /// page flip.
        /// </summary>
        private const float TIME_BETWEEN_SUBTITLE_PARTS = 1.5f;

        [SerializeField] private BookViewAudio audioComponent;

        [Header("Subtitles")]
        [SerializeField] private RectTransform subtitleContainer;

        [SerializeField] private TextMeshProUGUI lblSubtitle;

        private int currentSubtitlePartIndex;
        private List<SubtitlePart> subtitlePartList;
        private Subtitle currentSubtitle;
        Coroutine syncRoutine;

        private bool IsSubtitleVisible => subtitleContainer.gameObject.activeSelf;

        public override void Initialize()
        {
            base.Initialize();

            audioComponent.ButtonPausePlay.onClick.AddListener(() => {
                // on is true when this click should pause, so the button sprite is set before
                // Pause or Play runs.
                var on = !BookViewSettings.IsPaused;
                audioComponent.SetPauseButton(on);
                if (on) Pause();
                else Play();
            });
        }

        public override IEnumerator Load(AssetBundle assetBundle, XmlDocument doc)
        {
            yield return base.Load(assetBundle, doc);
            yield return LoadSubtitlesAccordingToLanguage(assetBundle);

            // Resets to the first paper and runs the same per-page setup as after a flip, then
            // starts the polling loop if none is running.
            bookViewComponent.BookPro.CurrentPaper = 0;
            ShowSubtitle(false);
            OnFlipComplete();
            StartSync();
        }

        public IEnumerator LoadSubtitlesAccordingToLanguage(AssetBundle assetBundle)
        {
            var subtitlePath = BookViewSettings.Read.CurrentLanguage.SubtitlePath;
            AssetBundleRequest assetBundleRequest = assetBundle.LoadAssetAsync<TextAsset>(subtitlePath);
            yield return assetBundleRequest;

            // The as cast gives null for a missing or non-text asset; the error is reported and
            // currentSubtitle keeps its previous value.
            var subtitle = assetBundleRequest.asset as TextAsset;
            if (subtitle == null) {
                bookViewComponent.CatchError("Failed to load subtitle '" + subtitlePath + "'.");
                yield break;
            }

            currentSubtitle = new Subtitle();
            currentSubtitle.Load(subtitle.text);
        }

        protected override void OnBeginFlip() { }

        protected override void OnTween(float progress) { }

        public override void OnFlipComplete()
        {
            ShowSubtitle(false);

            if (BookViewSettings.Read.AutoNarrate) {
                audioComponent.SetPauseButton(false);
                audioComponent.Play();
            }

            // Cancels delayed plays and flips left over from the previous page before Restart sets
            // up the new one.
            StopAllCoroutines();
            Restart();
        }

        protected override void OnCancelFlip() { }

        void Restart()
        {
            // The pause state is read before Pause runs so it can be restored at the later
            // assignment when auto narration is on.
            var isPaused = BookViewSettings.IsPaused;
            Pause();
            audioComponent.SetPlaySprite(isPaused);

            SetPartList();
            // -1 marks a spread with no parts; the sync loop ignores playing audio while the index
            // is negative.
            currentSubtitlePartIndex = -1;
            if (subtitlePartList.Count > 0) {
                currentSubtitlePartIndex = 0;
                // Without auto narration, the audio is seeked to the first part and then paused
                // with the subtitle hidden, so pressing play starts at that part.
                if (!BookViewSettings.Read.AutoNarrate) {
                    Play(subtitlePartList[currentSubtitlePartIndex]);
                    Pause();

                    StopAllCoroutines();
                    ShowSubtitle(false);
                    return;
                }

                BookViewSettings.IsPaused = isPaused;
                Play(subtitlePartList[currentSubtitlePartIndex], TIME_BETWEEN_SUBTITLE_PARTS);
            }
            else {
                // An empty spread flips by itself only when both auto narration and auto page flip
                // are on; otherwise it waits paused.
                if (BookViewSettings.Read.AutoNarrate &&
                    BookViewSettings.Read.AutoPageFlip) {
                    StartDelayedFlipRoutine();
                }
                else {
                    audioComponent.SetPauseButton(true);
                    Pause();
                }
            }
        }

        void StartDelayedFlipRoutine()
        {
            Pause();
            StartCoroutine(bookViewComponent.FlipRightPageDelayed(TIME_BETWEEN_SUBTITLE_PARTS));
        }

        void StartSync()
        {
            audioComponent.SetPlayVisibility(true);

            if (syncRoutine != null)
                return;

            syncRoutine = StartCoroutine(SyncSubtitles());
        }

        void StopSync()
        {
            if (syncRoutine != null) {
                StopCoroutine(syncRoutine);
                syncRoutine = null;
            }
        }

        public void Pause()
        {
            audioComponent.Pause();
            audioComponent.SetPauseButton(true);

            StopSync();
            StopAllCoroutines();
        }

        /// <summary>
        /// With a null part, audio resumes from its current time and the shown text is unchanged.
        /// </summary>
        void Play(SubtitlePart part = null)
        {
            if (part != null) {
                audioComponent.Source.time = part.Start;
                ShowSubtitle(part.Text);
            }

            audioComponent.Play();
            audioComponent.SetPauseButton(false);

            StartSync();
        }

        void Play(SubtitlePart part, float delay)
        {
            // With a delay, the audio is seeked at once while the subtitle stays hidden until
            // InternalPlayDelayed fires.
            ShowSubtitle(false);
            audioComponent.Pause();
            if (delay > 0f) {
                audioComponent.Source.time = part.Start;
                StartCoroutine(InternalPlayDelayed(part, delay));
            }
            else
                Play(part);
        }

        IEnumerator InternalPlayDelayed(SubtitlePart part, float delay)
        {
            yield return new WaitForSeconds(delay);
            // A pause during the wait cancels this play.
            if (!BookViewSettings.IsPaused) Play(part);
        }

        void ShowSubtitle(string text)
        {
            // With subtitles turned off, the container is hidden whatever text is passed.
            if (!BookViewSettings.Read.DisplaySubtitles) ShowSubtitle(false);
            else {
                lblSubtitle.text = text;
                ShowSubtitle(true);
            }
        }

        public void ShowSubtitle(bool show)
        {
            subtitleContainer.gameObject.SetActive(show);
        }

        public void SetPartList()
        {
            // Concatenates the parts of the page before CurrentPage and of CurrentPage, so
            // CurrentPage 4 yields page 3's parts followed by page 4's.
            subtitlePartList = currentSubtitle.GetSubtitleParts(bookViewComponent.CurrentPage - 1);
            subtitlePartList.AddRange(currentSubtitle.GetSubtitleParts(bookViewComponent.CurrentPage));
        }

        /// <summary>
        /// Returns the first part whose End is after the audio time, or -1 if all have ended; with
        /// ends 2.0 and 5.0 and time 3.1 it returns 1.
        /// </summary>
        int GetPartIndex()
        {
            if (subtitlePartList == null)
                SetPartList();

            for (int i = 0; i < subtitlePartList.Count; i++) {
                if (audioComponent.Source.time < subtitlePartList[i].End) {
                    return i;
                }
            }

            return -1;
        }

        IEnumerator SyncSubtitles()
        {
            // Settings are captured once per loop start, so later changes apply only after
            // StartSync runs again.
            var showSubs = BookViewSettings.Read.DisplaySubtitles;
            var autoPageFlip = BookViewSettings.Read.AutoPageFlip;
            var autoNarrate = BookViewSettings.Read.AutoNarrate;

            while (true) {
                if (audioComponent.Source.isPlaying && subtitlePartList != null && currentSubtitlePartIndex >= 0) {
                    // Once audio passes the current part's end, the next part is started after the
                    // gap; after the last part the loop ends with a flip or a pause.
                    if (audioComponent.Source.time > subtitlePartList[currentSubtitlePartIndex].End) {
                        if (subtitlePartList.Count > currentSubtitlePartIndex + 1) {
                            Play(subtitlePartList[++currentSubtitlePartIndex], TIME_BETWEEN_SUBTITLE_PARTS);
                        }
                        else {
                            ShowSubtitle(false);

                            if (autoNarrate && autoPageFlip) {
                                StartDelayedFlipRoutine();
                                yield break;
                            }
                            else {
                                Pause();
                                yield break;
                            }
                        }
                    }
                    else {
                        // Inside a part, a hidden container that should be visible is refilled
                        // from the part matching the audio time, for example after a delayed start
                        // or a resume.
                        if (showSubs && !IsSubtitleVisible) {
                            currentSubtitlePartIndex = GetPartIndex();
                            ShowSubtitle(subtitlePartList[currentSubtitlePartIndex].Text);
                        }
                    }
                } else {
                    // When audio is not playing and the spread has no parts, the per-page setup
                    // runs again.
                    if (subtitlePartList != null && subtitlePartList.Count <= 0) {
                        OnFlipComplete();
                        Restart();
                        yield break;
                    }
                }

                // Polls once per frame.
                yield return null;
            }
        }
    }
}
