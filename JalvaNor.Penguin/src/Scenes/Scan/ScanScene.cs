/*
 * Listens to a ScanController for cover and QR detections. On each detection it stops tracking and
 * logs the result. A QR code held in the static field when Start runs is handled once and then
 * cleared. Handlers are attached in OnEnable and detached in OnDisable, so the controller never
 * calls into a disabled scene.
 */
using System;
using JalvaNor.Penguin.Model;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Scenes.General.Scan;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Scan
{
    public class ScanScene : MonoBehaviour
    {
        private const string TAG = nameof(ScanScene);
        
        [SerializeField] private ScanController scanController;

        /// <summary>
        /// Static, so the value outlives any single ScanScene instance; Start consumes it and
        /// resets it to null so it is handled only once.
        /// </summary>
        private static string qrCode;

        protected void Start()
        {
            if (qrCode != null)
            {
                OnQrFound(qrCode);
                qrCode = null;
            }
        }

        protected void OnEnable()
        {
            // Falls back to a scene search when the serialized reference is unassigned; if none is
            // found, no handlers are attached.
            if (scanController == null)
                scanController = FindObjectOfType<ScanController>();
            if (scanController != null)
            {
                scanController.OnCoverFound += OnCoverFound;
                scanController.OnQrFound += OnQrFound;
            }
        }

        protected void OnDisable()
        {
            if (scanController != null)
            {
                scanController.OnCoverFound -= OnCoverFound;
                scanController.OnQrFound -= OnQrFound;
            }
        }

        public void Login(Action onLogin, Action onCancel)
        {
            // Only stops the camera; nothing guards against scanController being null here.
            scanController.StopCamera();
        }

        private void OnCoverFound(string identifier)
        {
            // Each detection stops tracking before the identifier is logged.
            scanController.StopTracking();
            PLog.Info(TAG, $"Cover found, identifier: '{identifier}'");
        }

        private void OnQrFound(string qr)
        {
            scanController.StopTracking();
            
            PLog.Info(TAG, $"QR found, code: '{qr}'");
        }
    }
}
