/*
 * Holds app-wide state and startup wiring behind a lazily created singleton: the offline flag, the
 * bundle being downloaded, the deeplink QR code, application info and favorites. Initialize runs
 * once. It sets up analytics, the cursor, fullscreen, the Unity thread helper, a persistent
 * coroutine host, the service host, protocol and version, tweening, deeplinks and card-reader
 * polling, then hooks view show and hide events into analytics. The deeplink and card-reader
 * callbacks both end by opening BackFlipView, with ViewData metadata holding the catalog item and
 * a license. ProcessApplicationInfo replaces the stored application info from XML and saves the
 * server time.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.UI.Views;
using DG.Tweening;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Utils;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Util;
using Object = UnityEngine.Object;

namespace JalvaNor.Penguin.App
{
    /// <summary>
    /// Should be loaded first. Used for initializing everything that needs to be loaded at startup.
    /// </summary>
    public class AppController
    {
        private const string TAG = nameof(AppController);

        public const bool IsWebGL = false; // use this for custom webgl only instructions

        #region singleton pattern
        /// <summary>
        /// Created on first access of Instance; the private constructor keeps other code from
        /// making a second instance.
        /// </summary>
        private static AppController singleton;
        public static AppController Instance
        {
            get
            {
                //create the singleton of necessary
                if (singleton == null)
                {
                    singleton = new AppController();
                }
                return singleton;
            }
        }
        #endregion
		
        #region constructor pattern
        // constructor(make it private to inheritance !no! instances from outside the class with new!)
        private AppController()
        {
        }
        #endregion

        /// <summary>
        /// Starts as an empty ApplicationInfo and is replaced as a whole by ProcessApplicationInfo.
        /// </summary>
        private App.ApplicationInfo applicationInfo = new App.ApplicationInfo();
        
        public bool OfflineModus
        {
            get { return offlineModus; }
            set {
                // Only a real change raises OfflineModeChanged, so setting the same value twice
                // notifies listeners once.
                if (value != offlineModus)
                {
                    offlineModus = value;
                    EventController.OfflineModeChanged();
                }
            }
        }

        public bool IgnoreNextAppUnpause
        {
            get { return ignoreNextAppUnpause; }
            set
            {
                ignoreNextAppUnpause = value;
            }
        }
        
        /// <summary>
        /// The bundle that is currently being downloaded
        /// </summary>
        public Model.Bundle.Bundle CurrentBundle {
            get { return currentBundle; }
            set { currentBundle = value; }
        }

        /// <summary>
        /// Contains the qrCode used to start the app
        /// </summary>
        public string QrCode {
            get { return qrCode; }
            set { qrCode = value; }
        }

        private bool isInitialized;
        
        private bool isDeeplinkInitialized;

        private string qrCode;

        private readonly CatalogFavorites favorites = new CatalogFavorites();

        private Model.Bundle.Bundle currentBundle = null;

        private CoroutineSlave coroutineSlave;

        /// <summary>
        /// if this is true the next applicationUnPause event will do nothing, set it to true right before something triggers a
        /// applicationPause that you want to ignore 1 time
        /// </summary>
        private bool ignoreNextAppUnpause;

        private bool offlineModus;
        
        /// <summary>
        /// The app build version
        /// </summary>
        public System.Version AppVersion
        {
            get
            {   //parse app version strings
                System.Version ret;
                //append missing build version if needed
                string applicationVersion = Application.version;
                if (applicationVersion.Split('.').Length < 4)
                    applicationVersion = applicationVersion + "." + AppConstants.BUILD_NR;
                
                if (System.Version.TryParse(applicationVersion, out ret))
                    return ret;
                else
                    PLog.Error(TAG, "Failed to parse app version! ('" + Application.version + "')", "AppVersion");
                // Callers get null rather than an exception when the string can't be parsed, for
                // example when one part is not numeric.
                return null;
            }
        }
        
        public PenguinLocale DeviceLocale
        {
            get
            {
                try
                {
                    string deviceLanguageId = PreciseLocale.GetLanguageID();
                    PenguinLocale deviceLocale = PenguinLocale.Parse(deviceLanguageId);
                    // Parse yields null for identifiers it doesn't accept; that case and any
                    // thrown exception both fall back to LOCALE_DEFAULT, so callers receive the
                    // default locale instead of an error.
                    if (deviceLocale == null)
                    {
                        PLog.Error(TAG, $"Invalid locale '{deviceLanguageId}', using default locale ({AppConstants.LOCALE_DEFAULT}).", "DeviceLocale");
                        deviceLocale = AppConstants.LOCALE_DEFAULT;
                    }
                    return deviceLocale;
                }
                catch(Exception e)
                {
                    PLog.Exception(TAG, $"Failed to get device locale, using default locale ({AppConstants.LOCALE_DEFAULT}).", e, "DeviceLocale");
                    return AppConstants.LOCALE_DEFAULT;
                }               
            }
        }
		
        public ApplicationInfo ApplicationInfo
        {
            get
            {
                return applicationInfo;
            }
        }
        
        /// <summary>
        /// Contains the ID's of products that are marked as favorites
        /// </summary>
        public CatalogFavorites Favorites
        {
            get
            {
                // Initialize is called on every read, before the shared instance is returned;
                // startup in Initialize also calls it.
                favorites.Initialize();
                return favorites;
            }
        }

        /// <summary>
        /// The coroutine slave object
        /// </summary>
        public CoroutineSlave CoroutineSlave => coroutineSlave;

        /// <summary>
        /// Has the popup explaining subscription activation been showed to the user.
        /// Must be reset when application looses focus or its being put to sleep.
        /// Most commonly used when reopening backflip view.
        /// </summary>
        public bool SubscriptionActivationPopupShown { get; set; } = false;
        
        /// <summary>
        /// will show the library view and add the status view if needed
        /// </summary>
        public bool ShowSelmerexStatusViewOnNextCatalogView
        {
            get { return showSelmerexStatusViewOnNextCatalogView; }
            set
            {
                showSelmerexStatusViewOnNextCatalogView = value;
            }
				
        }
        
        private bool showSelmerexStatusViewOnNextCatalogView;
        
        /// <summary>
        /// Shows the popup view with a given title and message
        /// </summary>
        /// <param name="title">The dialog title</param>
        /// <param name="message">The dialog message</param>
        public void ShowMessageDialog(string title, string message)
        {
            PopupView.Show(title, message, LanguageManager.Instance.GetLocalisedString("popup.ok"));
        }
        
        /// <summary>
        /// Temporary function to show a dialog explaining that a feature is not yet implemented.
        /// </summary>
        public void ShowNotImplementedDialog()
        {
            ShowMessageDialog("Evrovo 3.0", "Not yet implemented.");
        }

        public void ShowExceptionDialog(Exception e = null)
        {
            PopupView.ShowExceptionDialog(e);
        }

        public async Task Initialize()
        {
            // Calls made after a completed run return at once; the flag is only set after every
            // step below has run.
            if (isInitialized)
            {
                return;
            }
            
            await PenguinAnalytics.Initialize();
            
            if(SettingsManager.Instance.GetBooleanSetting("settings_settings_use_custom_cursor"))
            {
                CursorController.Instance.GetCursorBehaviour().SetCursorArrow();
            }

            // start in fullscreen
            SetFullscreen(true);
            // Prepares the main-thread helper that OnDeepLinkCallback and InitCatalogStep use to
            // run coroutines; this happens before deeplinks are wired below.
            UnityThread.InitUnityThread();

            // used to show transition loading indicator between views 
            GameObject coroutineSlaveGo = new GameObject("CoroutineSlave");
            // Keeps the host object alive across scene loads, so the CoroutineSlave component
            // stays available for the app's lifetime.
            Object.DontDestroyOnLoad(coroutineSlaveGo);
            coroutineSlave = coroutineSlaveGo.AddComponent<CoroutineSlave>();
            
            //set wapiti host for the app
            ServiceManager.Host = SettingsManager.Instance.GetStringSetting("settings_services_host", AppConstants.SERVICES_DEFAULT_HOST);
            // Host and protocol come from user settings with AppConstants defaults, while the
            // service version is always the constant.
            ServiceManager.Protocol = SettingsManager.Instance.GetStringSetting("settings_services_protocol", AppConstants.SERVICES_DEFAULT_PROTOCOL);
            ServiceManager.Version = AppConstants.SERVICES_VERSION;
            favorites.Initialize();
            DOTween.Init();
            
            // InitializeDeeplink may already have been called on its own; its flag check makes the
            // call here a no-op in that case.
            if (!isDeeplinkInitialized)
            {
                InitializeDeeplink();
            }

            // The handler is attached before polling starts so the first tag read reaches it;
            // polling is stopped again in ApplicationOnQuitting.
            CardReaderManager.Singleton.OnCardReaderStatusChanged += OnCardReaderStatusChanged;
            CardReaderManager.Singleton.StartPolling();
            Application.quitting += ApplicationOnQuitting;
            TouchScreenKeyboard.hideInput = true;
            
            
            var viewController = ViewController.Instance;

            // Analytics
            viewController.OnShowView += PenguinAnalytics.StartTrackingView;
            // Every view shown or hidden through ViewController starts or stops analytics tracking
            // for that view.
            viewController.OnHideView += PenguinAnalytics.StopTrackingView;
            
            isInitialized = true;
        }

        public void InitializeDeeplink()
        {
            if (isDeeplinkInitialized)
            {
                return;
            }
            
            // Subscribing before Initialize lets a link delivered during initialization reach
            // OnDeepLinkCallback.
            DeepLinkManager.Instance.OnDeepLinkCallback += OnDeepLinkCallback;
            DeepLinkManager.Instance.Initialize();
            isDeeplinkInitialized = true;
        }

        /// <summary>
        /// Certificate validation callback: logs the issuer and subject, or a generic line when no
        /// certificate is given, and returns true only when sslPolicyErrors is None, so any
        /// reported policy error makes it return false.
        /// </summary>
        public static bool TrustCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate x509Certificate, System.Security.Cryptography.X509Certificates.X509Chain x509Chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (x509Certificate != null)
            {
                PLog.Info(TAG, $"Accepting certificate, issuer: [{x509Certificate.Issuer}], subject: [{x509Certificate.Subject}], ssl policy errors: [{sslPolicyErrors}]", "TrustCertificate");
            }
            else
            {
                PLog.Info(TAG, $"Accepting unspecified certificate, ssl policy errors: [{sslPolicyErrors}]", "TrustCertificate");
            }

            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        #region CardReader

        private void ApplicationOnQuitting()
        {
            CardReaderManager.Singleton.StopPolling();
        }
        #endregion

        #region RFID
        public void ProcessApplicationInfo(string xml)
        {
            // The whole ApplicationInfo is replaced by the parsed result, so values from an
            // earlier call are not merged in.
            applicationInfo = ApplicationInfo.ParseFromXml(xml);

            // This only turns offline mode on. The field is written directly, so
            // OfflineModeChanged is not raised, and an online response does not clear an earlier
            // offline state here.
            if (!applicationInfo.WapitiOnline)
            {
                offlineModus = true;
            }

            // The server's reported time is persisted straight away through Save.
            AppDataManager.Instance.LastServerTime = applicationInfo.WapitiDateTime;
            AppDataManager.Instance.Save();
        }
        #endregion

        /// <summary>
        /// Sets the fullscreen mode
        /// </summary>
        /// <param name="fullscreen">should we go fullscreen?</param>
        public void SetFullscreen(bool fullscreen)
        {
            Resolution res = Screen.currentResolution;
            PLog.Info(TAG, $"Screen resolution = {res.width}x{res.height}", "SetFullscreen");

            PLog.Info(TAG, $"Go fullscreen = {fullscreen}", "SetFullscreen");

            // true selects exclusive fullscreen and false a normal window; the current resolution
            // is only logged, never changed.
            if (fullscreen)
            {
                Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
            }
            else
            {
                Screen.fullScreenMode = FullScreenMode.Windowed;
            }
        }

        /// <summary>
        /// Acts only on READ_TAG and ignores every other status. A validation exception takes
        /// priority over an unknown tag. Only a valid tag opens BackFlipView, with the catalog item
        /// looked up by the tag product's UpdateKey and the tag license as metadata.
        /// </summary>
        private void OnCardReaderStatusChanged(string serial, Brivedor.Sifaka.TagReaderStatus status)
        {
            //we get a tag event when the correct tag is transferred to the reader
            if (status == Brivedor.Sifaka.TagReaderStatus.READ_TAG)
            {
                if (CardReaderManager.Singleton.TagValidationException != null)
                {
                    ShowExceptionDialog(CardReaderManager.Singleton.TagValidationException);
                }
                else if (!CardReaderManager.Singleton.TagValid)
                {
                    ShowMessageDialog(LanguageManager.Instance.GetLocalisedString("rfid.tag.unknown.title"), LanguageManager.Instance.GetLocalisedString("rfid.tag.unknown.message"));
                }
                else
                {
                    WapitiCatalogItem catalogItem = CatalogManager.Instance.GetCatalogItem(CardReaderManager.Singleton.TagProduct.UpdateKey);

                    // The catalog item uses the same key as the deeplink path, but the license
                    // goes under backflip.rfid_license instead of the QR keys.
                    ViewData viewData = new ViewData();
                    viewData.Metadata.Add("backflip.catalog_item", catalogItem);
                    viewData.Metadata.Add("backflip.rfid_license", CardReaderManager.Singleton.TagLicense);
                    ViewController.Instance.OpenView<BackFlipView>(viewData);
                }

            }
        }

        #region Deeplink

        /// <summary>
        /// Receive the links that were used to boot the app
        /// </summary>
        /// <param name="qr"></param>
        private void OnDeepLinkCallback(string qr)
        {
            PLog.Debug(TAG, "Received qrcode '" + qr + "'", "OnDeepLinkCallback");

            // The code is stored before the readiness check, so a link arriving during startup is
            // kept in QrCode even though it isn't acted on here.
            qrCode = qr;

            // Nothing is fetched until both Initialize and the init chain have finished, or when
            // the received code is null or empty.
            if (!isInitialized || !AppInitChain.InitComplete || String.IsNullOrEmpty(QrCode))
            {
                return;
            }

            // The loading view shown here is hidden first thing in the callback, before any result
            // is checked, so it is also removed on every failure path.
            ViewController.Instance.ShowLoadingView();

            UnityThread.ExecuteCoroutine(WapitiController.GetProductForQRCode(qrCode, delegate(WapitiProduct product, WapitiLicense license, ServiceException exception)
            {
                ViewController.Instance.HideLoadingView();

                // A failed request, a missing product and a product absent from the local catalog
                // are each only logged, and the user stays on the current view.
                if (exception != null)
                {
                    PLog.Exception(TAG, $"Getting product for qr code '{qrCode}' failed.", exception, "OnDeepLinkCallback");
                    return;
                }

                if (product == null)
                {
                    PLog.Error(TAG, $"No product returned for qr '{qrCode}'.", "OnDeepLinkCallback");
                    return;
                }

                WapitiCatalogItem catalogItem = CatalogManager.Instance.GetCatalogItem(product.UpdateKey);

                if (catalogItem == null)
                {
                    PLog.Error(TAG, $"No catalog item found for update key '{product.UpdateKey}'", "OnDeepLinkCallback");
                    return;
                }

                // The callback reads the qrCode field, not the qr argument, when it builds this
                // metadata and its log messages.
                ViewData viewData = new ViewData();
                viewData.Metadata.Add("backflip.catalog_item", catalogItem);
                viewData.Metadata.Add("backflip.qr_code", qrCode);
                viewData.Metadata.Add("backflip.qr_license", license);

                ViewController.Instance.OpenView<BackFlipView>(viewData);
            }));
        }
        #endregion
    }
}
