/*
 * Runs the theatre corner's home screen. It hides everything on Awake, optionally shows a corner
 * loader, builds a grid of saved movies, then lifts the curtains and reveals the buttons. The
 * create button or a movie's play action drops the curtains and opens the recording or player
 * view. The same asset bundle is handed over, and neither this view nor the next one unloads it.
 * Leaving through back instead flags the bundle for unloading.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.Scenes.Corners.Shared;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner.Scripts;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreCornerView : AssetBundleView
    {
        public const string ARG_SHOW_LOADER = "theatrecorner.show.loader";

        [HeaderAttribute("Views"), SerializeField, FormerlySerializedAs("curtains")]
        private UiItemBase content;

        [SerializeField]
        private CornerLoader loader;

        [SerializeField]
        private UIAnchor curtainsAnchor;

        [HeaderAttribute("Buttons"), SerializeField]
        private LayoutGroup buttonLayout;

        [SerializeField]
        private UiItemBase buttonAnimation;

        [SerializeField]
        private UIPenguinTextButtonAnchor btnCreate;

        [SerializeField]
        private UiItemBase lblWelcome;

        [SerializeField]
        private UiItemBase lblNoMovies;

        [SerializeField]
        private UiItemBase lblYourMovies;

        [SerializeField]
        private UiItemBase movieContainer;

        [HeaderAttribute("Movie thumbnails"), SerializeField]
        private MoviePreviewUIItem moviePreviewUiItemPrefab;

        [SerializeField]
        private GridLayoutGroup moviePreviewContainer;

        private Curtains curtains;

        /// <summary>
        /// Resolved lazily from the anchor's prefab object, then cached.
        /// </summary>
        private Curtains Curtains
        {
            get
            {
                if (curtains == null)
                {
                    curtains = curtainsAnchor.GetPrefabObject<Curtains>();
                }

                return curtains;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Everything starts hidden so that Load can reveal it in order.
            content.SetInstantVisibility(false);
            Curtains.MainAnimation.SetInstantVisibility(false);
            Curtains.BigCurtainAnimation.SetInstantVisibility(false);
            loader.SetInstantVisibility(false);
        }

        public override void OnBackPressed()
        {
            // Back is ignored while the loader is showing or still animating.
            if (loader.Visible || loader.Animating)
            {
                return;
            }

            // Marks the asset bundle to be unloaded when this view closes through back.
            unloadAssetBundle = true;
            base.OnBackPressed();
        }

        private bool useLoader;
        public override void Initialize(ViewData vd)
        {
            base.Initialize(vd);
            // Defaults to true and is then written back as false, so initialising again with the
            // same ViewData skips the loader.
            useLoader = ViewData.GetMeta(ARG_SHOW_LOADER, true);
            ViewData.SetMeta(ARG_SHOW_LOADER, false);
        }

        /// <summary>
        /// The order matters. First comes the loader, then a half-second pause, then the curtains
        /// made visible behind it, the base loading, the button wiring and the movie grid. Next the
        /// loader hides, or there is a one-second wait if it never showed. Only once the curtain
        /// has fully risen are the buttons shown and microphone authorization requested.
        /// </summary>
        protected override IEnumerator Load()
        {
            if (useLoader)
            {
                loader.Setup(ViewData.GetMeta("cornerloader.data", CornerLoader.Data.Invalid));

                ShowLoadingState(true);
                yield return new WaitWhile(() => loader.Animating);
                yield return new WaitForSeconds(.5f);
            }

            Curtains.MainAnimation.SetInstantVisibility(true);
            Curtains.BigCurtainAnimation.SetInstantVisibility(true);

            yield return base.Load();

            btnCreate.GetPrefabObject().SetOnClick(() =>
            {
                ShowRecording();

                PenguinAnalytics.Custom("theatre_create_movie");
            });


            content.SetInstantVisibility(true);

            UpdateLayout();

            if (loader.Visual.Visible)
            {
                ShowLoadingState(false);
                yield return new WaitWhile(() => loader.Animating);
            }
            else
            {
                yield return new WaitForSeconds(1f);
            }

            // Buttons are hidden instantly so they can animate in after the curtain lifts.
            buttonAnimation.SetInstantVisibility(false);

            Curtains.LiftCurtain();
            yield return new UiItemBase.WaitForAnimationToComplete(Curtains.BigCurtainAnimation);

            buttonAnimation.SetVisibility(true);

            Application.RequestUserAuthorization(UserAuthorization.Microphone);
        }

        void UpdateLayout()
        {
            // Cell width follows the camera aspect, so a 200-high cell on a 16:9 screen becomes
            // about 356 wide.
            moviePreviewContainer.cellSize = moviePreviewContainer.cellSize.Set(x: moviePreviewContainer.cellSize.y * Camera.main.aspect);

            for (int i = 0; i < moviePreviewContainer.transform.childCount; i++)
            {
                // Destroy takes effect at the end of the frame, so childCount stays the same
                // during this loop.
                Destroy(moviePreviewContainer.transform.GetChild(i).gameObject);
            }

            List<TheatreSaveFile> theatreSaveFiles = TheatreSaveFiles.GetTheatreSaveFiles();
            // An ascending sort by creation time followed by Reverse puts the newest movie first.
            theatreSaveFiles.Sort(((a, b) => {
                return DateTime.Compare(a.Created, b.Created);
            }));
            theatreSaveFiles.Reverse();
            foreach (var file in theatreSaveFiles)
            {
                var moviePreview = Instantiate(moviePreviewUiItemPrefab);
                moviePreview.transform.SetParent(moviePreviewContainer.transform);
                moviePreview.transform.localScale = Vector3.one;

                moviePreview.Setup(file);
                moviePreview.OnPlay += OnPlay;
                moviePreview.OnDelete += OnDelete;
                var item = moviePreview.GetComponent<UiItem>();
                if (item != null)
                {
                    // Each preview starts hidden and joins the container's UiItemSequence.
                    item.SetInstantVisibility(false);
                    moviePreviewContainer.GetComponent<UiItemSequence>().Add(item);
                }
            }

            // With no saves, the welcome and no-movies labels show; otherwise the your-movies
            // label and the grid show. SetItemActive also makes sequences skip the hidden items.
            SetItemActive(lblWelcome, theatreSaveFiles.Count == 0);
            SetItemActive(lblNoMovies, theatreSaveFiles.Count == 0);
            SetItemActive(lblYourMovies, theatreSaveFiles.Count > 0);
            SetItemActive(movieContainer, theatreSaveFiles.Count > 0);

            ContentSizeFitter contentSizeFitter = buttonLayout.GetComponent<ContentSizeFitter>();
            // The layout group and its fitter are enabled only for one forced rebuild and then
            // disabled again, which leaves the button positions fixed until the next rebuild.
            buttonLayout.enabled = true;
            if(contentSizeFitter != null)
            {
                contentSizeFitter.enabled = true;
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(buttonLayout.transform as RectTransform);
            buttonLayout.enabled = false;
            if(contentSizeFitter != null)
            {
                contentSizeFitter.enabled = false;
            }

        }

        /// <summary>
        /// Toggles both the object's active state and whether sequences skip it.
        /// </summary>
        private static void SetItemActive(UiItemBase uiItem, bool active)
        {
            uiItem.gameObject.SetActive(active);
            uiItem.IgnoreInSequence = !active;
        }

        void ShowRecording()
        {
            StartCoroutine(ShowRecordingRoutine());
        }

        IEnumerator ShowRecordingRoutine()
        {
            // Input stays blocked for the rest of the transition, and the layout is frozen before
            // the buttons animate out.
            GraphicsRaycaster.enabled = false;
            ContentSizeFitter contentSizeFitter = buttonLayout.GetComponent<ContentSizeFitter>();
            buttonLayout.enabled = false;
            if(contentSizeFitter != null)
            {
                contentSizeFitter.enabled = false;
            }

            buttonAnimation.SetVisibility(false);
            yield return new UiItemBase.WaitForAnimationToComplete(buttonAnimation);

            Curtains.DropCurtain();

            yield return new UiItemBase.WaitForAnimationToComplete(Curtains.BigCurtainAnimation);

            // Keeps the bundle loaded when this view closes; the recording view receives the
            // bundle and is told not to unload it either.
            unloadAssetBundle = false;

            var vd = new ViewData
            {
                AssetBundle = assetBundle,
                UnloadAssetBundleWhenClosed = false
            };
            ViewController.Instance.OpenView<TheatreRecordingView>(vd);
        }

        private void OnPlay(TheatreSaveFile theatreSaveFile)
        {
            StartCoroutine(OnPlayRoutine(theatreSaveFile));
        }

        IEnumerator OnPlayRoutine(TheatreSaveFile theatreSaveFile)
        {
            GraphicsRaycaster.enabled = false;
            Curtains.DropCurtain();

            yield return new UiItemBase.WaitForAnimationToComplete(Curtains.BigCurtainAnimation);

            unloadAssetBundle = false;

            // The save file is handed over through a static field, which must be set before the
            // player view opens.
            TheatrePlayerView.SaveFile = theatreSaveFile;
            var vd = new ViewData
            {
                AssetBundle = assetBundle,
                UnloadAssetBundleWhenClosed = false
            };
            ViewController.Instance.OpenView<TheatrePlayerView>(vd);
        }

        private void OnDelete(MoviePreviewUIItem moviePreviewUiItem)
        {
            // The file is removed from storage at once. The preview is destroyed and taken out of
            // the sequence only after its hide animation completes, or right away if it has no
            // UiItem.
            TheatreSaveFiles.RemoveFile(moviePreviewUiItem.File);

            var item = moviePreviewUiItem.GetComponent<UiItem>();
            if (item != null)
            {
                item.OnHideComplete += () =>
                {
                    Destroy(moviePreviewUiItem.gameObject);
                    moviePreviewContainer.GetComponent<UiItemSequence>().Remove(item);
                };
                moviePreviewUiItem.GetComponent<UiItem>(true).SetVisibility(false);
            }
            else
            {
                Destroy(moviePreviewUiItem.gameObject);
            }
        }

        protected override void ShowLoadingState(bool loading)
        {
            // Without the loader, loading-state calls from the base view do nothing.
            if (!useLoader)
            {
                return;
            }

            loader.SetVisibility(loading);
        }

        public void ShowCornerSelectMenu()
        {
            ViewController.Instance.OpenView<BackFlipView>();
        }
    }
}
