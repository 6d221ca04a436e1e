/*
 * Plays back a saved theatre recording framed by animated curtains. Awake creates the stage from a
 * prefab and hides every panel. Load shows the closed curtains and loads the static SaveFile from
 * the asset bundle into the stage's player, and a follow-up coroutine then lifts the curtains and
 * starts playback. Player events update the time labels and progress fill. Reaching the loop point
 * shows the replay/delete overlay. Going back drops the curtain before leaving and skips the
 * recording view in the history.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner.Scripts;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner {
    public class TheatrePlayerView : AssetBundleView {
        [FormerlySerializedAs("loader"), Header("Views")]
        [SerializeField] private UiItemBase pnlOverlay;
        [SerializeField] private UiItemBase pnlControls;
        [SerializeField] private UiItemBase closeButtonView;
        
        [Header("Buttons")]
        [SerializeField] private PenguinButton closeButton;
        [SerializeField] private PenguinButton overlayPlayButton;
        [SerializeField] private PenguinButton overlayDeleteButton;

        [SerializeField] private TheatrePlayerProgressBar theatrePlayerProgressBar;
        [SerializeField] private Image progress;

        [SerializeField] private TextMeshProUGUI lblCurrentTime;
        [SerializeField] private TextMeshProUGUI lblMaxTime;

        [Header("Stage")]
        [SerializeField] private TheatreStage theatreStagePrefab;
        private TheatreStage theatreStage;

        [Header("Curtains")]
        [SerializeField] private UIAnchor curtainsAnchor;

        /// <summary>
        /// Looks up the Curtains from the anchor on first use and caches it in the curtains field,
        /// so later calls reuse that instance.
        /// </summary>
        private Curtains Curtains {
            get {
                if (curtains == null) {
                    curtains = curtainsAnchor.GetPrefabObject<Curtains>();
                }

                return curtains;
            }
        }

        /// <summary>
        /// Read by Load and by the delete confirmation. Because it is static, it is shared by every
        /// instance and must hold the wanted recording before Load runs.
        /// </summary>
        public static TheatreSaveFile SaveFile;
        private Curtains curtains;

        /// <summary>
        /// Counts overlay replays for the lifetime of this view and is sent as the analytics value.
        /// </summary>
        private int replayCount;
        
        protected override void Awake() {
            base.Awake();

            // Created without a parent, so it is not destroyed with this view; OnDestroy destroys
            // it explicitly. It must exist before OnEnable subscribes to its Player.
            theatreStage = Instantiate(theatreStagePrefab);

            pnlOverlay.SetInstantVisibility(false);
            pnlControls.SetInstantVisibility(false);
            closeButtonView.SetInstantVisibility(false);
        }

        private void OnEnable() {
            theatreStage.Player.OnTimeUpdate += OnPlayerTimeUpdate;
            theatreStage.Player.OnLoopPointReached += OnPlayerLoopPointReached;
            
            theatrePlayerProgressBar.OnRequestSkip += OnPlayerProgressBarRequestSkip;
            
            overlayPlayButton.onClick.AddListener(PressOverlayPlay);
            overlayDeleteButton.onClick.AddListener(PressOverlayDeleteButton);
        }

        private void OnDisable() {
            theatreStage.Player.OnTimeUpdate -= OnPlayerTimeUpdate;
            theatreStage.Player.OnLoopPointReached -= OnPlayerLoopPointReached;
            
            theatrePlayerProgressBar.OnRequestSkip -= OnPlayerProgressBarRequestSkip;
            
            overlayPlayButton.onClick.RemoveListener(PressOverlayPlay);
            overlayDeleteButton.onClick.RemoveListener(PressOverlayDeleteButton);
        }
        
        protected override void OnDestroy() {
            base.OnDestroy();
            
            if (theatreStage != null) {
                Destroy(theatreStage.gameObject);
            }

            StorageManager.Instance.ClearTempFolder();
        }

        public override void OnBackPressed() {
            // Works on a copy of the history and removes only the last recording-view entry, so
            // going back skips over it.
            List<ViewController.HistoryEntry> newHistory = new List<ViewController.HistoryEntry>(ViewController.Instance.ViewHistory);
            int recordViewIndex = newHistory.FindLastIndex((entry) => entry.ViewType == typeof(TheatreRecordingView));
            if (recordViewIndex >= 0) {
                PLog.Info("Coming from record view, removing it from the history");
                newHistory.RemoveAt(recordViewIndex);
                ViewController.Instance.SetHistory(newHistory);
            }

            // The base back navigation is deferred until the curtain has dropped and one more
            // second has passed.
            StartCoroutine(ReturnRoutine(() => { base.OnBackPressed(); }));
        }

        private IEnumerator ReturnRoutine(Action onComplete) {
            // Blocks all UI input while the closing animation runs.
            GraphicsRaycaster.enabled = false;
            closeButton.GetComponent<UiItemBase>(true).SetVisibility(false);
            pnlOverlay.SetVisibility(false);
            pnlControls.SetVisibility(false);
            closeButtonView.SetVisibility(false);

            // Returns hidden side curtains to their default state before the big curtain is
            // dropped.
            if (!Curtains.SideAnimation.Visible) {
                Curtains.OpenDefault();
            }
            Curtains.DropCurtain();
            yield return new UiItemBase.WaitForAnimationToComplete(Curtains.BigCurtainAnimation);
            
            yield return new WaitForSeconds(1f);
            
            onComplete?.Invoke();
        }

        protected override IEnumerator Load() {
            // Shows the curtains closed at once, so the stage stays covered while the player
            // loads.
            Curtains.MainAnimation.SetInstantVisibility(true);
            Curtains.BigCurtainAnimation.SetInstantVisibility(true);

            yield return base.Load();
            yield return theatreStage.Player.Load(assetBundle, SaveFile);
            theatreStage.Player.PrepareRecord();

            // Runs in a separate coroutine, so Load finishes without waiting for the curtain lift.
            StartCoroutine(ContinueLoadRoutine());
        }
        
        private IEnumerator ContinueLoadRoutine() {
            // Wait a little for video and provider to load
            yield return new WaitForSeconds(0.5f);

            Curtains.LiftCurtain();
            yield return new UiItemBase.WaitForAnimationToComplete(Curtains.BigCurtainAnimation);
            
            closeButton.GetComponent<UiItem>(true).SetVisibility(true);
            closeButtonView.SetVisibility(true);
            Curtains.OpenWide();
            
            theatreStage.Player.PlayRecord();
            // A zero delay hides the controls straight away and also cancels any pending hide.
            HidePnlControls(0f);
        }

        protected override void ShowLoadingState(bool loading) {
        }

        private void OnPlayerTimeUpdate(float currentTime, float maxTime) {
            // The format is chosen by maxTime and applied to both labels. For example, maxTime
            // 4000 shows 01:06:40 and maxTime 95 shows 01:35.
            string dateFormat = maxTime > 3600 ? @"hh\:mm\:ss" : @"mm\:ss";
            
            if (lblCurrentTime != null) {
                lblCurrentTime.text = TimeSpan.FromSeconds(currentTime).ToString(dateFormat);
            }

            if (lblMaxTime != null) {
                lblMaxTime.text = TimeSpan.FromSeconds(maxTime).ToString(dateFormat);
            }

            // Guards against division by zero. For example, 30 of 120 seconds gives 0.25.
            progress.fillAmount = maxTime != 0 ? currentTime / maxTime : 0f;
        }

        /// <summary>
        /// Stopping and preparing the record again lets the overlay's play button start it anew.
        /// </summary>
        private void OnPlayerLoopPointReached() {
            theatreStage.Player.StopRecord();
            theatreStage.Player.PrepareRecord();
            HidePnlControls(0f);
            pnlOverlay.SetVisibility(true);
        }

        private void OnPlayerProgressBarRequestSkip(float percentage) {
            theatreStage.Player.RequestSkip(percentage);
        }

        [ContextMenu("Toggle play - pause")]
        public void TogglePlayPause() {
            // Pausing keeps the controls up with no auto-hide, while resuming hides them after 5
            // seconds.
            if (theatreStage.Player.isPlaying) {
                theatreStage.Player.PauseRecord();
                ShowPnlControls();
            }
            else {
                theatreStage.Player.PlayRecord();
                HidePnlControls(5f);
            }
        }

        private Coroutine pnlControlsHideCoroutine;

        /// <summary>
        /// Cancels any pending hide, so the controls stay visible until hidden explicitly.
        /// </summary>
        public void ShowPnlControls() {
            pnlControls.SetVisibility(true);
            
            if (pnlControlsHideCoroutine != null) {
                StopCoroutine(pnlControlsHideCoroutine);
                pnlControlsHideCoroutine = null;
            }
        }

        public void ShowPnlControlsAutoHide() {
            pnlControls.SetVisibility(true);
            HidePnlControls(5f);
        }

        public void TogglePnlControls() {
            if (pnlControls.Visible) {
                HidePnlControls(0f);
            }
            else {
                ShowPnlControlsAutoHide();
            }
        }
        
        /// <summary>
        /// Each call replaces the previous pending hide, so only the latest delay in seconds
        /// counts.
        /// </summary>
        public void HidePnlControls(float time) {
            if (pnlControlsHideCoroutine != null) {
                StopCoroutine(pnlControlsHideCoroutine);
                pnlControlsHideCoroutine = null;
            }

            pnlControlsHideCoroutine = StartCoroutine(HidePnlControlsCoroutine(time));
        }

        private IEnumerator HidePnlControlsCoroutine(float time) {
            yield return new WaitForSeconds(time);
            
            pnlControls.SetVisibility(false);
            // Clears the handle so later calls do not try to stop a finished coroutine.
            pnlControlsHideCoroutine = null;
        }

        private void PressOverlayPlay() {
            pnlOverlay.SetVisibility(false);
            theatreStage.Player.PlayRecord();
            ShowPnlControlsAutoHide();
            // Incremented before reporting, so the first replay is sent as 1.
            replayCount++;
            
            PenguinAnalytics.Custom("theatre_replay", new Dictionary<string, object> {
                {"value", replayCount}
            });
        }

        private void PressOverlayDeleteButton() {
            // Choosing no does nothing. Choosing yes removes the save file, logs the deletion and
            // leaves through OnBackPressed with its curtain animation.
            PopupView.Show(
                LanguageManager.Instance.GetLocalisedString("theatre.saved.delete.title"),
                LanguageManager.Instance.GetLocalisedString("theatre.saved.delete.description"),
                LanguageManager.Instance.GetLocalisedString("popup.no"), null,
                LanguageManager.Instance.GetLocalisedString("popup.yes"), () => {
                    TheatreSaveFiles.RemoveFile(SaveFile);
                    
                    PenguinAnalytics.Custom("theatre_delete_movie", new Dictionary<string, object> {
                        {"type", "player"}
                    });
                    
                    OnBackPressed();
                }
            );
        }
    }
}
