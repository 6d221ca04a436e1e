/*
 * Turns EasyAR image-target and QR-code detections into at most one reported result per scan.
 * Awake pulls the QR reader, image tracker and camera source from the session's children, so the
 * session must be assigned before then. Every detection feeds one shared ScanResult. When that
 * result completes, OnScan raises OnQrFound or OnCoverFound and swaps in a fresh ScanResult for
 * the next scan. Tracking and camera are switched separately: tracking enables the tracker and QR
 * scanning, while the camera methods open or close the device.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.Util;
using easyar;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Scan
{
    /// <summary>
    /// Controller for the EasyAr SDK
    /// </summary>
    public class ScanController : MonoBehaviour
    {
        private const string TAG = "ScanController";

        [Header("Settings")]
        [SerializeField] private bool trackOnStart = true;
        /// <summary>
        /// Unscaled seconds a found cover waits before it is reported, unless the cover is lost or
        /// a QR code arrives first.
        /// </summary>
        [SerializeField] private float qrDelay = 2.0f;
        [SerializeField] private ARSession arSession;

        public event Action<string> OnCoverFound;
        public event Action<string> OnQrFound;

        /// <summary>
        /// Collector for the scan in progress; it is null after a target is lost and is recreated
        /// lazily by GetCurrentScanResult.
        /// </summary>
        private ScanResult currentScanResult;

        private QrReader qrReader;
        private ImageTrackerFrameFilter imageTracker;
        private CameraDeviceFrameSource cameraDevice;

        public bool IsTracking { get; private set; }

        private void Awake()
        {
            qrReader = arSession.GetComponentInChildren<QrReader>();
            imageTracker = arSession.GetComponentInChildren<ImageTrackerFrameFilter>();
            cameraDevice = arSession.GetComponentInChildren<CameraDeviceFrameSource>();
        }

        private void Start()
        {
            if (trackOnStart)
            {
                StartTracking();
                StartCamera();
            }
            else
            {
                StopTracking();
                StopCamera();
            }
            
            // QR text goes into the shared ScanResult, and any QR code completes that result at
            // once.
            qrReader.OnQrCodeFound += OnTextMessage;
        }

        private void OnTextMessage(string text)
        {
            GetCurrentScanResult().AddQr(text);
        }

        private ScanResult GetCurrentScanResult()
        {
            if (currentScanResult == null)
                currentScanResult = new ScanResult(OnScan, this, qrDelay);

            return currentScanResult;
        }

        [ContextMenu("Start Tracking")]
        public void StartTracking()
        {
            PLog.Debug(TAG, "StartTracking()", "StartTracking");
            IsTracking = true;
            imageTracker.enabled = true;
            qrReader.StartScan();
        }

        [ContextMenu("Stop Tracking")]
        public void StopTracking()
        {
            PLog.Debug(TAG, "StopTracking()", "StopTracking");
            IsTracking = false;
            imageTracker.enabled = false;
            qrReader.StopScan();
        }

        public void StartCamera()
        {
            cameraDevice.Open();
        }

        public void StopCamera()
        {
            cameraDevice.Close();
        }

        private void OnScan(ScanResult result)
        {
            // A QR code takes priority, so if both fields are set only OnQrFound fires. Each event
            // fires only when it has a subscriber and its value is non-empty.
            if (OnQrFound != null && !string.IsNullOrEmpty(result.QrCode))
            {
                OnQrFound(result.QrCode);
            }
            else if (OnCoverFound != null && !string.IsNullOrEmpty(result.CoverUpdateKey))
            {
                OnCoverFound(result.CoverUpdateKey);
            }

            // A new collector is needed because a completed ScanResult ignores any further
            // Complete calls.
            currentScanResult = new ScanResult(OnScan, this, qrDelay);
        }

        public void CreateImageTarget(string targetName, string imagePath)
        {
            // Each call adds one target, and the same key may be registered for several cover
            // images.
            var target = PenguinImageTargetController.CreateImageTarget(targetName, imagePath, imageTracker.gameObject.transform, imageTracker);
            target.OnTargetFound += OnTargetFound;
            target.OnTargetLost += OnTargetLost;
        }

        private void OnTargetFound(IPenguinImageTarget imageTarget)
        {
            GetCurrentScanResult().AddCover(imageTarget.Key);
        }

        private void OnTargetLost(IPenguinImageTarget imageTarget)
        {
            GetCurrentScanResult().CoverLost(imageTarget.Key);
            // Dropping the result makes the next detection start a new collector with a fresh
            // timer. If the result was null before this call, the lazily created one has no key,
            // so CoverLost only runs Terminate, which has no timer to stop.
            currentScanResult = null;
        }

        private void OnDestroy()
        {
            if (imageTracker != null) Destroy(imageTracker.gameObject);
        }

        /// <summary>
        /// Collects one scan's detections and completes once: on a QR code, when the delay runs
        /// out, or when the found cover is lost. Example with delayTime 2: a cover found at 0 s and
        /// still tracked is reported at 2 s; if it is lost at 1 s it is reported at 1 s; a QR code
        /// at 0.5 s is reported immediately.
        /// </summary>
        private class ScanResult
        {
            /// <summary>
            /// Unique key of the catalog item whose image target was scanned.
            /// </summary>
            public string CoverUpdateKey { get; private set; }

            /// <summary>
            /// Url to fetch catalog item data.
            /// </summary>
            public string QrCode { get; private set; }

            private Coroutine delayRoutine;

            private readonly MonoBehaviour context;
            private readonly Action<ScanResult> onComplete;
            private readonly float delayTime;

            private bool completed;

            public ScanResult(Action<ScanResult> onComplete, MonoBehaviour context, float delayTime)
            {
                this.context = context;
                this.onComplete = onComplete;
                this.delayTime = delayTime;
            }

            public void AddCover(string coverKey)
            {
                CoverUpdateKey = coverKey;

                // Only the first cover starts the timer; a later cover replaces the key but keeps
                // the original deadline.
                if (delayRoutine == null)
                    delayRoutine = context.StartCoroutine(DelayRoutine());
            }

            public void CoverLost(string coverKey)
            {
                // Losing the same cover reports it early, while losing a different cover only
                // cancels the timer and leaves this result open.
                if (CoverUpdateKey != null && CoverUpdateKey.Equals(coverKey)) Complete();
                else Terminate();
            }

            public void AddQr(string qrCode)
            {
                QrCode = qrCode;
                Complete();
            }

            public void Terminate()
            {
                if (delayRoutine != null)
                {
                    context.StopCoroutine(delayRoutine);
                    delayRoutine = null;
                }
            }

            private IEnumerator DelayRoutine()
            {
                // The wait uses real time, so it is not affected by Time.timeScale.
                yield return new WaitForSecondsRealtime(delayTime);
                Complete();
            }

            private void Complete()
            {
                // Makes Complete idempotent, so onComplete runs at most once per instance.
                if (completed) return;

                // Stops the pending timer so it cannot complete this result again later.
                Terminate();
                onComplete?.Invoke(this);

                completed = true;
            }
        }
    }
}
