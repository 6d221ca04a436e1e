/*
 * Hosts the scan screen: it passes view lifecycle steps on to the ScanController and turns scan
 * results into a BackFlipView. On load it registers an image target for every catalog cover whose
 * cached image exists on disk. Showing the view opens the camera, then starts tracking and fades
 * out a screen fill. Hiding it stops tracking, fades the fill back in, then closes the camera. A
 * found cover opens its catalog item directly, while a QR code is looked up through a service call
 * whose errors and empty results lead to alerts or popups.
 */
using System.Collections;
using System.IO;
using System.Linq;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Alert;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using JalvaNor.Platypus.Localisation;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Scan
{
    public class ScanView : SimpleView
    {
        private const string Tag = "ScanView";
        
        [Header("Views")] 
        [SerializeField] private UiItem infoView;
        /// <summary>
        /// Full-screen graphic that is faded out once the view is shown and faded back in while it
        /// hides.
        /// </summary>
        [SerializeField] private Graphic screenFill;

        [Header("Controls")]
        [SerializeField] private Button btnBack;
        [SerializeField] private Button btnInfo;
        [SerializeField] private Button btnCloseInfo;
        
        [Header("Easy AR")]
        [SerializeField] private ScanController scanController;

        /// <summary>
        /// Static so it outlives this view; it is set from the product key of each successful QR
        /// scan.
        /// </summary>
        public static string LastScannedKey;

        protected override void Awake()
        {
            base.Awake();
            // Initialize has no yield before its yield break, so StartCoroutine runs all of it
            // here and the events are subscribed before Start.
            StartCoroutine(Initialize());
            infoView.SetInstantVisibility(false);
        }

        private IEnumerator Initialize()
        {
            scanController.OnCoverFound += OnCoverFound;
            scanController.OnQrFound += OnQrFound;
            
            screenFill.gameObject.SetActive(true);
            yield break;
        }
        
        protected override void Start()
        {
            AppController.Instance.Initialize();
            base.Start();
            
            btnBack.onClick.AddListener(Close);
            btnInfo.onClick.AddListener(() =>
            {
                infoView.SetVisibility(true);
            });
            btnCloseInfo.onClick.AddListener(() =>
            {
                infoView.SetVisibility(false);
            });
        }

        protected override IEnumerator Load()
        {
            yield return base.Load();

            PLog.Info(Tag, string.Format("Creating image targets for {0} catalog items...", CatalogManager.Instance.CatalogItems.Count), "Load");
            foreach (var item in CatalogManager.Instance.CatalogItems)
            {
                var updateKey = item.UpdateKey;
                
                // Items without a cover list are skipped. An item with three cover URLs gets up to
                // three targets, all under the same update key.
                if (item.CoverScanUrlList == null) continue;
                
                foreach (var coverUrl in item.CoverScanUrlList)
                {
                    var coverPath = AssetManager.GetCachedCoverPath(coverUrl);
                    
                    // Only covers already in the cache are used; a missing file is logged and
                    // skipped.
                    if (!File.Exists(coverPath))
                    {
                        PLog.Warning(Tag, $"Could not find scan cover '{coverPath}' for target '{updateKey}'", "Load");
                        continue;
                    }
                    
                    // Failures are caught per target, so one bad image does not stop the remaining
                    // covers.
                    try
                    {
                        scanController.CreateImageTarget(updateKey, coverPath);
                    }
                    catch (System.Exception e)
                    {
                        PLog.Exception(Tag, $"Failed to create image target for '{updateKey}'", e, "Load");
                    }
                }
            }
            PLog.Info(Tag, "Creating image targets complete.", "Load");
        }

        public override void VisualShow()
        {
            base.VisualShow();
            // The camera opens as the show begins, but tracking only starts in ShowComplete.
            scanController.StartCamera();
        }

        protected override void ShowComplete()
        {
            base.ShowComplete();
            scanController.StartTracking();

            // Once the 0.5 s fade reaches zero alpha, the fill is deactivated so it no longer
            // covers the camera image.
            if (screenFill != null)
            {
                screenFill.DOFade(0, 0.5f).OnComplete(() =>
                {
                    screenFill.gameObject.SetActive(false);
                });
            }
        }

        public override void VisualHide()
        {
            base.VisualHide();
            // Checking IsTracking skips a second stop when a scan result has already stopped
            // tracking.
            if (scanController.IsTracking) scanController.StopTracking();

            if (screenFill != null)
            {
                // The fill is activated before fading so the fade-in is visible.
                screenFill.gameObject.SetActive(true);
                screenFill.DOFade(1.0f, 0.5f);
            }
        }
        
        protected override void HideComplete()
        {
            base.HideComplete();
            if (scanController != null)
                scanController.StopCamera();
        }

        public override void Reactivate(ViewData vd)
        {
            base.Reactivate(vd);
            // Returning to this view restarts both the camera and tracking, which a scan or a hide
            // had stopped.
            scanController.StartCamera();
            scanController.StartTracking();
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the controller from calling back into a destroyed view.
            scanController.OnCoverFound -= OnCoverFound;
            scanController.OnQrFound -= OnQrFound;
        }

        private void OnCoverFound(string updateKey)
        {
            // Tracking stops first so no further scan results arrive while the detail view opens.
            scanController.StopTracking();
            
            PLog.Info(Tag, "Cover found, updateKey: " + updateKey, "OnCoverFound");
            
            var item = CatalogManager.Instance.GetCatalogItem(updateKey);
            
            PenguinAnalytics.Custom("scan_cover", PenguinAnalytics.GetCatalogItemAnalyticsData(item));
            
            var viewData = new ViewData();
            viewData.Metadata.Add("backflip.catalog_item", item);
            ViewController.Instance.OpenView<BackFlipView>(viewData);
            
            AudioManager.Instance.PlayAudio(Sounds.Instance.ScanBook);
        }

        /// <summary>
        /// Loads catalog item matching supplied qr code.
        /// </summary>
        private void OnQrFound(string qrCode)
        {
            PLog.Info(Tag, "QR found, code: " + qrCode, "OnQrFound");

            // Invalid codes are ignored and tracking keeps running, so the reader can report the
            // next code.
            if (!QRToolController.IsValidQR(qrCode))
                return;
            
            scanController.StopTracking();
            ViewController.Instance.ShowLoadingView();

            // Only the last path segment is sent: for a code a/b/XYZ the lookup uses XYZ, and a
            // code without slashes is used whole.
            var parsedQrCode = qrCode.Split('/').Last();
            GetProductForQRCode(parsedQrCode);
        }

        private void GetProductForQRCode(string qrCode)
        {
            UnityThread.ExecuteCoroutine(WapitiController.GetProductForQRCode(qrCode, (product, license, exception) =>
            {
                // The loading view shown in OnQrFound is hidden first, on every outcome of the
                // lookup.
                ViewController.Instance.HideLoadingView();
                
                if (exception != null)
                {
                    if (AlertView.IsAlertViewError(exception.Error))
                    {
                        // Alert-type errors offer either closing the view or retrying the same
                        // parsed code, and tracking stays stopped during the retry.
                        AlertView.ShowServiceError(exception.Error, Close, () =>
                        {
                            GetProductForQRCode(qrCode);
                        });
                        return;
                    }
                    else
                    {
                        PopupView.ShowExceptionDialog(exception);
                    }
                    
                    // Tracking resumes after other errors so the user can scan again without leaving
                    // the view.
                    scanController.StartTracking();
                    return;
                }
                
                if (product == null)
                {
                    // An empty lookup shows a popup and resumes tracking only after the user
                    // continues.
                    PLog.Warning(Tag, $"No product found for QR code {qrCode}", "GetProductForQRCode");
                    PopupView.Show
                    (   
                        LanguageManager.Instance.GetLocalisedString("popup.title"),
                        LanguageManager.Instance.GetLocalisedString("landing.evrovo.scan.invalid.qr"),
                        LanguageManager.Instance.GetLocalisedString("popup.continue"),
                        () =>
                        {
                            scanController.StartTracking();
                        }
                    );
                    return;
                }
                
                AudioManager.Instance.PlayAudio(Sounds.Instance.ScanBook);

                var item = CatalogManager.Instance.GetOrCreateCatalogItem(product);

                // Unlike the earlier failure paths, this one does not restart tracking.
                if (item == null)
                {
                    var err = "No catalog item could be found or created.";
                    PLog.Error(Tag, err, "GetProductForQRCode");
                    PopupView.ShowExceptionDialog(new ServiceException(err, ServiceError.UNEXPECTED_ERROR));
                    return;
                }

                // The license's organisation_type picks the analytics event: library, school, or
                // scan_qr_other for any other or missing value.
                var organizationType = license.Token.GetMetaProperty("organisation_type");

                if (organizationType == "library")
                {
                    PenguinAnalytics.Custom("scan_qr_library", PenguinAnalytics.GetCatalogItemAnalyticsData(item));
                }
                else if (organizationType == "school")
                {
                    PenguinAnalytics.Custom("scan_qr_school", PenguinAnalytics.GetCatalogItemAnalyticsData(item));
                }
                else
                {
                    PenguinAnalytics.Custom("scan_qr_other", PenguinAnalytics.GetCatalogItemAnalyticsData(item));
                }

                LastScannedKey = product.Key; // Used for toast on home screen.

                // Unlike a cover scan, the QR path also passes the parsed code and the license to
                // BackFlipView.
                var viewData = new ViewData();
                viewData.Metadata.Add("backflip.catalog_item", item);
                viewData.Metadata.Add("backflip.qr_code", qrCode);
                viewData.Metadata.Add("backflip.qr_license", license);
                ViewController.Instance.OpenView<BackFlipView>(viewData);
            }));
        }
    }
}
