/*
 * Plays a five-dot loading animation that can stand in for a UI element. StartLoad activates the
 * object, runs the in sequence and, when it finishes, starts a wave or pulse loop and sets
 * canAnimateOut; it can also borrow a looping audio source from AudioManager. CompleteLoad starts
 * a coroutine that waits for canAnimateOut, kills every tween tagged with this object's instance
 * ID, runs the out sequence, returns the audio source, invokes the callback and can destroy the
 * object. Because all tweens share that ID, one Kill call stops the in sequence and every loop
 * together.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using DG.Tweening;
using PaintCraft.Core;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Scripts.Components
{
    public class InlineLoader : MonoBehaviour
    {
        /// <summary>
        /// The five dots: center stays at the origin, the others spread to one and two spacings on
        /// either side.
        /// </summary>
        [SerializeField]
        private RectTransform center, left1, left2, right1, right2;

        /// <summary>
        /// Distance between neighbouring dots; with 62, left2 ends at (-124, 0) and right2 at (124,
        /// 0).
        /// </summary>
        [SerializeField]
        private float spacing = 62f;

        [SerializeField]
        private bool enableLoopingAudio = true;

        [Header("In animation")]
        [SerializeField]
        private float scaleInDuration = 0.3f;
        [SerializeField]
        private float moveOutDuration = 0.3f;

        [Header("Loop animation")]
        [SerializeField]
        private float scalePercentage = 1.05f;
        [SerializeField]
        private float minScaleDuration = .5f;
        [SerializeField]
        private float maxScaleDuration = 1f;
        [SerializeField]
        private float maxScaleOffset = 0.1f;

        [Header("Out animation")]
        [SerializeField]
        private float moveInDuration = 0.3f;
        [SerializeField]
        private float scaleOutDuration = 0.3f;

        [SerializeField]
        private bool sequential;

        /// <summary>
        /// When set, the object destroys itself after the out animation and the callback have run.
        /// </summary>
        public bool DestroyOnComplete;

        /// <summary>
        /// Stays false from StartLoad until a loop starts, so the out animation always begins from
        /// the fully spread layout rather than mid-way through the in sequence.
        /// </summary>
        private bool canAnimateOut;

        /// <summary>
        /// Borrowed from AudioManager and returned with ReleaseAudioSource, either after the out
        /// animation or in OnDestroy; null while none is held.
        /// </summary>
        private AudioSource audioSource;

        /// <summary>
        /// Copies parent, sibling index, pivot, scale, size, anchors and position from matchItem so
        /// the loader takes the same slot in the layout; matchItem itself is left as it is.
        /// </summary>
        public static InlineLoader SwapLoader(RectTransform matchItem, InlineLoader loaderPrefab)
        {
            InlineLoader loader = Instantiate(loaderPrefab);
            RectTransform loaderTransform = loader.transform as RectTransform;
            loaderTransform.SetParent(matchItem.parent, false);
            // Taking matchItem's index places the loader just before it and pushes matchItem one
            // position later.
            loaderTransform.SetSiblingIndex(matchItem.GetSiblingIndex());
            loaderTransform.pivot = matchItem.pivot;
            loaderTransform.localScale = matchItem.localScale;
            loaderTransform.sizeDelta = matchItem.sizeDelta;
            loaderTransform.anchorMin = matchItem.anchorMin;
            loaderTransform.anchorMax = matchItem.anchorMax;
            loaderTransform.localPosition = matchItem.localPosition;
            return loader;
        }

        /// <summary>
        /// Collapses every dot to scale zero so nothing shows before StartLoad.
        /// </summary>
        private void Awake()
        {
            SetHidden();
        }

        /// <summary>
        /// Returns the borrowed source if the object is destroyed while loading.
        /// </summary>
        private void OnDestroy()
        {
            if(audioSource != null)
            {
                audioSource.Stop();
                AudioManager.Instance.ReleaseAudioSource(audioSource);
                audioSource = null;
            }
        }

        /// <summary>
        /// Up arrow starts the load and Down arrow completes it, on any instance that is receiving
        /// Update.
        /// </summary>
        private void Update() 
        {
            if(Input.GetKeyUp(KeyCode.UpArrow))
            {
                StartLoad();
            }

            if(Input.GetKeyUp(KeyCode.DownArrow))
            {
                CompleteLoad();
            }
        }

        [ContextMenu("Start load")]
        public void StartLoad()
        {
            canAnimateOut = false;
            gameObject.SetActive(true);

            AudioManager.Instance.PlayAudio(Sounds.Instance.InlineLoaderIn, 0f);

            // The loop, and with it canAnimateOut, starts only once the in sequence has completed.
            AnimateIn().OnComplete(() =>
            {
                if (sequential)
                {
                    StartWaveLoop();
                }
                else
                {
                    StartPulseLoop();
                }
            });

            if(enableLoopingAudio)
            {
                // Starts at volume zero and fades in over one second while looping.
                audioSource = AudioManager.Instance.PlayPrivateAudio(Sounds.Instance.InlineLoader, 0f);
                audioSource.loop = true;
                AudioManager.Instance.FadeInAudio(audioSource, 1f);
            }
        }

        [ContextMenu("Complete load")]
        public void CompleteLoad()
        {
            CompleteLoad(null);
        }

        public void CompleteLoad(Action onComplete)
        {
            // Coroutines cannot start on an inactive object, so this returns early and onComplete
            // is then never invoked.
            if (!gameObject.activeSelf) 
            {
                return;
            }

            StartCoroutine(CompleteLoadRoutine(onComplete));
        }

        private IEnumerator CompleteLoadRoutine(Action onComplete)
        {
            AudioManager.Instance.FadeOutAudio(audioSource, 0.5f);

            AudioManager.Instance.PlayAudio(Sounds.Instance.InlineLoaderOut, 0f);

            // Holds the out animation until StartLoad's in sequence has finished and a loop is
            // running.
            yield return new WaitWhile(() => !canAnimateOut);

            // Passing false kills the tweens where they are instead of jumping them to their end
            // values.
            DOTween.Kill(gameObject.GetInstanceID(), false);

            AnimateOut().OnComplete(() =>
            {
                if(audioSource != null) 
                {
                    audioSource.Stop();
                    AudioManager.Instance.ReleaseAudioSource(audioSource);
                    audioSource = null;
                }

                // The callback runs before a possible Destroy so it still sees a live loader.
                onComplete?.Invoke();

                if (DestroyOnComplete) 
                {
                    Destroy(gameObject);
                }
            });
        }

        private Tween AnimateIn()
        {
            // OnStart resets the dots when the sequence begins; the center scales in with an
            // overshoot while the Join calls move and grow the four outer dots in parallel with
            // it.
            return DOTween.Sequence().SetId(gameObject.GetInstanceID()).OnStart(SetHidden)
                .Append(center.DOScale(Vector3.one, scaleInDuration).SetEase(Ease.OutBack))
                .Join(left1.DOAnchorPos(Vector2.left * spacing, moveOutDuration))
                .Join(left1.DOScale(Vector3.one, moveOutDuration).SetEase(Ease.OutQuint))
                .Join(left2.DOAnchorPos(2f * spacing * Vector2.left, moveOutDuration))
                .Join(left2.DOScale(Vector3.one, moveOutDuration).SetEase(Ease.OutQuint))
                .Join(right1.DOAnchorPos(Vector2.right * spacing, moveOutDuration))
                .Join(right1.DOScale(Vector3.one, moveOutDuration).SetEase(Ease.OutQuint))
                .Join(right2.DOAnchorPos(2f * spacing * Vector2.right, moveOutDuration))
                .Join(right2.DOScale(Vector3.one, moveOutDuration).SetEase(Ease.OutQuint));
        }

        private void StartPulseLoop()
        {
            canAnimateOut = true;
            Pulse(center);
            Pulse(left1);
            Pulse(left2);
            Pulse(right1);
            Pulse(right2);
        }

        /// <summary>
        /// Each SinglePulse is inserted one maxScaleOffset later than the last, from left2 to
        /// right2, so the bump travels left to right; with 0.1, right2 starts at 0.5 seconds.
        /// </summary>
        private void StartWaveLoop()
        {
            canAnimateOut = true;
            DOTween.Sequence().SetId(gameObject.GetInstanceID())
                .Insert(maxScaleOffset * 1f, SinglePulse(left2))
                .Insert(maxScaleOffset * 2f, SinglePulse(left1))
                .Insert(maxScaleOffset * 3f, SinglePulse(center))
                .Insert(maxScaleOffset * 4f, SinglePulse(right1))
                .Insert(maxScaleOffset * 5f, SinglePulse(right2))
                .SetLoops(-1, LoopType.Incremental);
        }

        /// <summary>
        /// Yoyo looping plays the pulse forward and then backward, endlessly.
        /// </summary>
        private void Pulse(RectTransform target)
        {
            DOTween.Sequence().SetId(gameObject.GetInstanceID())
                .Append(SinglePulse(target))
                .SetLoops(-1, LoopType.Yoyo);
        }

        /// <summary>
        /// Scales the dot up to scalePercentage and back to one, with random durations in
        /// [minScaleDuration, maxScaleDuration] and random gaps in [0, maxScaleOffset], so dots
        /// drift out of step; the values are drawn once, so every loop repeats the same timing.
        /// With the defaults one pulse lasts 1 to 2.3 seconds.
        /// </summary>
        private Tween SinglePulse(RectTransform target)
        {
            return DOTween.Sequence().SetId(gameObject.GetInstanceID())
                .Append(target.DOScale(scalePercentage, UnityEngine.Random.Range(minScaleDuration, maxScaleDuration)).SetDelay(UnityEngine.Random.Range(0f, maxScaleOffset)))
                .AppendInterval(UnityEngine.Random.Range(0f, maxScaleOffset))
                .Append(target.DOScale(Vector3.one, UnityEngine.Random.Range(minScaleDuration, maxScaleDuration)).SetDelay(UnityEngine.Random.Range(0f, maxScaleOffset)));
        }

        /// <summary>
        /// Pulls the outer dots back to the center while shrinking them to 0.8, hides them, then
        /// scales the center to zero.
        /// </summary>
        private Tween AnimateOut()
        {
            return DOTween.Sequence().SetId(gameObject.GetInstanceID())
                    .Append(left1.DOAnchorPos(Vector2.zero, moveInDuration))
                    .Join(left1.DOScale(Vector3.one * 0.8f, moveInDuration).SetEase(Ease.InQuint))
                    .Join(left2.DOAnchorPos(Vector2.zero, moveInDuration))
                    .Join(left2.DOScale(Vector3.one * 0.8f, moveInDuration).SetEase(Ease.InQuint))
                    .Join(right1.DOAnchorPos(Vector2.zero, moveInDuration))
                    .Join(right1.DOScale(Vector3.one * 0.8f, moveInDuration).SetEase(Ease.InQuint))
                    .Join(right2.DOAnchorPos(Vector2.zero, moveInDuration))
                    .Join(right2.DOScale(Vector3.one * 0.8f, moveInDuration).SetEase(Ease.InQuint))
                    .AppendCallback(() =>
                    {
                        left1.gameObject.SetActive(false);
                        left2.gameObject.SetActive(false);
                        right1.gameObject.SetActive(false);
                        right2.gameObject.SetActive(false);
                    })
                    .Append(center.DOScale(Vector3.zero, scaleOutDuration).SetEase(Ease.InBack));
        }

        /// <summary>
        /// Reactivates all dots, since AnimateOut deactivates the outer four, and returns them to
        /// the origin at scale zero, the state AnimateIn starts from.
        /// </summary>
        private void SetHidden()
        {
            center.gameObject.SetActive(true);
            left1.gameObject.SetActive(true);
            left2.gameObject.SetActive(true);
            right1.gameObject.SetActive(true);
            right2.gameObject.SetActive(true);
            center.localPosition = Vector3.one;
            left1.localPosition = Vector3.one;
            left2.localPosition = Vector3.one;
            right1.localPosition = Vector3.one;
            right2.localPosition = Vector3.one;
            center.anchoredPosition = Vector2.zero;
            left1.anchoredPosition = Vector2.zero;
            left2.anchoredPosition = Vector2.zero;
            right1.anchoredPosition = Vector2.zero;
            right2.anchoredPosition = Vector2.zero;
            center.localScale = Vector3.zero;
            left1.localScale = Vector3.zero;
            left2.localScale = Vector3.zero;
            right1.localScale = Vector3.zero;
            right2.localScale = Vector3.zero;
        }
    }
}
