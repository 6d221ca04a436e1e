/*
 * Shows a loading screen with a title, optional rotating messages, a face image that swaps at
 * intervals and a background that changes colour through shader properties. Initialize and
 * Reactivate read ViewData metadata for the title, the messages, an optional shuffle and whether
 * the face pops in. When there are two or more messages, each face swap advances the message
 * through the onFaceSwap delegate. The animation coroutine starts at ShowComplete, or already at
 * VisualShow when pop-in is off, and VisualHide stops it. The background draws with its own copy
 * of the material, and each step tweens a clip value between the current colour and the next one.
 */
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace JalvaNor.Penguin.Scenes.General.Loading
{
    public class LoadingView : SimpleView
    {
        /// <summary>
        /// These metadata keys are read in ApplyViewData. KEY_LOADING_DEFAULT is the localisation
        /// key for the title used when no title is given.
        /// </summary>
        public const string ARG_TITLE = "loadingview.title";
        public const string ARG_MESSAGES = "loadingview.messages";
        public const string ARG_RANDOMIZE_MESSAGES = "loadingview.messages.random";
        public const string ARG_POP_IN = "loadingview.pop.in";
        public const string KEY_LOADING_DEFAULT = "loader.loading";

        [Header("Views"), SerializeField]
        private UiItemBase textVisual;
        [Header("Tweakables"), SerializeField]
        private float initialFaceDuration = 3f;
        [SerializeField]
        private float faceDuration = .5f;
        [SerializeField]
        private float slideDuration = 1f;

        [Header("Visuals"), SerializeField]
        private UiItemBase faceView;
        [SerializeField]
        private Image faceImage;
        [SerializeField]
        private Image bgImage;

        [Header("Labels"), SerializeField]
        private TextMeshProUGUI titleLabel;
        [SerializeField]
        private TextMeshProUGUI messageLabel;
        [SerializeField]
        private TextMeshProUGUI buttonLabel;
        [SerializeField]
        private GameObject button;

        [Header("Data"), SerializeField]
        private List<Sprite> faceSprites;
        [SerializeField]
        private List<ColorReference> colorSequence;
        [SerializeField]
        private List<TimedImage> timedFaces;

        /// <summary>
        /// The property IDs are resolved once and shared by every instance, and are used by all
        /// calls on the background material below.
        /// </summary>
        private static readonly int ShaderColor = Shader.PropertyToID("_Color");
        private static readonly int ShaderColor2 = Shader.PropertyToID("_Color2");
        private static readonly int ShaderClip = Shader.PropertyToID("_Clip");
        private static readonly int ShaderTilt = Shader.PropertyToID("_Tilt");

        /// <summary>
        /// Only ApplyViewData changes this field, and only when ViewData is present. With no
        /// ViewData, the previous value stays.
        /// </summary>
        private bool popIn = true;
        private Coroutine loadingRoutine;
        private Coroutine messageRoutine;
        /// <summary>
        /// This delegate is rebuilt on every ApplyViewData call and stays null unless there are at
        /// least two messages.
        /// </summary>
        private Action onFaceSwap;

        private List<String> currentMessages;
        private int currentMessageIndex;

        protected override void Awake()
        {
            base.Awake();
            textVisual.SetInstantVisibility(false);
            faceView.SetInstantVisibility(false);
            ResetColor();
        }

        public override void Initialize(ViewData vd)
        {
            base.Initialize(vd);
            ApplyViewData();
        }

        public override void Reactivate(ViewData vd)
        {
            base.Reactivate(vd);
            ApplyViewData();
        }

        /// <summary>
        /// The face is hidden instantly so the coroutine can animate it in. Without pop-in, loading
        /// starts here rather than waiting for ShowComplete, and StartLoad's guard turns the later
        /// call in ShowComplete into a no-op.
        /// </summary>
        public override void VisualShow()
        {
            base.VisualShow();
            faceView.SetInstantVisibility(false);

            if (!popIn)
            {
                StartLoad();
            }
        }

        protected override void ShowComplete()
        {
            base.ShowComplete();
            textVisual.SetVisibility(true);
            StartLoad();
        }

        /// <summary>
        /// The title falls back to the localised default when ViewData is absent or has no
        /// ARG_TITLE. The shuffle acts on the metadata array before it is copied. With zero
        /// messages the label is hidden and skipped in the show sequence. With one message it shows
        /// as fixed text. With two or more, the messages are copied into currentMessages for
        /// rotation.
        /// </summary>
        private void ApplyViewData()
        {
            string title = LanguageManager.Instance.GetLocalisedString(KEY_LOADING_DEFAULT);
            string[] messages = null;
            if (ViewData != null)
            {
                title = ViewData.GetMeta(ARG_TITLE, title);
                messages = ViewData.GetMeta(ARG_MESSAGES, (string[]) null);
                popIn = ViewData.GetMeta(ARG_POP_IN, true);

                if (ViewData.GetMeta(ARG_RANDOMIZE_MESSAGES, false))
                {
                    messages?.Shuffle();
                }
            }

            titleLabel.text = title;
            UiItemBase messageItem = messageLabel.GetComponent<UiItemBase>();
            if (messages != null && messages.Length > 0)
            {
                if (messageItem != null)
                {
                    messageItem.IgnoreInSequence = false;
                }

                messageLabel.gameObject.SetActive(true);

                if (messages.Length > 1)
                {
                    currentMessages = new List<string>(messages);
                }
                else
                {
                    messageLabel.text = messages[0];
                    currentMessages = null;
                }
            }
            else
            {
                if (messageItem != null)
                {
                    messageItem.IgnoreInSequence = true;
                }

                messageLabel.gameObject.SetActive(false);
                currentMessages = null;
            }

            // The button is hidden and skipped in the show sequence whatever the metadata says.
            button.GetComponent<UiItemBase>().IgnoreInSequence = true;
            button.gameObject.SetActive(false);

            onFaceSwap = null;
            if (currentMessages != null)
            {
                onFaceSwap += NextMessage;
            }
        }

        public override void VisualHide()
        {
            base.VisualHide();
            StopLoad();
            textVisual.SetVisibility(false);
            faceView.SetVisibility(false);
        }

        protected override void HideComplete()
        {
            base.HideComplete();
            ResetColor();
        }

        private void OnDestroy()
        {
            ResetColor();
        }

        /// <summary>
        /// Only one animation coroutine runs at a time, and a call made while it is running does
        /// nothing.
        /// </summary>
        public void StartLoad()
        {
            if (loadingRoutine == null)
            {
                loadingRoutine = StartCoroutine(LoadingAnimationRoutine());
            }
        }

        /// <summary>
        /// The fields are cleared so that a later StartLoad can start a fresh coroutine.
        /// </summary>
        public void StopLoad()
        {
            if (loadingRoutine != null)
            {
                StopCoroutine(loadingRoutine);
                loadingRoutine = null;
            }

            if (messageRoutine != null)
            {
                StopCoroutine(messageRoutine);
                messageRoutine = null;
            }
        }

        public void ButtonPress()
        {
        }

        private void NextMessage()
        {
            messageLabel.text = currentMessages[++currentMessageIndex % currentMessages.Count];
        }

        /// <summary>
        /// Faces whose date window includes today are appended to faceSprites. The background then
        /// gets its own material instance, so colour changes affect this image's copy rather than
        /// the original material.
        /// </summary>
        private IEnumerator LoadingAnimationRoutine()
        {
            foreach (TimedImage item in timedFaces)
            {
                if (item.InRange(DateTime.Now))
                {
                    faceSprites.Add(item.FaceImage);
                }
            }

            Material bgMat = new Material(bgImage.material);
            bgImage.material = bgMat;
            ManagedRandom faceRandom = new ManagedRandom(faceSprites.Count);
            IEnumerator<Color> colors = NextColor();

            // The first face is always faceSprites[0], and index 0 is passed to faceRandom.SetUsed
            // before random picks begin.
            faceRandom.SetUsed(0);
            faceImage.sprite = faceSprites[0];
            if (popIn)
            {
                yield return null; // Delay by one frame, allow animation to reset
                faceView.SetInstantVisibility(false);
                faceView.SetVisibility(true);
            }
            else
            {
                faceView.SetInstantVisibility(true);
            }

            onFaceSwap?.Invoke();

            // NextColor starts from index -1, so this first MoveNext yields colorSequence[0]. Both
            // colour slots get it and the clip is 0, so the background stays one solid colour for
            // initialFaceDuration seconds.
            colors.MoveNext();

            bgMat.SetColor(ShaderColor, colors.Current);
            bgMat.SetColor(ShaderColor2, colors.Current);
            bgMat.SetFloat(ShaderClip, 0f);

            yield return new WaitForSeconds(initialFaceDuration);

            // Each pass starts the colour change, hides the face and waits for that animation,
            // swaps the sprite and message while hidden, shows the face and waits again, then
            // holds for faceDuration. The loop ends only when StopLoad stops the coroutine.
            while (true)
            {
                MoveToNextColor(bgMat, colors);

                faceView.SetVisibility(false);
                yield return new UiItemBase.WaitForAnimationToComplete(faceView);

                faceImage.sprite = faceSprites[faceRandom.GetRandom()];
                onFaceSwap?.Invoke();

                faceView.SetVisibility(true);
                yield return new UiItemBase.WaitForAnimationToComplete(faceView);

                yield return new WaitForSeconds(faceDuration);
            }
        }

        private void ResetColor()
        {
            // Yellow is the fallback when colorSequence is empty.
            SetColor(bgImage.material, colorSequence.Count > 0 ? colorSequence[0].Value : Color.yellow);
        }

        private void SetColor(Material bgMat, Color color)
        {
            bgMat.SetFloat(ShaderClip, 0f);
            bgMat.SetColor(ShaderColor, color);
            bgMat.SetColor(ShaderColor2, color);
        }

        /// <summary>
        /// The previous target colour moves into _Color, and the next sequence colour becomes
        /// _Color2. The tilt is a random magnitude from 0.01 to 0.2 with a random sign; for
        /// example, a draw of 0.1 with Random.value at or below 0.5 gives -0.1. _Clip is then
        /// tweened from 0 to 1 over slideDuration with a sine ease.
        /// </summary>
        private void MoveToNextColor(Material bgMat, IEnumerator<Color> colors)
        {
            bgMat.SetFloat(ShaderClip, 0f);
            bgMat.SetColor(ShaderColor, bgMat.GetColor(ShaderColor2));
            colors.MoveNext();
            bgMat.SetColor(ShaderColor2, colors.Current);
            bgMat.SetFloat(ShaderTilt, Random.Range(.01f, .2f) * (Random.value > .5f ? 1f : -1f));
            bgMat.DOFloat(1, ShaderClip, slideDuration).SetEase(Ease.InOutSine);
        }

        /// <summary>
        /// A day-and-month window in the current year, rebuilt from DateTime.Now on every read. The
        /// defaults run from 1 January to 2 February.
        /// </summary>
        [Serializable]
        private class TimedImage
        {
            [SerializeField]
            private int startDay = 1;

            [SerializeField]
            private int startMonth = 1;

            [SerializeField]
            private int endDay = 2;

            [SerializeField]
            private int endMonth = 2;

            [SerializeField]
            private Sprite faceImage;

            public Sprite FaceImage => faceImage;

            public DateTime StartTime => new DateTime(DateTime.Now.Year, startMonth, startDay);

            /// <summary>
            /// The DateTime constructor gives midnight, so EndTime is 00:00 of the end day. InRange
            /// compares full timestamps, so for example 2 February at 10:00 falls outside the
            /// default window.
            /// </summary>
            public DateTime EndTime => new DateTime(DateTime.Now.Year, endMonth, endDay);

            public bool InRange(DateTime time)
            {
                return time >= StartTime && time <= EndTime;
            }
        }

        /// <summary>
        /// An endless enumerator that cycles through the list. With three colours it yields indexes
        /// 0, 1, 2, 0 and so on.
        /// </summary>
        private IEnumerator<Color> NextColor()
        {
            int index = -1;
            while (true)
            {
                yield return colorSequence[++index % colorSequence.Count];
            }
        }

        /// <summary>
        /// Unity editor event
        /// </summary>
        private void OnValidate()
        {
            // An invalid day or month makes the DateTime constructor throw, which triggers the
            // second warning. A window whose end comes before its start, such as one crossing the
            // new year, triggers the first.
            foreach (TimedImage image in timedFaces)
            {
                try
                {
                    if (image.StartTime > image.EndTime)
                        Debug.LogWarning("Start time cannot be behind end time. (We do not support time spans overlapping the year boundary for now)");
                }
                catch (Exception)
                {
                    Debug.LogWarning("Please input a valid time range");
                }
            }
        }
    }
}
