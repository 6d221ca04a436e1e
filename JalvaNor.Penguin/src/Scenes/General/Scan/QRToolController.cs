/*
 * Pairs an image target seen by the AR tracker with a QR code whose text passes IsValidQR, and
 * raises OnFound with the target key and the QR text once both are present. Awake takes the QR
 * reader, image tracker and camera from the children of arSession, and Start applies trackOnStart
 * and then subscribes to QR sightings. Each sighting stamps its text in qrCodeDictionary, and
 * Update expires texts not seen for over 1.5 seconds. A nested QRToolResult holds the latest cover
 * key and QR text and calls back when both are set. Only targets made through CreateImageTarget
 * feed cover keys into it.
 */
using System;
using System.Collections.Generic;
using easyar;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.General.Scan
{
    public class QRToolController : MonoBehaviour
    {
        private const string Tag = "QRToolController";

        #region Configuration (Serialized Attributes)
        [SerializeField] private ARSession arSession;
        [Header("Settings")] [SerializeField] private bool trackOnStart = true;
        #endregion


        /// <summary>
        /// Maps each valid QR text to the last time it was reported, so a code counts as visible
        /// only while it keeps being re-read.
        /// </summary>
        private readonly Dictionary<string, DateTime> qrCodeDictionary = new Dictionary<string, DateTime>();
        private QRToolResult currentResult;
        private QrReader qrReader;

        public event Action<string, string> OnFound;

        public event Action ImageFound;
        public event Action ImageLost;
        public event Action QRFound;
        public event Action QRLost;
        private ImageTrackerFrameFilter imageTracker;
        private CameraDeviceFrameSource cameraDevice;
        public bool IsTracking { get; private set; }

        private void Awake()
        {
            // These lookups must succeed before Start or any tracking or camera call, which use
            // the references without null checks.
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
            
            // Subscribed after the start or stop calls, so QR events only arrive once the initial
            // tracking state is applied.
            qrReader.OnQrCodeFound += OnTextMessage;
        }
        private void OnDestroy()
        {
            if(imageTracker != null)
            {
                Destroy(imageTracker.gameObject);
            }
        }

        private void Update()
        {
            // Expired keys are gathered first because removing from a Dictionary while enumerating
            // its Keys throws InvalidOperationException.
            List<string> qrExpiredKeyList = new List<string>();
            foreach (var l in qrCodeDictionary.Keys)
            {
                var timeElapsed = DateTime.Now.Subtract(qrCodeDictionary[l]);

                // For example, a code last seen at 10.0 s is still kept at 11.4 s, but at 11.6 s
                // 1.6 s have passed and it expires; the QR is cleared from the pending result once
                // per expired key.
                if (timeElapsed.TotalSeconds > 1.5)
                {
                    qrExpiredKeyList.Add(l);
                    GetCurrentResult().RemoveQr();
                }
            }
            foreach (var expiredKey in qrExpiredKeyList)
            {
                qrCodeDictionary.Remove(expiredKey);
                // Raised once for each expired code.
                QRLost?.Invoke();
            }
        }

        #region Tracking
        [ContextMenu("Start tracking")]
        public void StartTracking()
        {
            IsTracking = true;
            imageTracker.enabled = true;
            qrReader.StartScan();
        }

        [ContextMenu("Stop tracking")]
        public void StopTracking()
        {
            IsTracking = false;
            imageTracker.enabled = false;
            qrReader.StopScan();
        }
        public void StartCamera()
        {
            cameraDevice.enabled = true;
        }
        public void StopCamera()
        {
            cameraDevice.enabled = false;
        }
        #endregion
        
        private void OnTextMessage(string text)
        {
            if (!IsValidQR(text))
            {
                return;
            }

            // Refreshing the time of a known text keeps it from expiring while the camera keeps
            // reading it.
            if (!qrCodeDictionary.ContainsKey(text))
            {
                qrCodeDictionary.Add(text, DateTime.Now);
            }
            else
            {
                qrCodeDictionary[text] = DateTime.Now;
            }
            // If a cover key is already set, this completes the pair at once and OnComplete clears
            // currentResult before QRFound is raised.
            GetCurrentResult().AddQr(text);
            QRFound?.Invoke();
        }

        private void OnTargetFound(IPenguinImageTarget imageTarget)
        {
            GetCurrentResult().AddCover(imageTarget.Key);
            ImageFound?.Invoke();
        }

        private void OnTargetLost(IPenguinImageTarget imageTarget)
        {
            GetCurrentResult().RemoveCover();
            // Losing the image drops the whole pending pair, including any QR text, so matching
            // restarts with a fresh result.
            currentResult = null;
            ImageLost?.Invoke();
        }

        #region Aux
        private QRToolResult GetCurrentResult()
        {
            // Created lazily, so a result exists from the first event after each completion or
            // loss.
            return currentResult ?? (currentResult = new QRToolResult(OnComplete, this));
        }

        private void OnComplete(QRToolResult result)
        {
            OnFound?.Invoke(result.CoverUpdateKey, result.QrCode);
            // After completion the cover key is gone too, so another OnFound needs the image to be
            // found again.
            currentResult = null;
        }
        #endregion

        #region Create Image
        public void CreateImageTarget(string targetName, string imagePath)
        {
            var imageTarget = PenguinImageTargetController.CreateImageTarget(targetName, imagePath,
                imageTracker.transform, imageTracker);
            imageTarget.OnTargetFound += OnTargetFound;
            imageTarget.OnTargetLost += OnTargetLost;
        }
        #endregion

        /// <summary>
        /// Holds at most one cover key and one QR text, each replaced by the latest add and cleared
        /// by its remove.
        /// </summary>
        private class QRToolResult
        {
            public string CoverUpdateKey { get; private set; }
            public string QrCode { get; private set; }

            private readonly MonoBehaviour context;
            private readonly Action<QRToolResult> onComplete;

            public QRToolResult(Action<QRToolResult> onComplete, MonoBehaviour context)
            {
                this.context = context;
                this.onComplete = onComplete;
            }

            public void AddCover(string key)
            {
                CoverUpdateKey = key;
                ValidateComplete();
            }
            public void RemoveCover()
            {
                CoverUpdateKey = null;
            }

            public void AddQr(string qrCode)
            {
                QrCode = qrCode;
                ValidateComplete();
            }
            public void RemoveQr()
            {
                QrCode = null;
            }

            /// <summary>
            /// Checked only after an add, so removals never trigger completion.
            /// </summary>
            private void ValidateComplete()
            {
                if (!string.IsNullOrEmpty(CoverUpdateKey) && !string.IsNullOrEmpty(QrCode))
                {
                    this.onComplete?.Invoke(this);
                }
            }
        }

        public static bool IsValidQR(string qr)
        {
            // Lowercasing makes the match ignore case, and the marker may appear anywhere in the
            // text; null is rejected before ToLower is called.
            return !(qr is null) && qr.ToLower().Contains("qr.storybook.example");
        }
    }
}
