/*
 * Runs app startup as a set of static flags and coroutines. StartInitCoroutine starts a catalog
 * init step whose events set those flags, and at the same time starts InternalContinue, which
 * polls the flags. InternalContinue stops at the first pending screen: required update, terms,
 * maintenance alert, push alert or notifications. Each stop clears its flag, so a later Continue
 * call resumes past it. The step's completion starts a background chain of licences, library and
 * locale lists and three cover download phases; the first phase sets InitComplete. After that the
 * chain opens either a QR product view or the catalog or landing view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Scenes.Startup;
using JalvaNor.Penguin.Scenes.Startup.NotificationsView;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Alert;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Utils;
using JalvaNor.Penguin.Source.App.InitSteps;
using JalvaNor.Penguin.Model.Wapiti;
using UnityEngine;
using JalvaNor.Penguin.Scenes.General.Landing;
using JalvaNor.Penguin.Source.Model;

namespace JalvaNor.Penguin.App
{
    public static class AppInitChain
    {
        private const string TAG = "AppInitChain";
        
        /// <summary>
        /// Set by the catalog step's events or by SetOfflineStatus and polled every 0.1 s by
        /// InternalContinue. Nothing here resets them to false, so a later pass does not wait
        /// again.
        /// </summary>
        private static bool appInfoRetrieved = false;
        private static bool messagesRetrieved = false;

        /// <summary>
        /// Set only after the third cover download phase; nothing in this class reads it.
        /// </summary>
        private static bool downloadsComplete = false;

        /// <summary>
        /// Becomes true after the first cover download phase, or at once when the app goes offline.
        /// WaitForAppInitChain polls it.
        /// </summary>
        public static bool InitComplete = false;

        /// <summary>
        /// Pending-screen flags, set by events or by StartInitChain and cleared by InternalContinue
        /// when their screen is shown. showMessages starts true, so notifications are considered on
        /// the first pass even if OnShowMessages is never raised.
        /// </summary>
        private static bool showWapitiOffline = false;
        private static bool showTermsConditions = false;
        private static bool showMessages = true;
        private static bool showPushNotificationsMessage = false;
        /// <summary>
        /// Guards the push token subscription so repeated Continue calls add the handler only once.
        /// </summary>
        private static bool pushNotificationsInitialized = false;
        /// <summary>
        /// True only while a pass is blocked on app info; ContinueOffline reads it to avoid
        /// starting a second pass.
        /// </summary>
        private static bool waitingForAppInfo = false;


        public static void StartInitChain()
        {
            // On a first run without internet, the alert receives StartInitCoroutine as its
            // callback instead of the chain starting now. This path returns early, so the push
            // notification flag is not set. Later runs start the chain even when offline.
            if (!ConnectionController.HasInternet() && AppDataManager.Instance.IsFirstRun)
            {
                AlertView.ShowInternetRequiredOnFirstRunAlert(StartInitCoroutine);
                return;
            }

            // Only show the PUSH notifications alert if push notifications are supported by the current platform
            if (PNSManager.PushNotificationsSupported && AppDataManager.Instance.PushNotificationsToken == null)
            {
                showPushNotificationsMessage = true;
            }

            StartInitCoroutine();
        }

        private static void StartInitCoroutine()
        {
            // The step runs alongside InternalContinue: its events only flip flags or switch to
            // offline mode, while Continue below starts polling at once. OnComplete starts the
            // background licence and download chain.
            InitCatalogStep initCatalogStep = new InitCatalogStep();
            initCatalogStep.OnAppInfoRetrieved += () => appInfoRetrieved = true;
            initCatalogStep.OnWapitiOffline += () =>
            {
                showWapitiOffline = true;
                // Going offline marks app info, messages and init as done, so any wait in
                // InternalContinue ends and the maintenance check comes next.
                SetOfflineStatus();
            };
            initCatalogStep.OnShowTermsAndConditions += () => showTermsConditions = true;
            initCatalogStep.OnShowMessages += () => showMessages = true;
            initCatalogStep.OnContinueOffline += ContinueOffline;
            initCatalogStep.OnMessagesRetrieved += () => messagesRetrieved = true;
            initCatalogStep.OnComplete += GetLicenses;
            initCatalogStep.WithLogging().Start();
            
            // Called right after Start, so the loader appears while the step is still working.
            Continue();
        }

        public static void Continue()
        {
            PLog.Info(TAG, "Continuing app init chain", "Continue");
            // Each call starts a new InternalContinue coroutine. Alerts that resume the chain
            // receive Continue as their callback.
            UnityThread.ExecuteCoroutine(InternalContinue());
        }

        private static IEnumerator InternalContinue()
        {
            // ShowLoader does nothing when the loader is already visible, so repeated passes keep
            // the same loader.
            ShowLoader();
            yield return WaitForLoader();

            if (!appInfoRetrieved)
            {
                PLog.Info(TAG, "Waiting until the app info has been retrieved...", "InternalContinue");
                // Marked so that ContinueOffline, which also sets appInfoRetrieved, does not start
                // a second pass while this one is about to resume.
                waitingForAppInfo = true;
                yield return WaitForAppInfoRetrieved();
                waitingForAppInfo = false;
                PLog.Info(TAG, "App info retrieved", "InternalContinue");
            }

            // A required update ends the chain without clearing any flag, so every later Continue
            // stops here again. Both values are tested because ApplicationInfo can set
            // UpdateRequired from the XML without finding a newer version; in that case this
            // branch is skipped.
            if (AppController.Instance.ApplicationInfo.UpdateAvailable && AppController.Instance.ApplicationInfo.UpdateRequired)
            {
                PLog.Info(TAG, "Waiting until the app info has been retrieved...", "InternalContinue");
                var viewData = new ViewData();
                viewData.Metadata.Add("show_update_required", true);
                ViewController.Instance.OpenView<NotificationsView>(viewData);
                yield break;
            }

            // Show terms & conditions
            if (showTermsConditions)
            {
                PLog.Info(TAG, "Showing terms and conditions", "InternalContinue");
                ViewController.Instance.OpenView<Scenes.Startup.TermsConditionsView.TermsConditionsView>();
                // Cleared before returning so the next Continue moves past this step. The
                // maintenance, push and notification screens below follow the same pattern.
                showTermsConditions = false;
                yield break;
            }

            // Show wapiti offline message
            if (showWapitiOffline)
            {
                PLog.Info(TAG, "Wapiti is in maintenance/unavailable", "InternalContinue");
                ApplicationInfo info = AppController.Instance.ApplicationInfo;
                // The alert resumes through Continue. Because SetOfflineStatus already ran, that
                // pass does not block on any of the waits below.
                AlertView.ShowMaintenanceAlert(Continue, info.WapitiTitle, info.WapitiText);
                showWapitiOffline = false;
                yield break;
            }

            // Show push notifications message
            if (showPushNotificationsMessage)
            {
                PLog.Info(TAG, "Show an alert about push notifications", "InternalContinue");
                AlertView.ShowPushNotificationsMessage(Continue);
                showPushNotificationsMessage = false;
                yield break;
            }

            // The token handler stores and sends each received token in a coroutine on the Unity
            // thread. It is subscribed before Init so a token raised during Init is caught.
            if (PNSManager.PushNotificationsSupported && !pushNotificationsInitialized)
            {
                PLog.Info(TAG, "Init push notification system", "InternalContinue");
                PNSManager.Instance.OnTokenReceived += (token) => UnityThread.ExecuteCoroutine(SendPushNotificationToken(token));
                pushNotificationsInitialized = true;
                PNSManager.Instance.Init();
            }

            if (!messagesRetrieved)
            {
                PLog.Info(TAG, "Waiting for messages...", "InternalContinue");
                yield return WaitForMessagesRetrieved();
                PLog.Info(TAG, "Messages received.", "InternalContinue");
            }

            // Runs on every pass that gets this far.
            NotificationManager.Instance.StartAutomatedRefresh();

            // Notifications are skipped while a QR code is pending, so a scanned code goes
            // straight to its product. Otherwise they show when an optional update exists or
            // startup notifications are present.
            if (showMessages && string.IsNullOrEmpty(AppController.Instance.QrCode))
            {
                if (AppController.Instance.ApplicationInfo.UpdateAvailable || NotificationManager.Instance.StartupNotifications.Count > 0)
                {
                    PLog.Info(TAG, "Show notifications", "InternalContinue");
                    ViewController.Instance.OpenView<NotificationsView>();
                    showMessages = false;
                    yield break;
                }
            }

            // Normal runs wait here for the first cover phase. Offline runs pass at once because
            // SetOfflineStatus already set InitComplete.
            if (!InitComplete)
            {
                PLog.Info(TAG, "Waiting for init to complete...", "InternalContinue");
                yield return WaitForAppInitChain();
                PLog.Info(TAG, "Init is complete.", "InternalContinue");
            }

            // Checking of QR code
            PLog.Info(TAG, "Checking if a QR code was received.", "InternalContinue");

            if (!string.IsNullOrEmpty(AppController.Instance.QrCode))
            {
                PLog.Info(TAG, "QR code received, getting product...", "InternalContinue");
                // The callback hides the loader itself because the coroutine ends with yield
                // break. An exception, an unknown product or a product whose UpdateKey has no
                // catalog item falls back to GoToFinalView.
                UnityThread.ExecuteCoroutine(WapitiController.GetProductForQRCode(AppController.Instance.QrCode, (product, license, exception) => {
                    ViewController.Instance.HideLoadingView();

                    if (exception != null)
                    {
                        PLog.Exception(TAG, "Exception while getting product for QR code", exception, "InternalContinue");
                        GoToFinalView();
                        return;
                    }

                    if (product == null)
                    {
                        PLog.Error(TAG, "No product found for QR code", "InternalContinue");
                        GoToFinalView();
                        return;
                    }

                    WapitiCatalogItem catalogItem = CatalogManager.Instance.GetCatalogItem(product.UpdateKey);

                    if (catalogItem == null)
                    {
                        PLog.Error(TAG, String.Format("No catalog item found for update key '{0}'", product.UpdateKey), "InternalContinue");
                        GoToFinalView();
                        return;
                    }

                    // History is set before opening BackFlipView, so it holds the same view
                    // GoToFinalView would choose.
                    AddFinalViewToHistory();
                    var viewData = new ViewData();
                    viewData.Metadata.Add("backflip.catalog_item", catalogItem);
                    viewData.Metadata.Add("backflip.qr_code", AppController.Instance.QrCode);
                    viewData.Metadata.Add("backflip.qr_license", license);
                    ViewController.Instance.OpenView<BackFlipView>(viewData);
                }));
                yield break;
            }

            GoToFinalView();
        }

        private static CustomYieldInstruction WaitForLoader()
        {
            // InTransition is passed as a method, so WaitWhile re-evaluates it each frame until no
            // view transition is running.
            return new WaitWhile(ViewController.Instance.InTransition);
        }

        private static void ShowLoader()
        {
            if (ViewController.Instance.IsLoadingViewVisible())
            {
                return;
            }
            ViewData viewData = new ViewData();
            // The startup lines are shown in random order, with pop-in turned off.
            viewData.SetMeta("loadingview.messages", GetStartupMessages());
            viewData.SetMeta("loadingview.messages.random", true);
            viewData.SetMeta("loadingview.pop.in", false);
            ViewController.Instance.ShowLoadingView(viewData);
        }

        private static string[] GetStartupMessages()
        {
            return new string[] { "Verfpotjes vullen", "Boekjes sorteren", "Pixels schilderen", "Video's terugspoelen",
                "Ondertitels schrijven", "Potloden slijpen", "Camera focussen", "Knoppen opblinken", "Kwasten uitspoelen",
                "Puzzelstukjes zoeken", "Theater stofzuigen", "Lens afvegen", "Menu ordenen", "Letters alfabetiseren",
                "Wolkjes ophangen", "Logo afstoffen", "Glitter bijvullen", "Spots goed hangen", "Zizo-thema's inkleuren",
                "Ezelsoren rechtstrijken"};
        }

        private static IEnumerator SendPushNotificationToken(string token)
        {
            PLog.Info(TAG, "Saving push notification token", "SendPushNotificationToken");
            // The token is stored and saved first because the send call receives no token
            // argument.
            AppDataManager.Instance.PushNotificationsToken = token;
            AppDataManager.Instance.Save();

            PLog.Info(TAG, "Sending push notification token", "SendPushNotificationToken");
            yield return WapitiController.SendPushNotificationToken();
        }

        private static void AddFinalViewToHistory()
        {
            // Makes the same choice as GoToFinalView: catalog when valid free borrowed books exist
            // or a non-default user is signed in, otherwise landing. The history holds that single
            // entry.
            if (ActivationsManager.Instance.GetFreeValidBorrowedCount() > 0)
            {
                List < ViewController.HistoryEntry > viewHistory = new List<ViewController.HistoryEntry>();
                viewHistory.Add(new ViewController.HistoryEntry(typeof(CatalogView)));
                ViewController.Instance.SetHistory(viewHistory);
                return;
            }

            if (UserManager.Instance.CurrentUser.IsDefaultUser == false)
            {
                List < ViewController.HistoryEntry > viewHistory = new List<ViewController.HistoryEntry>();
                viewHistory.Add(new ViewController.HistoryEntry(typeof(CatalogView)));
                ViewController.Instance.SetHistory(viewHistory);
                return;
            }

            List < ViewController.HistoryEntry > viewHistoryDefault = new List<ViewController.HistoryEntry>();
            viewHistoryDefault.Add(new ViewController.HistoryEntry(typeof(LandingView)));
            ViewController.Instance.SetHistory(viewHistoryDefault);
        }

        private static void GoToFinalView()
        {
            // The catalog is chosen whenever any free borrowed book is still valid, even for the
            // default user. In this method only the landing branch hides the loading view.
            if (ActivationsManager.Instance.GetFreeValidBorrowedCount() > 0)
            {
                PLog.Info(TAG, "User has free borrowed books that are still valid, skipping landing screen.", "GoToFinalView");
                ViewController.Instance.OpenView<CatalogView>();
                return;
            }

            if (UserManager.Instance.CurrentUser.IsDefaultUser == false)
            {
                PLog.Info(TAG, "Completing with user", "GoToFinalView");
                ViewController.Instance.OpenView<CatalogView>();
            }
            else
            {
                PLog.Info(TAG, "Completing without user", "GoToFinalView");
                ViewController.Instance.OpenView<LandingView>();
                ViewController.Instance.HideLoadingView();
            }
        }

        private static void SetOfflineStatus()
        {
            // Marks every wait in InternalContinue as satisfied and switches the app to offline
            // mode; nothing here resets these values.
            InitComplete = true;
            messagesRetrieved = true;
            AppController.Instance.OfflineModus = true;
            appInfoRetrieved = true;
        }

        private static void ContinueOffline()
        {
            SetOfflineStatus();
            // A pass blocked on app info already resumes once appInfoRetrieved is set, so another
            // Continue would run two passes at once.
            if (!waitingForAppInfo)
            {
                Continue();
            }
        }

        private static void GetLicenses()
        {
            // Also passed as the retry callback of the service error alert below.
            LicensesManager.Instance.GetLicenses(OnGetLicensesComplete);
        }

        private static void OnGetLicensesComplete(ServiceException serviceException)
        {
            // Only errors that AlertView recognises stop the chain, with an alert offering to
            // continue offline or retry. Other errors are logged, and the chain goes on as if the
            // licences loaded.
            if (serviceException != null)
            {
                PLog.Exception(TAG, "GetLicenses failed", serviceException, "OnGetLicensesComplete");
                if (AlertView.IsAlertViewError(serviceException.Error)) 
                {
                    AlertView.ShowServiceError(serviceException.Error, ContinueOffline, GetLicenses);
                    return;
                }
            }
            CatalogManager.Instance.UpdateCatalogItems();
            DownloadAppInfoData();
        }

        private static void DownloadAppInfoData()
        {
            // Each download starts the next one from its completion callback: library lists, then
            // the locale list, then catalog covers.
            LibraryDataManager.Instance.DownloadLists(AppController.Instance.ApplicationInfo.LibraryListUrl, AppController.Instance.ApplicationInfo.SchoolLibraryListUrl, () => DownloadLocaleList());
        }

        private static void DownloadLocaleList()
        {
            LocaleListManager.Instance.DownloadList(AppController.Instance.ApplicationInfo.LocaleListUrl, () => DownloadCatalogCovers());
        }

        /// <summary>
        /// Start time of the current download phase. Each phase resets it, and it is used only for
        /// the duration logs.
        /// </summary>
        private static DateTime start;
        private static void DownloadCatalogCovers()
        {
            // Subscribed before queueing so the completion event cannot be missed. Each phase
            // handler removes itself and adds the next: catalog covers, then scan covers, then
            // large covers and backflip backgrounds.
            DownloadManager.Instance.OnAllDownloadsComplete += OnCacheCatalogCoversComplete;

            List<string> covers = new List<string>();
            foreach (WapitiCatalogItem catalogItem in CatalogManager.Instance.CatalogItems)
            {
                covers.Add(catalogItem.CoverCatalogUrl);
            }

            PLog.Info(TAG, "Caching catalog covers...", "DownloadCatalogCovers");
            start= System.DateTime.Now;
            DownloadManager.Instance.AddToDownloadQueue(StorageManager.Instance.CoversCacheFolder, covers, null);
            
        }

        private static void OnCacheCatalogCoversComplete()
        {
            PLog.Info(TAG, string.Format("Finished caching catalog covers ({0} sec).", DateTime.Now.Subtract(start).TotalSeconds), "OnCacheCatalogCoversComplete");
            // Init counts as complete after the first phase only, while the remaining phases keep
            // downloading. IsFirstRun is cleared and saved, so later runs without internet skip
            // the first-run alert.
            InitComplete = true;
            AppDataManager.Instance.IsFirstRun = false;
            AppDataManager.Instance.Save();
            PLog.Info(TAG, "Init complete.", "OnCacheCatalogCoversComplete");

            DownloadScanCovers();
        }

        private static void DownloadScanCovers()
        {
            DownloadManager.Instance.OnAllDownloadsComplete -= OnCacheCatalogCoversComplete;
            DownloadManager.Instance.OnAllDownloadsComplete += OnCacheScanCoversComplete;

            List<string> covers = new List<string>();
            foreach (WapitiCatalogItem catalogItem in CatalogManager.Instance.CatalogItems)
            {
                // Items without scan URLs are skipped; one item can add several URLs.
                if (catalogItem.CoverScanUrlList != null)
                {
                    covers.AddRange(catalogItem.CoverScanUrlList);
                }
            }

            PLog.Info(TAG, "Caching scan covers...", "DownloadScanCovers");
            start= System.DateTime.Now;
            DownloadManager.Instance.AddToDownloadQueue(StorageManager.Instance.CoversCacheFolder, covers, null);
        }

        private static void OnCacheScanCoversComplete()
        {
            PLog.Info(TAG, string.Format("Finished caching scan covers ({0} sec).", DateTime.Now.Subtract(start).TotalSeconds), "OnCacheScanCoversComplete");
            DownloadManager.Instance.OnAllDownloadsComplete -= OnCacheScanCoversComplete;
            DownloadManager.Instance.OnAllDownloadsComplete += OnCacheOtherCoversComplete;

            List<string> covers = new List<string>();
            foreach (WapitiCatalogItem catalogItem in CatalogManager.Instance.CatalogItems)
            {
                // Two URLs are queued per item, so 10 catalog items queue 20 downloads.
                covers.Add(catalogItem.CoverUrl);
                covers.Add(catalogItem.BackflipBackgroundUrl);
            }

            PLog.Info(TAG, "Caching large covers and backflip backgrounds...", "OnCacheScanCoversComplete");
            start = System.DateTime.Now;
            DownloadManager.Instance.AddToDownloadQueue(StorageManager.Instance.CoversCacheFolder, covers, null);
        }

        private static void OnCacheOtherCoversComplete()
        {
            PLog.Info(TAG, string.Format("Finished caching large covers and backflip backgrounds ({0} sec).", DateTime.Now.Subtract(start).TotalSeconds), "OnCacheOtherCoversComplete");
            // Last phase: the handler unsubscribes and no further phase is chained.
            DownloadManager.Instance.OnAllDownloadsComplete -= OnCacheOtherCoversComplete;
            downloadsComplete = true;
        }

        private static IEnumerator WaitForAppInfoRetrieved()
        {
            // Polls every 0.1 s and ends only when the flag turns true, either from the event or
            // from offline status.
            while (!appInfoRetrieved)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        private static IEnumerator WaitForMessagesRetrieved()
        {
            while (!messagesRetrieved)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Returns at once when InitComplete is already set; other callers can use it to wait for
        /// startup.
        /// </summary>
        public static IEnumerator WaitForAppInitChain()
        {
            while (!InitComplete)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
