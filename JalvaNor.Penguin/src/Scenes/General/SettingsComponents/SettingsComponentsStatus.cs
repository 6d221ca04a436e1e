/*
 * Shows a settings panel that reports internet, backend service, app update and card reader state,
 * each coloured neutral, valid, warning or error. Start wires the buttons, fills the static
 * version and installation texts, runs a first Refresh, then subscribes to CardReaderManager
 * status changes before starting its polling. Refresh shows the loader and starts UpdateStatus,
 * which puts every block into a "please wait" state, waits one second and runs a
 * ReturnedFromBackgroundTask whose completion callback colours each block and counts issues for
 * the header. Reader changes only raise the updateReaderStatus flag, and Update rewrites the
 * reader block from CardReaderManager's current state on the next frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Tasks;
using JalvaNor.Penguin.UI.Colors;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Scenes.Startup;
using JalvaNor.Platypus.Localisation;
using Brivedor.Sifaka;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    /// <summary>
    /// System status component
    /// </summary>
    public class SettingsComponentsStatus : SettingsComponentsBase
    {
        #region Logging
        private const string TAG = "SettingsComponentsStatus";
        #endregion
        
        #region Localisation
        /// <summary>
        /// Keys resolved through LanguageManager; KEY_READER_ID, KEY_APP_VERSION and
        /// KEY_INSTALLATION_ID are passed to string.Format with one argument, so their translations
        /// need a {0} placeholder to show the value.
        /// </summary>
        private const string KEY_PLEASE_WAIT = "settings.status.please_wait";
        private const string KEY_READER_ID = "settings.status.reader.reader_id";
        private const string KEY_APP_VERSION = "settings.status.app.version";
        private const string KEY_INSTALLATION_ID = "settings.status.app.installation_id";
        private const string KEY_INTERNET_STATUS_CONNECTED = "settings.status.internet.status.connected";
        private const string KEY_INTERNET_STATUS_NOT_CONNECTED = "settings.status.internet.status.not_connected";
        private const string KEY_SERVICES_DESCRIPTION_DEFAULT = "settings.status.services.description.default";
        private const string KEY_SERVICES_DESCRIPTION_NO_INTERNET = "settings.status.services.description.no_internet";
        private const string KEY_SERVICES_DESCRIPTION_OFFLINE_MODE= "settings.status.services.description.offline_mode";
        private const string KEY_SERVICES_DESCRIPTION_WAPITI_OFFLINE = "settings.status.services.description.wapiti_offline";
        private const string KEY_SERVICES_STATUS_NO_INTERNET = "settings.status.services.status.no_internet";
        private const string KEY_SERVICES_STATUS_OFFLINE = "settings.status.services.status.wapiti_offline";
        private const string KEY_SERVICES_STATUS_ONLINE = "settings.status.services.status.wapiti_online";
        private const string KEY_SERVICES_STATUS_OFFLINE_MODE = "settings.status.services.status.offline_mode";
        private const string KEY_APP_STATUS_UPDATE_AVAILABLE = "settings.status.app.status.update_available";
        private const string KEY_APP_STATUS_UP_TO_DATE = "settings.status.app.status.up_to_date";
        private const string KEY_READER_STATUS_NOT_SUPPORTED_OSX = "settings.status.reader.status.not_supported_osx";
        private const string KEY_READER_STATUS_CONNECTED = "settings.status.reader.status.connected";
        private const string KEY_READER_STATUS_NOT_CONNECTED = "settings.status.reader.status.not_connected";
        private const string KEY_READER_STATUS_UNKNOWN = "settings.status.reader.status.unknown";
        private const string KEY_READER_STATUS_NOT_ACTIVATED = "settings.status.reader.status.not_activated";
        private const string KEY_BOOK_STATUS_NOT_DETECTED = "settings.status.reader.book.not_detected";
        #endregion
        
        #region Controls
        /// <summary>
        /// These Inspector references are dereferenced without null checks in Start, UpdateStatus
        /// and the callbacks, so each one must be assigned in the prefab.
        /// </summary>
        [Header("Controls")]
        [SerializeField]
        TextMeshProUGUI lblInternetStatus;
        [SerializeField]
        TextMeshProUGUI lblServicesDescription;
        [SerializeField]
        TextMeshProUGUI lblServicesStatus;
        [SerializeField]
        TextMeshProUGUI lblReaderStatus;
        [SerializeField]
        TextMeshProUGUI lblReaderId;
        [SerializeField]
        TextMeshProUGUI lblTagStatus;
        /// <summary>
        /// btnRefresh and loader are shown as a pair of opposites: SetLoading and Refresh keep
        /// exactly one of them active.
        /// </summary>
        [SerializeField]
        PenguinButton btnRefresh; 
        [SerializeField]
        Image loader;
        [SerializeField]
        RectTransform rectEvrovoReaderBlock;
        #endregion
        
        #region Header
        [Header("Header")]
        [SerializeField]
        TextMeshProUGUI headerTitle;
        /// <summary>
        /// Set once per refresh in OnReturnedFromBackgroundTaskComplete to the error, warning or
        /// valid colour, matching the header title chosen there.
        /// </summary>
        [SerializeField]
        PenguinColorSetter headerColorSetter;
        #endregion

        #region Colors
        /// <summary>
        /// colorNeutral marks the waiting state, colorValid, colorWarning and colorError mark
        /// results, and colorBlue is used only for the unsupported-reader text.
        /// </summary>
        [Header("Colors")]
        [SerializeField]
        ColorReference colorNeutral;
        [SerializeField]
        ColorReference colorValid;
        [SerializeField]
        ColorReference colorWarning;
        [SerializeField]
        ColorReference colorError;
        [SerializeField]
        ColorReference colorBlue;
        #endregion
        
        #region Internet reachability
        [Header("Internet reachability")]
        [SerializeField]
        Image internetReachableIcon;
        /// <summary>
        /// internetReachable is shown both while waiting (tinted neutral) and when connected
        /// (tinted valid); only a failed check swaps to internetNotReachable.
        /// </summary>
        [SerializeField]
        Sprite internetReachable;
        [SerializeField]
        Sprite internetNotReachable;
        #endregion

        #region Evrovo reachability
        [Header("Evrovo reachability")]
        [SerializeField]
        Image evrovoReachableIcon;
        /// <summary>
        /// Same pattern as the internet icon: evrovoReachable is used while waiting and when
        /// online, evrovoNotReachable for every offline branch.
        /// </summary>
        [SerializeField]
        Sprite evrovoReachable;
        [SerializeField]
        Sprite evrovoNotReachable;
        #endregion
        
        #region Evrovo app
        [Header("Evrovo app")]
        [SerializeField]
        Image iconAppStatus;
        [SerializeField]
        TextMeshProUGUI lblAppStatus;
        [SerializeField]
        TextMeshProUGUI lblAppVersion;
        [SerializeField]
        TextMeshProUGUI lblInstallationKey;
        /// <summary>
        /// Visible only when ApplicationInfo.UpdateAvailable is true; its click listener is added
        /// in OnEnable and removed in OnDisable, so enabling the panel again does not stack
        /// listeners.
        /// </summary>
        [SerializeField]
        Button btnUpdateApp;
        #endregion
        
        #region End user licence agreement and privacy policy
        [Header("Eula & privacy")]
        [SerializeField]
        ClickZone btnEula;
        #endregion
        
        /// <summary>
        /// start method, sets the static texts, starts a status refresh and listens for card reader changes
        /// </summary>
        void Start()
        {
            // These listeners are added in Start, which runs once per component, so they are
            // registered only once.
            btnRefresh.onClick.AddListener(Refresh);
            btnEula.OnClick.AddListener(ShowEula);
            // The version and installation key do not change during a refresh, so they are written
            // here rather than in the status callback.
            lblAppVersion.text = string.Format(LanguageManager.Instance.GetLocalisedString(KEY_APP_VERSION), AppController.Instance.AppVersion);
            lblInstallationKey.text = string.Format(LanguageManager.Instance.GetLocalisedString(KEY_INSTALLATION_ID), AppDataManager.Instance.InstallationKey);
            lblServicesDescription.text = LanguageManager.Instance.GetLocalisedString(KEY_SERVICES_DESCRIPTION_DEFAULT);
            // The first status check starts immediately; later checks come only from the refresh
            // button.
            Refresh();
            
            // Subscribing before StartPolling means a status change raised as soon as polling
            // begins already reaches OnCardReaderStatusChanged.
            CardReaderManager.Singleton.OnCardReaderStatusChanged += OnCardReaderStatusChanged;
            CardReaderManager.Singleton.StartPolling();
        }

        /// <summary>
        /// Opens the terms and conditions view with a "view-only" entry in its meta data; this
        /// method has no other effect.
        /// </summary>
        private void ShowEula()
        {
            ViewData viewData = new ViewData();
            viewData.SetMeta("view-only", true);
            ViewController.Instance.OpenView<Startup.TermsConditionsView.TermsConditionsView>(viewData);
        }

        /// <summary>
        /// Paired with OnDisable so the update button listener exists only while the panel is
        /// enabled.
        /// </summary>
        void OnEnable()
        {
            btnUpdateApp.onClick.AddListener(UpdateAppClick);
        }

        void OnDisable()
        {
            btnUpdateApp.onClick.RemoveListener(UpdateAppClick);
        }

        /// <summary>
        /// Removes the handler from the CardReaderManager singleton so it stops calling into this
        /// destroyed component.
        /// </summary>
        private void OnDestroy()
        {
            CardReaderManager.Singleton.OnCardReaderStatusChanged -= OnCardReaderStatusChanged;
        }
        
        /// <summary>
        /// Starting at true makes the first Update fill the reader block before any status change
        /// event arrives.
        /// </summary>
        private bool updateReaderStatus = true; // Set to true to always set reader status

        /// <summary>
        /// Each frame the flag is checked; several change events between two frames lead to a
        /// single UpdateSmartCardStatus call, because the flag is cleared after one rewrite.
        /// </summary>
        void Update()
        {
            // Reader reader status
            if(updateReaderStatus)
            {
                UpdateSmartCardStatus();
                updateReaderStatus = false;
            }
        }

        /// <summary>
        /// sets the loaders on, starts the updateStatus coroutine.
        /// </summary>
        private void Refresh()
        {
            // Hides the refresh button while the check runs; UpdateStatus repeats this through
            // SetLoading(true) and the completion callback shows it again through
            // SetLoading(false).
            btnRefresh.gameObject.SetActive(false);
            loader.gameObject.SetActive(true);

            StartCoroutine(UpdateStatus());
        }

        /// <summary>
        /// sets all the status texts and icons to the neutral waiting state, then starts a return from bg task, after completion
        /// it sets the corresponding values
        /// </summary>
        /// <returns></returns>
        private IEnumerator UpdateStatus()
        {
            // Everything below resets each block to the neutral "please wait" state, so results
            // from an earlier refresh do not linger while the new check runs.
            SetLoading(true);

            // Internet block
            lblInternetStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_PLEASE_WAIT);
            lblInternetStatus.color = colorNeutral;
            internetReachableIcon.sprite = internetReachable;
            internetReachableIcon.color = colorNeutral;

            lblServicesStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_PLEASE_WAIT);
            lblServicesStatus.color = colorNeutral;
            evrovoReachableIcon.sprite = evrovoReachable;
            evrovoReachableIcon.color = colorNeutral;

            // App block
            lblAppStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_PLEASE_WAIT);
            lblAppStatus.color = colorNeutral;
            iconAppStatus.color = colorNeutral;

            // Give UI time to update text (otherwise it's all freezed)
            yield return new WaitForSeconds(1f);
            
            // The task gets two callbacks: one to show the global loading view and one for
            // completion. DoTask starts it and the coroutine ends here, so all results are applied
            // in OnReturnedFromBackgroundTaskComplete.
            ReturnedFromBackgroundTask returnedFromBackgroundTask = new ReturnedFromBackgroundTask(OnReturnedFromBackgroundTaskComplete,
                OnReturnedFromBackgroundTaskLoadingViewRequested);
            returnedFromBackgroundTask.DoTask();
        }
        
        /// <summary>
        /// when the call is back checks internet, the Evrovo services and the app version. Unreachable items are
        /// made red, an available update is made orange, and everything reachable is made green.
        ///
        /// this also counts issues.
        /// </summary>
        /// <param name="task">returnedFromBackgroundTask</param>
        /// <param name="exception">network call error exception</param>
        private void OnReturnedFromBackgroundTaskComplete(TaskBase task, ServiceException exception)
        {
            // isOffline means only "no internet" and decides the services branch and the header;
            // issues counts problems for the header title.
            bool isOffline = false;
            int issues = 0;
            
            // Hides the loading view that OnReturnedFromBackgroundTaskLoadingViewRequested may
            // have shown.
            ViewController.Instance.HideLoadingView();

            // A task exception counts as one issue and sets the shared AppController.OfflineModus
            // flag, which sends the services block below into an offline branch; this method sets
            // the flag but never clears it.
            if (exception != null)
            {
                issues++;
                AppController.Instance.OfflineModus = true;
            }
            
            // Check network status
            if (!ConnectionController.HasInternet())
            {
                // No internet turns the internet block red, sets isOffline and adds one issue.
                lblInternetStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_INTERNET_STATUS_NOT_CONNECTED);
                lblInternetStatus.color = colorError;
                internetReachableIcon.sprite = internetNotReachable;
                internetReachableIcon.color = colorError;
                isOffline = true;
                issues++;
            }
            else
            {
                lblInternetStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_INTERNET_STATUS_CONNECTED);
                lblInternetStatus.color = colorValid;
                internetReachableIcon.sprite = internetReachable;
                internetReachableIcon.color = colorValid;
            }

            // Check backend
            if (isOffline)
            {
                // Services branch order: no internet comes first and overrides the offline-mode
                // check, then offline mode splits on WapitiOnline, otherwise the services are
                // shown online.
                evrovoReachableIcon.sprite = evrovoNotReachable;
                evrovoReachableIcon.color = colorError;
                lblServicesStatus.color = colorError;
                lblServicesStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_SERVICES_STATUS_NO_INTERNET);
                lblServicesDescription.text = LanguageManager.Instance.GetLocalisedString(KEY_SERVICES_DESCRIPTION_NO_INTERNET);
            }
            else if (AppController.Instance.OfflineModus)
            {
                // Both offline-mode branches use the not-reachable icon and error colour;
                // WapitiOnline only chooses between the "wapiti offline" and "offline mode" texts.
                if (!AppController.Instance.ApplicationInfo.WapitiOnline)
                {
                    evrovoReachableIcon.sprite = evrovoNotReachable;
                    evrovoReachableIcon.color = colorError;
                    lblServicesStatus.color = colorError;
                    lblServicesStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_SERVICES_STATUS_OFFLINE);
                    lblServicesDescription.text = LanguageManager.Instance.GetLocalisedString(KEY_SERVICES_DESCRIPTION_WAPITI_OFFLINE);
                }
                else
                {
                    evrovoReachableIcon.sprite = evrovoNotReachable;
                    evrovoReachableIcon.color = colorError;
                    lblServicesStatus.color = colorError;
                    lblServicesStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_SERVICES_STATUS_OFFLINE_MODE);
                    lblServicesDescription.text = LanguageManager.Instance.GetLocalisedString(KEY_SERVICES_DESCRIPTION_OFFLINE_MODE);
                }
            }
            else
            {
                // The online branch also restores the default services description, replacing an
                // offline description left from an earlier refresh.
                lblServicesStatus.color = colorValid;
                evrovoReachableIcon.sprite = evrovoReachable;
                evrovoReachableIcon.color = colorValid;
                lblServicesStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_SERVICES_STATUS_ONLINE);
                lblServicesDescription.text = LanguageManager.Instance.GetLocalisedString(KEY_SERVICES_DESCRIPTION_DEFAULT);
            }

            // Check update
            if (AppController.Instance.ApplicationInfo.UpdateAvailable)
            {
                // Requires a PenguinColorSetter on the update button; without one GetComponent
                // returns null and this line throws.
                btnUpdateApp.GetComponent<PenguinColorSetter>().SetColorReference(colorWarning);

                // Color the header of the component and the app info block
                iconAppStatus.color = colorWarning;
                lblAppStatus.color = colorWarning;
                lblAppStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_APP_STATUS_UPDATE_AVAILABLE);
                issues++;
            }
            else
            {
                lblAppStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_APP_STATUS_UP_TO_DATE);
                lblAppStatus.color = colorValid;
                iconAppStatus.color = colorValid;
            }

            // The status label and the update button are mutually exclusive: an available update
            // hides the label and shows the button in its place.
            lblAppStatus.gameObject.SetActive(!AppController.Instance.ApplicationInfo.UpdateAvailable);
            btnUpdateApp.gameObject.SetActive(AppController.Instance.ApplicationInfo.UpdateAvailable);
            
            // Header precedence: offline beats issues. Example: an exception with no internet and
            // an update available gives issues = 3 but the offline title; an exception with
            // internet and an update gives issues = 2 and the warning title formatted with 2; no
            // exception, internet, online services and no update gives 0 and the plain title.
            if (isOffline)
            {
                headerColorSetter.SetColorReference(colorError);
                headerTitle.text = LanguageManager.Instance.GetLocalisedString("settings.status.title.offline");
            }
            else if (issues > 0)
            {
                headerColorSetter.SetColorReference(colorWarning);
                // The issues title is a format string that receives the count as {0}.
                headerTitle.text = String.Format(LanguageManager.Instance.GetLocalisedString("settings.status.title.issues"), issues);
            }
            else
            {
                headerColorSetter.SetColorReference(colorValid);
                headerTitle.text = LanguageManager.Instance.GetLocalisedString("settings.status.title");
            }

            // Restores the refresh button so another check can be started.
            SetLoading(false);
        }

        /// <summary>
        /// show the loading overlay on all screens
        /// </summary>
        private void OnReturnedFromBackgroundTaskLoadingViewRequested()
        {
            // Called by the background task when it wants the loading overlay; the completion
            // callback hides it again.
            ViewController.Instance.ShowLoadingView();
        }

        /// <summary>
        /// shows the loader or the refresh button
        /// </summary>
        /// <param name="loading"></param>
        private void SetLoading(bool loading)
        {
            // Called with true at the start of UpdateStatus and with false at the end of the
            // completion callback.
            btnRefresh.gameObject.SetActive(!loading);
            loader.gameObject.SetActive(loading);
        }

        /// <summary>
        /// if the reader state changes, the reader status is updated on the next frame
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="status"></param>
        private void OnCardReaderStatusChanged(string serial, TagReaderStatus status)
        {
            // The serial and status arguments are not used; UpdateSmartCardStatus reads the
            // current state from CardReaderManager instead, and the flag defers that work to
            // Update.
            updateReaderStatus = true;
        }

        /// <summary>
        /// Reader branch order: unsupported, connected but not activated, connected but invalid,
        /// connected and valid, not connected; each branch returns after writing its labels.
        /// </summary>
        private void  UpdateSmartCardStatus()
        {
            // Only the Windows and macOS editor and player platforms are handled; on any other
            // platform the reader labels are left unchanged.
            if(Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || 
                Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                CardReaderManager cardReaderManager = CardReaderManager.Singleton;

                // In the unsupported case the reader id shows "-", and lblTagStatus ends as "-"
                // because the later assignment replaces the "not detected" text.
                if(!cardReaderManager.IsSmartCardSupported)
                {
                    lblReaderStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_READER_STATUS_NOT_SUPPORTED_OSX);
                    lblReaderStatus.color = colorBlue;
                    lblTagStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_BOOK_STATUS_NOT_DETECTED);
                    lblReaderId.text = string.Format(LanguageManager.Instance.GetLocalisedString(KEY_READER_ID), "-");
                    lblTagStatus.text = "-";
                    return;
                }

                if(cardReaderManager.IsReaderConnected)
                {
                    // Both conditions must hold for "not activated"; a reader that is not
                    // activated but has no validation exception falls through to the IsReaderValid
                    // check.
                    if(!cardReaderManager.IsReaderActivated && cardReaderManager.ReaderValidationException != null)
                    {
                        lblReaderStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_READER_STATUS_NOT_ACTIVATED);
                        lblReaderStatus.color = colorError;
                        lblReaderId.text = string.Format(LanguageManager.Instance.GetLocalisedString(KEY_READER_ID), cardReaderManager.ReaderSerial);
                        lblTagStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_BOOK_STATUS_NOT_DETECTED);
                        return;
                    }

                    if(!cardReaderManager.IsReaderValid)
                    {
                        lblReaderStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_READER_STATUS_UNKNOWN);
                        lblReaderStatus.color = colorError;
                        lblReaderId.text = string.Format(LanguageManager.Instance.GetLocalisedString(KEY_READER_ID), cardReaderManager.ReaderSerial);
                        lblTagStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_BOOK_STATUS_NOT_DETECTED);
                        return;
                    }

                    lblReaderStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_READER_STATUS_CONNECTED);
                    lblReaderStatus.color = colorValid;
                    lblReaderId.text = string.Format(LanguageManager.Instance.GetLocalisedString(KEY_READER_ID), cardReaderManager.ReaderSerial);

                    // When a tag is present its serial is shown as the raw text, without a
                    // localised wrapper.
                    if(cardReaderManager.IsTagConnected)
                    {
                        lblTagStatus.text = cardReaderManager.TagSerial;
                    }
                    else
                    {
                        lblTagStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_BOOK_STATUS_NOT_DETECTED);
                    }
                    return;
                }

                // Reached only when a supported reader is not connected: the status is shown in
                // the warning colour and the reader id as "-".
                lblReaderStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_READER_STATUS_NOT_CONNECTED);
                lblReaderStatus.color = colorWarning;
                lblReaderId.text = string.Format(LanguageManager.Instance.GetLocalisedString(KEY_READER_ID), "-");
                lblTagStatus.text = LanguageManager.Instance.GetLocalisedString(KEY_BOOK_STATUS_NOT_DETECTED);
            }
        }

        /// <summary>
        /// Update the app, if it needs the update should the button be shown
        /// </summary>
        private static void UpdateAppClick()
        {
            // Opens ApplicationInfo.UpdateUrl, read from the same object whose UpdateAvailable
            // flag controls whether this button is visible.
            Application.OpenURL(AppController.Instance.ApplicationInfo.UpdateUrl);
        }
    }
}
