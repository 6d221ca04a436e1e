/*
 * Opens modal alert cards whose content travels through a metadata dictionary. The static Show
 * helpers fill a ViewData with localised title, message and button labels, a visual type name and
 * callbacks, then ask ViewController to open an AlertView. When that view loads, Load reads the
 * same keys back, builds a fresh card, and wires either one main button or a left/right pair. Each
 * button handler closes the view before running the stored callback. ShowServiceError maps
 * ServiceError values to the matching helper, IsAlertViewError lists exactly the errors that
 * mapping handles, and the back button is ignored so the card is the only way out.
 */
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using JalvaNor.Penguin.Services;
using UnityEngine.Events;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Alert
{
    public class AlertView : SimpleView
    {
        /// <summary>
        /// Metadata keys shared by the static builders, which write them, and Load, which reads
        /// them; both sides must use the same strings or the value is not found.
        /// </summary>
        private const string VIEWDATA_META_KEY_SHOW_MENUBAR = "show_menubar";
        private const string VIEWDATA_META_KEY_VISUAL_TYPE = "visual_type";
        private const string VIEWDATA_META_KEY_TITLE = "title";
        private const string VIEWDATA_META_KEY_MESSAGE = "message";
        private const string VIEWDATA_META_KEY_MAIN_BUTTON_TEXT = "main-button-text";
        private const string VIEWDATA_META_KEY_MAIN_BUTTON_ACTION = "main-button-action";
        private const string VIEWDATA_META_KEY_LEFT_BUTTON_TEXT = "left-button-text";
        private const string VIEWDATA_META_KEY_LEFT_BUTTON_ACTION = "left-button-action";
        private const string VIEWDATA_META_KEY_RIGHT_BUTTON_TEXT = "right-button-text";
        private const string VIEWDATA_META_KEY_RIGHT_BUTTON_ACTION = "right-button-action";

        /// <summary>
        /// Localisation keys resolved through LanguageManager when an alert is built, so the text
        /// is in the language active at that moment.
        /// </summary>
        private const string KEY_FIRST_RUN_NO_INTERNET_TITLE = "alert.first_run_no_internet.title";
        private const string KEY_FIRST_RUN_NO_INTERNET_MESSAGE = "alert.first_run_no_internet.message";
        private const string KEY_NO_INTERNET_TITLE = "alert.no_internet.title";
        private const string KEY_NO_INTERNET_MESSAGE = "alert.no_internet.message";
        private const string KEY_PERMANENTLY_OFFLINE_TITLE = "alert.permanently_offline.title";
        private const string KEY_PERMANENTLY_OFFLINE_MESSAGE = "alert.permanently_offline.message";
        private const string KEY_SERVER_MAINTENANCE_TITLE = "alert.server_maintenance.title";
        private const string KEY_SERVER_MAINTENANCE_MESSAGE = "alert.server_maintenance.message";
        private const string KEY_SERVER_NOT_AVAILABLE_TITLE = "alert.server_not_available.title";
        private const string KEY_SERVER_NOT_AVAILABLE_MESSAGE = "alert.server_not_available.message";
        private const string KEY_UNEXPECTED_CONNECTION_ERROR_TITLE = "alert.unexpected_connection_error.title";
        private const string KEY_UNEXPECTED_CONNECTION_ERROR_MESSAGE = "alert.unexpected_connection_error.message";
        private const string KEY_BUTTON_RETRY = "alert.button.retry";
        private const string KEY_BUTTON_CONTINUE_OFFLINE = "alert.button.continue_offline";
        private const string KEY_PUSH_NOTIFICATIONS_TITLE = "alert.push_notifications.title";
        private const string KEY_PUSH_NOTIFICATIONS_MESSAGE = "alert.push_notifications.message";
        private const string KEY_PUSH_NOTIFICATIONS_BUTTON = "alert.push_notifications.button";

        /// <summary>
        /// Inspector references; container and prefab are used in Load without a null check, while
        /// the menubar anchor is optional and checked.
        /// </summary>
        [SerializeField] private RectTransform alertCardContainer = null;
        [SerializeField] private AlertCard alertCardPrefab = null;
        [SerializeField] private UIPenguinMenubarAnchor menubarAnchor = null;

        /// <summary>
        /// Card created by the current Load; the three actions below are captured from metadata
        /// there and run by the click handlers.
        /// </summary>
        private AlertCard alertCard = null;
        private UnityAction onMainButtonClicked = null;
        private UnityAction onLeftButtonClicked = null;
        private UnityAction onRightButtonClicked = null;

        protected override IEnumerator Load()
        {
            // Clearing the container first keeps a repeated Load from stacking a second card over
            // an old one.
            alertCardContainer.DestroyAllChildren();
            // Passing false for worldPositionStays makes the card take its layout from the
            // container rather than keep the prefab's world position.
            alertCard = Instantiate(alertCardPrefab, alertCardContainer, false);

            // Without ViewData the card keeps its prefab defaults and no button is wired, but the
            // loading view is still hidden below.
            if (ViewData != null)
            {
                if (menubarAnchor != null)
                {
                    var showCloseButton = false;
                    // Only a boxed bool turns the menubar on; any other value leaves it hidden. Of
                    // the builders here, only ShowInternetRequiredOnFirstRunAlert stores true.
                    var showItem = ViewData.Metadata[VIEWDATA_META_KEY_SHOW_MENUBAR];
                    if (showItem is bool)
                    {
                        showCloseButton = (bool)showItem;
                    }
                    menubarAnchor.gameObject.SetActive(showCloseButton);
                }
                
                // Each "as" cast gives null when the stored value has another type, so a wrong
                // entry acts like a missing label.
                var alertVisualTypeName = ViewData.Metadata[VIEWDATA_META_KEY_VISUAL_TYPE] as string;
                var alertTitle = ViewData.Metadata[VIEWDATA_META_KEY_TITLE] as string;
                var alertMessage = ViewData.Metadata[VIEWDATA_META_KEY_MESSAGE] as string;
                var alertMainButtonText = ViewData.Metadata[VIEWDATA_META_KEY_MAIN_BUTTON_TEXT] as string;
                var alertLeftButtonText = ViewData.Metadata[VIEWDATA_META_KEY_LEFT_BUTTON_TEXT] as string;
                var alertRightButtonText = ViewData.Metadata[VIEWDATA_META_KEY_RIGHT_BUTTON_TEXT] as string;

                // The builders store plain UnityAction parameters as objects; the cast recovers
                // them, and a null or differently typed delegate ends up as null here.
                onMainButtonClicked = ViewData.Metadata[VIEWDATA_META_KEY_MAIN_BUTTON_ACTION] as UnityAction;
                onLeftButtonClicked = ViewData.Metadata[VIEWDATA_META_KEY_LEFT_BUTTON_ACTION] as UnityAction;
                onRightButtonClicked = ViewData.Metadata[VIEWDATA_META_KEY_RIGHT_BUTTON_ACTION] as UnityAction;

                alertCard.Title = alertTitle;
                alertCard.Message = alertMessage;
                // SetVisual receives the raw name the builder chose, such as "no_connection" or
                // "temporarily_unavailable".
                alertCard.SetVisual(alertVisualTypeName);

                // Main button text decides the layout: if present, one button is used and any
                // left/right entries are ignored; if absent, the pair is set up even when their
                // texts are null. Example: ShowNoInternetAlert stores no main text, so the card
                // shows "continue offline" on the left and "retry" on the right.
                if (alertMainButtonText != null)
                {
                    alertCard.SetupMainButton(alertMainButtonText, OnAlertCardMainButtonClicked);
                }
                else
                {
                    alertCard.SetupLeftRightButtons(alertLeftButtonText, OnAlertCardLeftButtonClicked,
                        alertRightButtonText, OnAlertCardRightButtonClicked);
                }
            }

            // The loading view is hidden only after the card is configured, so the user never sees
            // a half-filled card.
            ViewController.Instance.HideLoadingView();

            // A single yield, so the coroutine ends one frame after setup.
            yield return null;
        }

        public override void OnBackPressed()
        {
            // Not calling the base OnBackPressed method intentionally. The user should not be able to use the back-button, as the alert must be dismissed by the card-view inside.
        }
        
        /// <summary>
        /// Close runs before the callback, so the callback starts after this view has been asked to
        /// close; a null action just closes the alert.
        /// </summary>
        private void OnAlertCardMainButtonClicked()
        {
            Close();
            onMainButtonClicked?.Invoke();
        }

        /// <summary>
        /// Same order as the main button: close first, then run the left action if one was given.
        /// </summary>
        private void OnAlertCardLeftButtonClicked()
        {
            Close();
            onLeftButtonClicked?.Invoke();
        }

        /// <summary>
        /// Same order again for the right action, which the two-button builders fill with the retry
        /// callback.
        /// </summary>
        private void OnAlertCardRightButtonClicked()
        {
            Close();
            onRightButtonClicked?.Invoke();
        }
        
        /// <summary>
        /// True for the same six errors that ShowServiceError turns into an alert, so a caller can
        /// decide first whether an alert will appear.
        /// </summary>
        public static bool IsAlertViewError(ServiceError error)
        {
            return (error == ServiceError.SERVICE_UNREACHABLE || 
                    error == ServiceError.SERVICE_TIMEOUT || 
                    error == ServiceError.SERVICE_GONE ||
                    error == ServiceError.SERVICE_MAINTENANCE || 
                    error == ServiceError.SERVICE_UNAVAILABLE ||
                    error == ServiceError.UNEXPECTED_RESPONSE_CODE);
        }

        /// <summary>
        /// Returns false and opens nothing for any other error. Unreachable and timeout share the
        /// no-internet alert with both buttons, as does an unexpected response code with its own
        /// text. Maintenance, unavailable and gone offer only "continue offline", so retryAction is
        /// not used for them.
        /// </summary>
        public static bool ShowServiceError(ServiceError error, UnityAction continueOfflineAction, UnityAction retryAction)
        {
            if (error == ServiceError.SERVICE_UNREACHABLE || error == ServiceError.SERVICE_TIMEOUT)
                ShowNoInternetAlert(continueOfflineAction, retryAction);
            else if (error == ServiceError.SERVICE_MAINTENANCE)
                ShowMaintenanceAlert(continueOfflineAction);
            else if (error == ServiceError.SERVICE_UNAVAILABLE)
                ShowTemporarilyUnavailableAlert(continueOfflineAction);
            else if (error == ServiceError.SERVICE_GONE)
                ShowPermanentlyOfflineAlert(continueOfflineAction);
            else if (error == ServiceError.UNEXPECTED_RESPONSE_CODE)
                ShowUnexpectedConnectionError(continueOfflineAction, retryAction);
            else 
                return false;

            return true;
        }
        
        /// <summary>
        /// Single-button alert with the push notifications visual; it sets no menubar key, so the
        /// menubar is not switched on.
        /// </summary>
        public static void ShowPushNotificationsMessage(UnityAction continueAction)
        {
            var viewData = new ViewData();
            viewData.Metadata.Add(VIEWDATA_META_KEY_TITLE, LanguageManager.Instance.GetLocalisedString(KEY_PUSH_NOTIFICATIONS_TITLE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MESSAGE, LanguageManager.Instance.GetLocalisedString(KEY_PUSH_NOTIFICATIONS_MESSAGE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MAIN_BUTTON_TEXT, LanguageManager.Instance.GetLocalisedString(KEY_PUSH_NOTIFICATIONS_BUTTON));
            viewData.Metadata.Add(VIEWDATA_META_KEY_VISUAL_TYPE, "push_notifications");
            viewData.Metadata.Add(VIEWDATA_META_KEY_MAIN_BUTTON_ACTION, continueAction);
            
            ViewController.Instance.OpenView<AlertView>(viewData);
        }

        /// <summary>
        /// The only builder that asks for the menubar, and its sole button is retry, so there is no
        /// continue-offline choice on first run.
        /// </summary>
        public static void ShowInternetRequiredOnFirstRunAlert(UnityAction retryAction)
        {
            var viewData = new ViewData();
            viewData.Metadata.Add(VIEWDATA_META_KEY_SHOW_MENUBAR, true);
            viewData.Metadata.Add(VIEWDATA_META_KEY_TITLE, LanguageManager.Instance.GetLocalisedString(KEY_FIRST_RUN_NO_INTERNET_TITLE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MESSAGE, LanguageManager.Instance.GetLocalisedString(KEY_FIRST_RUN_NO_INTERNET_MESSAGE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MAIN_BUTTON_TEXT, LanguageManager.Instance.GetLocalisedString(KEY_BUTTON_RETRY));
            viewData.Metadata.Add(VIEWDATA_META_KEY_VISUAL_TYPE, "no_connection");
            viewData.Metadata.Add(VIEWDATA_META_KEY_MAIN_BUTTON_ACTION, retryAction);
            
            ViewController.Instance.OpenView<AlertView>(viewData);
        }
        
        /// <summary>
        /// Two-button layout: the left button is continue offline and the right is retry, with each
        /// action stored under the matching key.
        /// </summary>
        public static void ShowNoInternetAlert(UnityAction continueOfflineAction, UnityAction retryAction)
        {
            var viewData = new ViewData();
            viewData.Metadata.Add(VIEWDATA_META_KEY_TITLE, LanguageManager.Instance.GetLocalisedString(KEY_NO_INTERNET_TITLE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MESSAGE, LanguageManager.Instance.GetLocalisedString(KEY_NO_INTERNET_MESSAGE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_LEFT_BUTTON_TEXT, LanguageManager.Instance.GetLocalisedString(KEY_BUTTON_CONTINUE_OFFLINE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_RIGHT_BUTTON_TEXT, LanguageManager.Instance.GetLocalisedString(KEY_BUTTON_RETRY));
            viewData.Metadata.Add(VIEWDATA_META_KEY_VISUAL_TYPE, "no_connection");
            viewData.Metadata.Add(VIEWDATA_META_KEY_LEFT_BUTTON_ACTION, continueOfflineAction);
            viewData.Metadata.Add(VIEWDATA_META_KEY_RIGHT_BUTTON_ACTION, retryAction);
            
            ViewController.Instance.OpenView<AlertView>(viewData);
        }

        /// <summary>
        /// customTitle and customMessage replace the localised defaults through "??", so only null
        /// falls back; an empty string would show as an empty title or message. ShowServiceError
        /// passes neither.
        /// </summary>
        public static void ShowMaintenanceAlert(UnityAction continueOfflineAction, string customTitle = null, string customMessage = null)
        {
            var viewData = new ViewData();
            viewData.Metadata.Add(VIEWDATA_META_KEY_TITLE, customTitle ?? LanguageManager.Instance.GetLocalisedString(KEY_SERVER_MAINTENANCE_TITLE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MESSAGE, customMessage ?? LanguageManager.Instance.GetLocalisedString(KEY_SERVER_MAINTENANCE_MESSAGE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MAIN_BUTTON_TEXT, LanguageManager.Instance.GetLocalisedString(KEY_BUTTON_CONTINUE_OFFLINE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_VISUAL_TYPE, "temporarily_unavailable");
            viewData.Metadata.Add(VIEWDATA_META_KEY_MAIN_BUTTON_ACTION, continueOfflineAction);
 
            ViewController.Instance.OpenView<AlertView>(viewData);
        }
        
        /// <summary>
        /// Uses the same visual type and single continue-offline button as the maintenance alert,
        /// and differs only in its localised title and message.
        /// </summary>
        public static void ShowTemporarilyUnavailableAlert(UnityAction continueOfflineAction)
        {
            var viewData = new ViewData();
            viewData.Metadata.Add(VIEWDATA_META_KEY_TITLE, LanguageManager.Instance.GetLocalisedString(KEY_SERVER_NOT_AVAILABLE_TITLE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MESSAGE, LanguageManager.Instance.GetLocalisedString(KEY_SERVER_NOT_AVAILABLE_MESSAGE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MAIN_BUTTON_TEXT, LanguageManager.Instance.GetLocalisedString(KEY_BUTTON_CONTINUE_OFFLINE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_VISUAL_TYPE, "temporarily_unavailable");
            viewData.Metadata.Add(VIEWDATA_META_KEY_MAIN_BUTTON_ACTION, continueOfflineAction);
            
            ViewController.Instance.OpenView<AlertView>(viewData);
        }
        
        /// <summary>
        /// Single continue-offline button with the "permanently_offline" visual, chosen by
        /// ShowServiceError for SERVICE_GONE.
        /// </summary>
        public static void ShowPermanentlyOfflineAlert(UnityAction continueOfflineAction)
        {
            var viewData = new ViewData();
            viewData.Metadata.Add(VIEWDATA_META_KEY_TITLE, LanguageManager.Instance.GetLocalisedString(KEY_PERMANENTLY_OFFLINE_TITLE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MESSAGE, LanguageManager.Instance.GetLocalisedString(KEY_PERMANENTLY_OFFLINE_MESSAGE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MAIN_BUTTON_TEXT, LanguageManager.Instance.GetLocalisedString(KEY_BUTTON_CONTINUE_OFFLINE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_VISUAL_TYPE, "permanently_offline");
            viewData.Metadata.Add(VIEWDATA_META_KEY_MAIN_BUTTON_ACTION, continueOfflineAction);
            
            ViewController.Instance.OpenView<AlertView>(viewData);
        }
        
        /// <summary>
        /// Same two-button layout and key pairing as ShowNoInternetAlert, but with "unknown_error"
        /// as the visual and its own localised texts.
        /// </summary>
        public static void ShowUnexpectedConnectionError(UnityAction continueOfflineAction, UnityAction retryAction)
        {
            var viewData = new ViewData();
            viewData.Metadata.Add(VIEWDATA_META_KEY_TITLE, LanguageManager.Instance.GetLocalisedString(KEY_UNEXPECTED_CONNECTION_ERROR_TITLE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_MESSAGE, LanguageManager.Instance.GetLocalisedString(KEY_UNEXPECTED_CONNECTION_ERROR_MESSAGE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_LEFT_BUTTON_TEXT, LanguageManager.Instance.GetLocalisedString(KEY_BUTTON_CONTINUE_OFFLINE));
            viewData.Metadata.Add(VIEWDATA_META_KEY_RIGHT_BUTTON_TEXT, LanguageManager.Instance.GetLocalisedString(KEY_BUTTON_RETRY));
            viewData.Metadata.Add(VIEWDATA_META_KEY_VISUAL_TYPE, "unknown_error");
            viewData.Metadata.Add(VIEWDATA_META_KEY_LEFT_BUTTON_ACTION, continueOfflineAction);
            viewData.Metadata.Add(VIEWDATA_META_KEY_RIGHT_BUTTON_ACTION, retryAction);
            
            ViewController.Instance.OpenView<AlertView>(viewData);
        }
    }
}
