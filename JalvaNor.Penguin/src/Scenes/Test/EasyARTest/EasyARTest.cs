/*
 * Test component that scans the AR camera image for QR codes about once per second. Start asks the
 * camera renderer for a target render texture, and the callback stores it. Update copies that
 * texture into a screen-sized texture, decodes it and logs whether a QR code was found.
 */
using JalvaNor.Penguin.Util;
using easyar;
using UnityEngine;
using System.Collections.Generic;
using ZXing;
using ZXing.Common;

namespace JalvaNor.Penguin.Scenes.Test.EasyARTest
{
    public class EasyARTest : MonoBehaviour
    {
        public ARSession arSession;

        private CameraImageRenderer cameraRenderer;
        private RenderTexture renderTexture;
        private Texture2D screenTexture;

        private IBarcodeReader qrCodeReader;

        // QR
        private float deltaTime = 0f;

        void Awake()
        {
            cameraRenderer = arSession.GetComponentInChildren<CameraImageRenderer>();
            // Sized to the screen once in Awake; Decode is given this texture's size.
            screenTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

            // Only QR codes are searched, in their given orientation and polarity, using the
            // faster non-exhaustive search.
            qrCodeReader = new BarcodeReader
            {
                Options = new DecodingOptions
                {
                    TryHarder = false,
                    PossibleFormats = new List<BarcodeFormat>
                    {
                        BarcodeFormat.QR_CODE
                    }
                },
                // don't allow rotation
                AutoRotate = false,
                // don't invert QR codes
                TryInverted = false
            };
        }

        void Start()
        {
            cameraRenderer.RequestTargetTexture(RequestTargetTextureEventHandler);
        }

        void Update()
        {
            deltaTime += Time.deltaTime;
            // Scans only once a texture has arrived and more than a second has built up.
            if (renderTexture && deltaTime > 1f)
            {
                RenderTexture.active = renderTexture;
                screenTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
                Color32[] pixels = screenTexture.GetPixels32();

                var result = qrCodeReader.Decode(pixels, screenTexture.width, screenTexture.height);

                if (result?.Text != null)
                {
                    PLog.Debug("QR detected: " + result.Text);
                }
                else
                {
                    PLog.Debug("No QR detected");
                }
            }

            // Subtracting one second instead of resetting keeps the leftover time, e.g. 1.2
            // becomes 0.2, so scans stay near one per second.
            if (deltaTime > 1f)
            {
                deltaTime -= 1;
            }
        }

        private void RequestTargetTextureEventHandler(Camera camera, RenderTexture renderTexture)
        {
            if (renderTexture)
            {
                PLog.Debug("Received target texture!");
            }
            else
            {
                PLog.Debug("Target texture unset!");
            }

            // A null texture from the renderer stops scanning until a new one arrives.
            this.renderTexture = renderTexture;
        }
    }
}
