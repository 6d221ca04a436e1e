/*
 * Plays a video from a path or URL in a view, rendering VideoPlayer output into a RenderTexture
 * sized to the screen. Play fills ViewData for the common case and opens the view. Load reads the
 * metadata, prepares the video and attaches close-on-click and close-on-end listeners. Playback
 * starts from prepareCompleted handlers: one is added in Awake, and with autoplay a second is
 * added in Load that also turns the render view white. The texture is released before each new
 * preparation and when the view is destroyed.
 */
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace JalvaNor.Penguin.Scenes.General.MoviePlayer
{
    public class MoviePlayerView : SimpleView
    {
        private const string TAG = nameof(MoviePlayerView);

        /// <summary>
        /// Play sets all five keys. For views opened another way, Load defaults autoplay,
        /// close-on-interaction and close-on-complete to true, and Close defaults solo to false.
        /// </summary>
        public const string ARG_MOVIE_PATH = "movieplayerview.path";
        public const string ARG_AUTOPLAY = "movieplayerview.autoplay";
        public const string ARG_CLOSE_ON_INTERACTION = "movieplayerview.close.on.interaction";
        public const string ARG_CLOSE_ON_COMPLETE = "movieplayerview.close.on.complete";
        public const string ARG_SOLO = "movieplayerview.solo";

        /// <summary>
        /// The render view and background both start black. The render view turns white only in the
        /// autoplay prepare handler, so the video texture is tinted black until then.
        /// </summary>
        private readonly Color defaultColor = Color.black;

        [Header("Views"), SerializeField]
        private ClickZone clickZone = default;
        [SerializeField]
        private Graphic background;
        [Header("Movie playback"), SerializeField]
        private VideoPlayer videoPlayer = default;
        [SerializeField]
        private AspectRatioFitter fitter;
        [SerializeField]
        private RawImage videoRenderView;

        private RenderTexture renderTexture;

        public static void Play(string moviePath)
        {
            ViewData data = new ViewData();
            data.Metadata.Add(ARG_MOVIE_PATH, moviePath);
            data.Metadata.Add(ARG_AUTOPLAY, true);
            data.Metadata.Add(ARG_CLOSE_ON_COMPLETE, true);
            data.Metadata.Add(ARG_CLOSE_ON_INTERACTION, true);
            data.Metadata.Add(ARG_SOLO, false);

            ViewController.Instance.OpenView<MoviePlayerView>(data);
        }

        protected override void Awake()
        {
            base.Awake();
            videoRenderView.color = defaultColor;
            background.color = defaultColor;

            videoPlayer.prepareCompleted += (VideoPlayer source) => { videoPlayer.Play(); };
        }

        /// <summary>
        /// Metadata is read only after base.Load has finished. Without autoplay, only a warning is
        /// logged and the video is still prepared.
        /// </summary>
        protected override IEnumerator Load()
        {
            yield return base.Load();
            string moviePath = ViewData.GetMeta(ARG_MOVIE_PATH, (string)null);
            PrepareVideo(moviePath);
            if (ViewData.GetMeta(ARG_CLOSE_ON_INTERACTION, true))
            {
                clickZone.OnClick.AddListener(Close);
            }
            if (ViewData.GetMeta(ARG_CLOSE_ON_COMPLETE, true))
            {
                videoPlayer.loopPointReached += (VideoPlayer source) => { Close(); };
            }
            if (ViewData.GetMeta(ARG_AUTOPLAY, true))
            {
                videoPlayer.prepareCompleted += (VideoPlayer source) =>
                {
                    videoRenderView.color = Color.white;
                    videoPlayer.Play();
                };
            }
            else
            {
                PLog.Warning(TAG, "Controls are not yet implemented, ARG_AUTOPLAY is required");
            }
        }

        /// <summary>
        /// The texture is always landscape: its width is the longest screen side, its height the
        /// shortest, and it has a 24-bit depth buffer. For example, a 1080x2340 screen gives a
        /// 2340x1080 texture and an aspect ratio of about 2.17 for the fitter.
        /// </summary>
        private void PrepareVideo(string uri)
        {
            videoPlayer.playOnAwake = false;

            int longestScreenSize = Mathf.Max(Screen.width, Screen.height);
            int shortestScreenSize = Mathf.Min(Screen.height, Screen.width);
            float aspectRatio = longestScreenSize * 1.0f / shortestScreenSize;

            // The previous texture is freed before a new one is created, so preparing again does
            // not leave the old texture behind.
            ReleaseRenderTexture();
            renderTexture = new RenderTexture(longestScreenSize, shortestScreenSize, 24);
            fitter.aspectRatio = aspectRatio;
            videoRenderView.texture = renderTexture;
            videoPlayer.targetTexture = renderTexture;

            // Audio goes to an AudioSource on the player's own object, and that source does not
            // start playing by itself.
            videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            AudioSource source = videoPlayer.gameObject.GetComponent<AudioSource>(true);
            source.maxDistance = float.MaxValue;
            source.playOnAwake = false;
            videoPlayer.EnableAudioTrack(0, true);
            videoPlayer.SetTargetAudioSource(0, source);
            videoPlayer.url = uri;
            videoPlayer.playOnAwake = false;

            // The audio track count is set before Prepare, and track 0 is enabled and routed again
            // after it, so these settings are in place when preparation starts.
            videoPlayer.controlledAudioTrackCount = 1;
            videoPlayer.EnableAudioTrack(0, true);
            videoPlayer.SetTargetAudioSource(0, source);
            videoPlayer.Prepare();
        }

        private void OnDestroy()
        {
            ReleaseRenderTexture();
        }

        /// <summary>
        /// Frees the render texture made for the last video, which the engine does not free with
        /// the view.
        /// </summary>
        private void ReleaseRenderTexture()
        {
            if (renderTexture != null)
            {
                renderTexture.Release();
                Destroy(renderTexture);
                renderTexture = null;
            }
        }

        /// <summary>
        /// Close is public and is also the listener for clicks and for the end of the video.
        /// ARG_SOLO chooses between the solo close path and the base Close.
        /// </summary>
        public void Close()
        {
            if (ViewData.GetMeta(ARG_SOLO, false))
            {
                ViewController.Instance.CloseSoloView(this);
            }
            else
            {
                base.Close();
            }
        }
    }
}
