/*
 * Scans a book cover and its QR code through the camera, then lets the user couple that QR code to
 * the scanned catalog item, or ask for decoupling when the code is already linked. Load registers
 * image targets from the cached scan covers. The show and hide lifecycle starts and stops the
 * camera and tracking. The controller's found and lost events drive two pulsing icon animations.
 * Its OnFound event passes the cover's update key and the QR text to InternalGenerate. That method
 * checks subscriptions, asks WapitiController which product owns the QR, and shows popups whose
 * buttons restart tracking or leave through OnBackPressed.
 */
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using DG.Tweening;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Scan
{
    public class QRToolView : SimpleView
    {
        /// <summary>
        /// Log category passed to every PLog call in this view.
        /// </summary>
        private const string Tag = "QRToolView";

        [Header("Controls")]
        [SerializeField] private Button btnBack;
        /// <summary>
        /// Set to the localised scanning text in StartTracking and cleared in StopTracking.
        /// </summary>
        [SerializeField] private TextMeshProUGUI txtStatus;
        /// <summary>
        /// Started in StartTracking and completed in StopTracking, so it spins only while the
        /// controller is tracking.
        /// </summary>
        [SerializeField] private InlineLoader inlineLoader;

        // Book QR fancy animation images
        [SerializeField] private RectTransform iconBook;
        /// <summary>
        /// Only ever hidden in this view; the found animations show the small check instead.
        /// </summary>
        [SerializeField] private RectTransform iconBookCheckLarge;
        [SerializeField] private RectTransform iconBookCheckSmall;

        // Qr QR fancy animation images
        [SerializeField] private RectTransform iconQr;
        /// <summary>
        /// Only ever hidden in this view, like the large book check.
        /// </summary>
        [SerializeField] private RectTransform iconQrCheckLarge;
        [SerializeField] private RectTransform iconQrCheckSmall;

        [Header("Scanning")]
        [SerializeField] private QRToolController controller;

#pragma warning disable CS0108
        /// <summary>
        /// Starts both pulses with the QR icon delayed half a cycle so the two icons alternate,
        /// then hooks the four found/lost handlers; OnDestroy removes them.
        /// </summary>
        protected override void Awake()
#pragma warning restore CS0108
        {
            base.Awake();
            ShowBookScanningAnimation();
            ShowQrScanningAnimation(delay: true);

            controller.ImageFound += QRToolController_OnImageFound;
            controller.ImageLost += QRToolController_OnImageLost;
            controller.QRFound += QRToolController_OnQrFound;
            controller.QRLost += QRToolController_OnQrLost;
        }

        private void QRToolController_OnImageFound()
        {
            ShowBookFoundAnimation();
        }

        /// <summary>
        /// Returns to the pulsing state when the cover leaves the camera view.
        /// </summary>
        private void QRToolController_OnImageLost()
        {
            // Prevent the animation being 'reset' after a success is handled and the controller is stopped
            if (!controller.IsTracking)
            {
                return;
            }

            ShowBookScanningAnimation();
        }

        private void QRToolController_OnQrFound()
        {
            ShowQrFoundAnimation();
        }

        /// <summary>
        /// Mirrors the book-lost handler for the QR icon.
        /// </summary>
        private void QRToolController_OnQrLost()
        {
            // Prevent the animation being 'reset' after a success is handled and the controller is stopped
            if (!controller.IsTracking)
            {
                return;
            }

            ShowQrScanningAnimation();
        }

#pragma warning disable CS0108
        /// <summary>
        /// The app controller is initialised before base.Start runs. OnFound is subscribed here
        /// rather than in Awake, and OnDestroy removes it together with the other handlers.
        /// </summary>
        protected override void Start()
#pragma warning restore CS0108
        {
            App.AppController.Instance.Initialize();
            base.Start();

            btnBack.onClick.AddListener(Close);

            // Listen to scan events
            controller.OnFound += OnFound;
        }

        /// <summary>
        /// Runs base.Load first so the catalog is loaded before image targets are created from its
        /// items.
        /// </summary>
        protected override IEnumerator Load()
        {
            // Load app assets/scenes etc.
            yield return base.Load();

            // Setup scanning assets
            PLog.Info(Tag, $"Creating image targets for {CatalogManager.Instance.CatalogItems.Count} catalog items...");
            foreach (var item in CatalogManager.Instance.CatalogItems)
            {
                // The update key is used as the target name, so OnFound can report which catalog
                // item was recognised.
                var updateKey = item.UpdateKey;
                // A null list skips the item; an empty list simply runs the inner loop zero times.
                if (item.CoverScanUrlList == null)
                {
                    // Items without scan covers can not be scanned
                    continue;
                }

                // Try each of the available url's
                foreach (var coverUrl in item.CoverScanUrlList)
                {
                    // Each URL maps to a local cache path; covers not yet on disk are skipped with
                    // a warning. One item can get several targets, all under the same update key.
                    var path = AssetManager.GetCachedCoverPath(coverUrl);
                    if (!File.Exists(path))
                    {
                        PLog.Warning(Tag, $"Could not find scan cover '{path}' for target '{updateKey}'");
                        continue;
                    }

                    // A failing cover is logged and the loop goes on, so one bad image does not
                    // block the remaining targets.
                    try
                    {
                        // Create image targets
                        controller.CreateImageTarget(updateKey, path);
                    }
                    catch (Exception e)
                    {
                        PLog.Exception(Tag, $"Failed to create image target for '{updateKey}'", e);
                    }
                }
            }
            PLog.Info(Tag, $"Creating image targets complete.");

            yield break;
        }

        /// <summary>
        /// Hides both book check marks and restarts the pulse from the current scale.
        /// </summary>
        private void ShowBookScanningAnimation()
        {
            iconBookCheckLarge.gameObject.SetActive(false);
            iconBookCheckSmall.gameObject.SetActive(false);
            Pulse(iconBook);
        }

        /// <summary>
        /// Same as the book version; delay shifts the QR pulse by 0.75 s.
        /// </summary>
        private void ShowQrScanningAnimation(bool delay = false)
        {
            iconQrCheckLarge.gameObject.SetActive(false);
            iconQrCheckSmall.gameObject.SetActive(false);
            Pulse(iconQr, delay);
        }

        /// <summary>
        /// The pulse may have stopped mid-shrink, between 1 and 0.7, so the scale is reset to 1
        /// before the check mark appears.
        /// </summary>
        private void ShowBookFoundAnimation()
        {
            iconBook.DOKill();
            iconBook.transform.localScale = Vector3.one; // Start with original size
            iconBookCheckSmall.gameObject.SetActive(true);
        }

        private void ShowQrFoundAnimation()
        {
            iconQr.DOKill();
            iconQr.transform.localScale = Vector3.one; // Start with original size
            iconQrCheckSmall.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only target is null-checked. DOKill removes any running tween first, so repeated calls
        /// never stack tweens.
        /// </summary>
        private static void Pulse(RectTransform target, bool delay = false)
        {
            if (target == null)
            {
                return;
            }

            target.DOKill();
            // Loops forever (-1), yo-yoing between the current scale and 0.7 over 0.75 s per leg.
            // With a 0.75 s delay, the QR icon starts shrinking just as the book icon starts
            // growing back.
            var tweener = target.DOScale(new Vector3(0.7f, 0.7f, 1), 0.75f)
                .SetLoops(-1, LoopType.Yoyo)
                .SetEase(Ease.InCubic);
            if (delay)
            {
                tweener.SetDelay(0.75f);
            }
        }

        /// <summary>
        /// Resets the UI to the scanning state before tracking resumes. Every popup outcome that
        /// keeps the user on this screen calls this.
        /// </summary>
        private void StartTracking()
        {
            inlineLoader.StartLoad();
            txtStatus.text = LanguageManager.Instance.GetLocalisedString("qrtool.status.scanning");

            ShowBookScanningAnimation();
            ShowQrScanningAnimation(delay: true);

            controller.StartTracking();
        }

        /// <summary>
        /// Stops the controller only if it is tracking, then clears the status text and loader.
        /// Called when the view hides and when a valid code is found.
        /// </summary>
        private void StopTracking()
        {
            // Stop tracking
            if (controller.IsTracking)
            {
                controller.StopTracking();
            }

            txtStatus.text = "";

            inlineLoader.CompleteLoad();
        }

        #region SimpleView

        /// <summary>
        /// The camera starts when the show begins, but tracking waits for ShowComplete.
        /// </summary>
        public override void VisualShow()
        {
            base.VisualShow();

            // Start scanning
            controller.StartCamera();
        }

        protected override void ShowComplete()
        {
            base.ShowComplete();

            StartTracking();
        }

        public override void VisualHide()
        {
            base.VisualHide(); // Start hide	

            StopTracking();
        }

        /// <summary>
        /// The controller is null-checked here, unlike the other lifecycle methods.
        /// </summary>
        protected override void HideComplete()
        {
            base.HideComplete();

            if (controller != null)
            {
                controller.StopCamera();
            }
        }

        /// <summary>
        /// Restarts both the camera and tracking when the view becomes active again.
        /// </summary>
        public override void Reactivate(ViewData vd)
        {
            base.Reactivate(vd);

            controller.StartCamera();
            StartTracking();
        }

        #endregion
        #region Private

        /// <summary>
        /// Removes every handler added in Awake and Start, so the controller holds no references to
        /// a destroyed view.
        /// </summary>
        private void OnDestroy()
        {
            controller.OnFound -= OnFound;

            controller.ImageFound -= QRToolController_OnImageFound;
            controller.ImageLost -= QRToolController_OnImageLost;
            controller.QRFound -= QRToolController_OnQrFound;
            controller.QRLost -= QRToolController_OnQrLost;
        }

        /// <summary>
        /// Invalid codes are dropped while tracking keeps running. A valid code stops tracking so
        /// later detections cannot start a second flow while popups are open.
        /// </summary>
        private void OnFound(string updateKey, string code)
        {
            PLog.Info(Tag, $"Found book with updateKey '{updateKey}' and code '{code}'");

            if (!QRToolController.IsValidQR(code))
            {
                // Discard invalid QR codes
                return;
            }

            // Since we found a valid code and are actively coupling/decoupling we should
            // stop the tracking until we return to the scan view
            StopTracking();

            StartCoroutine(InternalGenerate(updateKey, code));
        }

        /// <summary>
        /// Checks subscriptions and the scanned item, asks the service which product the QR belongs
        /// to, and shows the matching popup. The local callback captures qr, bios and item.
        /// </summary>
        private IEnumerator InternalGenerate(string updateKey, string code)
        {
            // Keeps only the text after the last '/': "a/b/XYZ" gives "XYZ", and a code without
            // '/' is used whole.
            var urlParts = code.Split('/');
            var qr = urlParts.Last();

            // Both subscription types are looked up with the same "library" argument; either may
            // be null.
            var pictureSub = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Picture, "library");
            var aviSub = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Avi, "library");
            string bios;

            // Shouldn't be able to get here without subscriptions, but just in case.
            if (pictureSub == null && aviSub == null)
            {
                // With no subscription at all, the error dialog leaves the screen through
                // OnBackPressed instead of resuming tracking.
                PLog.Error(Tag, "Failed to get valid avi or picture subscription, you shouldn't be able to be here.");
                PopupView.ShowExceptionDialog(new ServiceException("No valid subscription found.", ServiceError.UNEXPECTED_ERROR), OnBackPressed);
                yield break;
            }

            // An unknown update key silently resumes scanning.
            var item = CatalogManager.Instance.GetCatalogItem(updateKey);
            if (item == null)
            {
                // Sanity check: seems that everything is already scanned?
                StartTracking();
                yield break;
            }

            // The scanned book's type must match an active subscription; the popup's continue
            // button resumes tracking.
            if (item.BookType == WapitiProduct.WapitiProductBookType.Picture && pictureSub == null)
            {
                // We don't have an active picture subscription
                PLog.Error(Tag, "There's no picture subscription active on this account");
                PopupView.Show(
                    LanguageManager.Instance.GetLocalisedString("qrtool.licensemismatch"),
                    LanguageManager.Instance.GetLocalisedString("qrtool.missinglicense.pb"),
                    LanguageManager.Instance.GetLocalisedString("popup.continue"),
                    StartTracking);
                yield break;
            }

            // Same check for the Avi book type.
            if (item.BookType == WapitiProduct.WapitiProductBookType.Avi && aviSub == null)
            {
                // We don't have an active avi subscription
                PLog.Error(Tag, "There's no avi subscription active on this account");
                PopupView.Show(
                    LanguageManager.Instance.GetLocalisedString("qrtool.licensemismatch"),
                    LanguageManager.Instance.GetLocalisedString("qrtool.missinglicense.avi"),
                    LanguageManager.Instance.GetLocalisedString("popup.continue"),
                    StartTracking);
                yield break;
            }

            // Base organisationID for coupling on the first active subscription we find
            bios = pictureSub?.License.GetMetaProperty("organisation_id") ?? aviSub?.License.GetMetaProperty("organisation_id");

            // Suspends this coroutine until the service call finishes; the callback then decides
            // which popup to show.
            yield return WapitiController.GetProductForQRCode(qr, OnGetProductForQRCodeCallback);

            void OnGetProductForQRCodeCallback(WapitiProduct product, WapitiLicense license, ServiceException serviceException)
            {
                // An unknown-QR error gets its own message; any other error shows its localised
                // text. Both resume tracking.
                if (serviceException != null)
                {
                    if (serviceException.Error.Equals(ServiceError.TOKEN_EVROVO_QR_UNKNOWN))
                    {
                        PopupView.Show(
                            LanguageManager.Instance.GetLocalisedString("popup.title"),
                            LanguageManager.Instance.GetLocalisedString("qrtool.invalid_qr"),
                            LanguageManager.Instance.GetLocalisedString("popup.continue"),
                            delegate { StartTracking(); });
                    }
                    else
                    {
                        PopupView.Show(
                            LanguageManager.Instance.GetLocalisedString("qrtool.error"),
                            serviceException.Error.GetLocalizedErrorMessage(),
                            LanguageManager.Instance.GetLocalisedString("popup.continue"),
                            delegate { StartTracking(); });
                    }
                    return;
                }

                // A non-null product means the QR is already linked. The library name comes from
                // the linked license token, not from the user's subscription.
                if (product != null)
                {
                    // QR for Wapiti product
                    var wapitiCatalogItem = CatalogManager.Instance.GetCatalogItem(product.UpdateKey);
                    var title = wapitiCatalogItem.Title;

                    // Get library name
                    var organisationID = license.Token.GetMetaProperty("organisation_id");
                    // Library data is loaded only for this lookup and unloaded right after; a
                    // missing name falls back to a localised "unknown" label.
                    LibraryDataManager.Instance.Load();
                    var libraryName = LibraryDataManager.Instance.GetLibraryName(organisationID) ?? LanguageManager.Instance.GetLocalisedString("library.data.unknown");
                    LibraryDataManager.Instance.Unload();

                    // Display info popup
                    PopupView.Show(
                        LanguageManager.Instance.GetLocalisedString("qrtool.checklink"),
                        string.Format(LanguageManager.Instance.GetLocalisedString("qrtool.checklink.desc"), title, libraryName),
                        LanguageManager.Instance.GetLocalisedString("popup.no"),
                        delegate { RequestDecoupling(title, qr, wapitiCatalogItem, bios, organisationID); },
                        LanguageManager.Instance.GetLocalisedString("popup.yes"),
                        delegate { StartTracking(); });
                }
                else
                {
                    // QR for Evrovo
                    var title = CatalogManager.Instance.GetCatalogItem(updateKey).Title;

                    // Get library name
                    var organisationID = bios;
                    // Same lookup as above, but for the user's own organisation (bios).
                    LibraryDataManager.Instance.Load();
                    var libraryName = LibraryDataManager.Instance.GetLibraryName(organisationID) ?? LanguageManager.Instance.GetLocalisedString("library.data.unknown");
                    LibraryDataManager.Instance.Unload();

                    // Display info popup
                    PopupView.Show(
                        LanguageManager.Instance.GetLocalisedString("qrtool.link"),
                        string.Format(LanguageManager.Instance.GetLocalisedString("qrtool.link.desc"), title, libraryName),
                        LanguageManager.Instance.GetLocalisedString("popup.no"),
                        delegate { StartTracking(); },
                        LanguageManager.Instance.GetLocalisedString("popup.yes"),
                        delegate { StartCoroutine(RequestCoupling(qr, item, bios)); });
                }
            }
        }

        /// <summary>
        /// Builds a plain-text body with a header line, a [LINK] section (QR, title, product key,
        /// linked library) and a [USER] section (name, e-mail, logged-in library). It sends the
        /// body through Support.Send; both outcomes resume tracking.
        /// </summary>
        private void RequestDecoupling(string title, string qr, WapitiCatalogItem wapitiCatalogItem, string loggedInOrganisationID, string linkedOrganisationID)
        {
            // Get user display name and email
            UserManager.Instance.CurrentUser.GetDisplayNameAndEmail(out var userDisplayName, out var userEmail);

            // Create mail body
            var sb = new StringBuilder();
            sb.AppendLine("Verzoek tot ontkoppeling");
            sb.AppendLine();
            sb.AppendLine("Gescanned boekje : '" + title + "'");
            sb.AppendLine();
            sb.AppendLine("[LINK]");
            sb.AppendLine("QR : '" + qr + "'");
            sb.AppendLine("Title : '" + title + "'");
            sb.AppendLine("Product: '" + wapitiCatalogItem.ProductKey + "'");
            // Loaded once for the two library-name lookups below and unloaded after the body is
            // complete.
            LibraryDataManager.Instance.Load();
            sb.AppendLine("BIB : '" + (LibraryDataManager.Instance.GetLibraryName(linkedOrganisationID) ?? LanguageManager.Instance.GetLocalisedString("library.data.unknown")) + "' (id '" + linkedOrganisationID + "')");
            sb.AppendLine();
            sb.AppendLine("[USER]");
            sb.AppendLine("Display name: '" + userDisplayName + "'");
            sb.AppendLine("E-mail: '" + userEmail + "'");
            sb.AppendLine("BIB: '" + (LibraryDataManager.Instance.GetLibraryName(loggedInOrganisationID) ?? LanguageManager.Instance.GetLocalisedString("library.data.unknown")) + "' (id '" + loggedInOrganisationID + "')");
            sb.AppendLine();
            LibraryDataManager.Instance.Unload();

            // The user's e-mail is passed alongside the body; the two local functions handle the
            // result.
            Support.Send(userEmail, sb.ToString(), OnSuccess, OnFail);
            
            void OnSuccess()
            {
                PopupView.Show(
                    LanguageManager.Instance.GetLocalisedString("qrtool.decouple.request.send"),
                    LanguageManager.Instance.GetLocalisedString("qrtool.decouple.request.send.desc"),
                    LanguageManager.Instance.GetLocalisedString("popup.continue"),
                    delegate { StartTracking(); });
            }

            // The failure text includes the QR code; the exception itself is not shown.
            void OnFail(ServiceException se)
            {
                PopupView.Show(
                    LanguageManager.Instance.GetLocalisedString("qrtool.decouple.request.failed"),
                    string.Format(LanguageManager.Instance.GetLocalisedString("qrtool.decouple.request.failed.desc"), qr),
                    LanguageManager.Instance.GetLocalisedString("popup.continue"),
                    delegate { StartTracking(); });
            }
        }

        /// <summary>
        /// Asks the service for a token that links the QR to the item's product key under the
        /// logged-in organisation. The popups that follow come from the service result.
        /// </summary>
        private IEnumerator RequestCoupling(string qr, WapitiCatalogItem wapitiCatalogItem, string loggedInOrganisationID)
        {
            // Create service call
            var serviceCall = ServiceManager.CreateGenerateQRLinkedToken(loggedInOrganisationID, wapitiCatalogItem.ProductKey, qr);

            // Call the service and wait for completion
            yield return serviceCall.CallService();

            // Check result
            var serviceException = serviceCall.ServiceResult.ServiceException;
            // On success, "no" leaves the screen through OnBackPressed and "yes" resumes scanning
            // for another book.
            if (serviceException == null)
            {
                PLog.Info(Tag, "Successfully generated token with product key '" + wapitiCatalogItem.ProductKey + "' and qr '" + qr + "' for bios '" + loggedInOrganisationID + "'");

                PopupView.Show(
                    LanguageManager.Instance.GetLocalisedString("qrtool.link.success"),
                    LanguageManager.Instance.GetLocalisedString("qrtool.link.success.desc"),
                    LanguageManager.Instance.GetLocalisedString("popup.no"),
                    OnBackPressed,
                    LanguageManager.Instance.GetLocalisedString("popup.yes"),
                    delegate { StartTracking(); });
            }
            else
            {
                PLog.Exception(Tag, "Failed to couple QR code", serviceException);

                // An unknown QR gets the same message as in InternalGenerate; other errors show
                // the generic exception dialog, then resume tracking.
                if (serviceException.Error.Equals(ServiceError.TOKEN_EVROVO_QR_UNKNOWN))
                {
                    PopupView.Show(
                        LanguageManager.Instance.GetLocalisedString("popup.title"),
                        LanguageManager.Instance.GetLocalisedString("qrtool.invalid_qr"),
                        LanguageManager.Instance.GetLocalisedString("popup.continue"),
                        delegate { StartTracking(); });
                }
                else
                {
                    PopupView.ShowExceptionDialog(serviceException, delegate { StartTracking(); });
                }
            }
        }

        #endregion
    }
}
