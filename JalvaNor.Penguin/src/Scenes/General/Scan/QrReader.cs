using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;
using System.Threading;
using System.Threading.Tasks;
using JalvaNor.Penguin.App;
using ZXing;
using ZXing.Common;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Scan
{
    /// <summary>
    /// Reads QR codes from the image of the AR camera.
    /// </summary>
    public class QrReader : MonoBehaviour
    {
        public event Action<string> OnQrCodeFound;

        private const string TAG = "QrReader";

        [SerializeField] private easyar.ARSession arSession;
        /// <summary>
        /// Seconds between decode attempts.
        /// </summary>
        [SerializeField] private float interval = 1f;

        private easyar.CameraImageRenderer cameraImageRenderer;
        private RenderTexture renderTexture;

        /// <summary>
        /// Texture given to QR decoder (RenderTexture -> Texture2D)
        /// </summary>
        private Texture2D screenTexture;
        private IBarcodeReader reader;

        private float passedTime;
        /// <summary>
        /// Indicates whether the detection is scanning or not.
        /// </summary>
        private bool scanning;

        /// <summary>
        /// Indicates if decoding QR code is complete.
        /// </summary>
        private bool decodeComplete = true;

        private CancellationTokenSource cancellationSource;

        private int decodeWidth;
        private int decodeHeight;
        private Color32[] decodePixels;

        /// <summary>
        /// Sets/Gets the interval in between to decode attempts.
        /// </summary>
        public float Interval
        {
            get => interval;
            set => interval = value;
        }

        /// <summary>
        ///     <see cref="MonoBehaviour.Awake"/> 
        /// </summary>
        private void Awake()
        {
            Init();
        }

        /// <summary>
        /// Initializes the component and all required references.
        /// </summary>
        private void Init()
        {
            // Decode size is taken once from the screen at Awake, so later resizes are not
            // reflected.
            decodeWidth = Screen.width;
            decodeHeight = Screen.height;
            // ReadPixels in Update copies the render texture into this texture at offset 0,0.
            screenTexture = new Texture2D(decodeWidth, decodeHeight, TextureFormat.RGB24, false);

            cameraImageRenderer = arSession.GetComponentInChildren<easyar.CameraImageRenderer>();
            // Restricted to QR codes, with no harder search, rotation or inversion, to keep each
            // decode short.
            reader = new BarcodeReader
            {
                Options = new DecodingOptions
                {
                    TryHarder = false,
                    PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE }
                },
                AutoRotate = false,
                TryInverted = false
            };
        }

        private void Update()
        {
            passedTime += Time.deltaTime;

            // Only one decode runs at a time, and only after the camera texture has arrived.
            if (scanning && decodeComplete && renderTexture != null && passedTime > interval)
            {
                decodeComplete = false;

                RenderTexture.active = renderTexture;
                // Reads from the active render texture into the CPU-side copy that the decoder
                // needs.
                screenTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
                // The pixels are copied on the main thread, because Texture2D cannot be used from
                // the background task.
                decodePixels = screenTexture.GetPixels32();
                DecodeQr();
            }

            // Keeps only the remainder. With interval 1 and 2.3 s accumulated, 0.3 s is left, so
            // missed attempts are dropped rather than queued.
            while (passedTime > interval)
                passedTime -= interval;
        }

        /// <summary>
        /// Event handler for receiving a new render texture from the camera
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="renderTexture"></param>
        private void RequestTargetTextureEventHandler(Camera camera, RenderTexture renderTexture)
        {
            PLog.Debug(TAG, $"Target texture received!", nameof(RequestTargetTextureEventHandler));
            this.renderTexture = renderTexture;
        }

        /// <summary>
        /// Starts a QR scan.
        /// </summary>
        public void StartScan()
        {
            scanning = true;
            PLog.Debug(TAG, $"Requesting target texture...", nameof(StartScan));
            cameraImageRenderer.RequestTargetTexture(RequestTargetTextureEventHandler);

            // A source from an earlier scan is reused while it has not been stopped.
            if(cancellationSource == null)
            {
                cancellationSource = new CancellationTokenSource();
            }
        }

        /// <summary>
        /// Stops the current scan
        /// </summary>
        public void StopScan()
        {
            scanning = false;

            try
            {
                if (cancellationSource != null)
                {
                    // Disposed straight after cancelling, so a decode still running can meet an
                    // ObjectDisposedException.
                    cancellationSource.Cancel();
                    cancellationSource.Dispose();
                    cancellationSource = null;
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Decodes the QR code from the current texture.
        /// </summary>
        private async void DecodeQr()
        {
            string qr = null;

            try
            {
                // Runs the decode off the main thread. A null source here throws a
                // NullReferenceException, which this catch does not handle.
                await Task.Run(() =>
                {
                    var result = reader.Decode(decodePixels, decodeWidth, decodeHeight);
                    qr = result?.Text;
                }, cancellationSource.Token);
            }
            catch (ObjectDisposedException)
            {
                PLog.Warning("Cancellation token is disposed");
            }
            catch (OperationCanceledException)
            {
            }

            // An empty result and a disposed token both leave qr null, so no event is raised.
            if (qr != null)
            {
                // QR code found.
                PLog.Debug("QR detected: " + qr);
                QRFound(qr);
            }

            // Always reset, so scanning resumes on the next interval.
            decodeComplete = true;
        }

        /// <summary>
        /// Calls the found event.
        /// </summary>
        /// <param name="code"></param>
        private void QRFound(string code)
        {
            OnQrCodeFound?.Invoke(code);
        }

        /// <summary>
        ///     Called when the component is being destroyed.
        /// </summary>
        private void OnDestroy()
        {
            // Cancels any decode in progress before the texture is destroyed.
            StopScan();

            // Destroy the screen texture
            DestroyImmediate(screenTexture);
        }
    }
}
