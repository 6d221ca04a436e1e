/*
 * Shows the notification list as a settings panel. It builds one message button per notification
 * held by NotificationManager, opens a detailed view when one is clicked, and marks that
 * notification read. In online mode, Start builds the list from the notifications already held,
 * then starts a refresh that fetches notifications and rebuilds the list. In offline mode only the
 * offline view is shown, and no refresh or notification subscription happens. Refresh and
 * mark-as-read run as coroutines on AppController's CoroutineSlave, and their handles are kept in
 * fields so they can be stopped.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Scenes.General.Settings;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public class SettingsComponentsMessages : SettingsComponentsBase
    {
        /// <summary>
        /// Restores the header title when the back action leaves the detailed view.
        /// </summary>
        private const string HEADER_LABEL_LOCALE = "settings.main.category.messages";
        /// <summary>
        /// Pattern for the unread count label, filled through the Format extension with the count
        /// as a string.
        /// </summary>
        private const string LABEL_NEW_MESSAGES = "settings.messages.new";

        [Header("Controls")]
        [SerializeField] private GameObject anchorTopRight               = null;
        [SerializeField] private PenguinButton btnRefresh                = null;
        [SerializeField] private Image loader                            = null;

        [Header("Prefabs")]
        [SerializeField] private SettingsMessageButtonView messagePrefab = null;

        [Header("Components")]
        [SerializeField] private TextMeshProUGUI lblHeader               = null;
        [SerializeField] private TextMeshProUGUI lblNewMessages          = null;
        [SerializeField] private UiItem lblNoMessages                    = null;
        [SerializeField] private UiItem lblLoadingMessages               = null;
        [SerializeField] private Transform content                       = null;
        [SerializeField] private SettingsMessageDetailedView detailedView = null;

        [Header("Offline mode")]
        [SerializeField] private GameObject offlineModeView = null;

        /// <summary>
        /// Each handle is reset to null once its coroutine gets past its wait, so a non-null value
        /// means that coroutine may still be pending.
        /// </summary>
        private Coroutine markAsReadCoroutine;
        private Coroutine refreshCoroutine;

        protected override void Awake()
        {
            base.Awake();
        }

        private void Start()
        {
            // The detail view and both status labels start hidden at once, before any list is
            // built.
            detailedView.GetComponent<UiItem>().SetInstantVisibility(false);
            lblNoMessages.SetInstantVisibility(false);
            lblLoadingMessages.SetInstantVisibility(false);
            
            // Offline Mode
            offlineModeView.gameObject.SetActive(AppController.Instance.OfflineModus);
            anchorTopRight.gameObject.SetActive(!AppController.Instance.OfflineModus);

            // Builds the list from notifications the manager already holds, then starts a refresh
            // that rebuilds it when the fetch returns.
            if (!AppController.Instance.OfflineModus)
            {
                LoadMessages();
                Refresh();
            }
        }

        private void OnEnable()
        {
            // Offline Mode
            if (!AppController.Instance.OfflineModus)
            {
                // Listeners are added only when online; OnDisable removes them regardless, and
                // removing a handler that was never added has no effect.
                btnRefresh.onClick.AddListener(Refresh);
                NotificationManager.Instance.UnreadNotificationChanged += UnreadNotificationChanged;
                UnreadNotificationChanged(NotificationManager.Instance.UnreadNotificationCount);
            }
        }

        private void OnDisable()
        {
            btnRefresh.onClick.RemoveListener(Refresh);
            NotificationManager.Instance.UnreadNotificationChanged -= UnreadNotificationChanged;
        }

        private void OnDestroy()
        {
            // The refresh runs on the app-wide coroutine host so a disabled panel still finishes
            // it; a destroyed panel stops it during its wait.
            if (refreshCoroutine != null)
                AppController.Instance.CoroutineSlave.StopCoroutine(refreshCoroutine);
        }

        private void Refresh()
        {
            // Hides the refresh button and shows the loader until the fetch callback ends the
            // loading state.
            SetLoading(true);
            refreshCoroutine = AppController.Instance.CoroutineSlave.StartCoroutine(InternalRefresh());
        }

        private IEnumerator InternalRefresh()
        {
            // The loading label appears only when there is nothing to show yet; an existing list
            // stays in view during the refresh.
            if (NotificationManager.Instance.Notifications.Count == 0)
            {
                lblNoMessages.SetVisibility(false);
                lblLoadingMessages.SetVisibility(true);
            }

            // Fixed one-second wait before fetching. The handle is cleared right after it, so
            // OnDestroy can stop the refresh only during this wait, not once the fetch has
            // started.
            yield return new WaitForSeconds(1.0f);
            refreshCoroutine = null;
            NotificationManager.Instance.GetNotifications(serviceException =>
            {
                // Success and failure both end loading and rebuild the list, so after a failed
                // fetch the list shows whatever notifications the manager still holds.
                if (serviceException != null)
                {
                    PLog.Exception($"[SettingsComponentsMessages] Failed to get notifications: {serviceException.Message}", serviceException);
                    SetLoading(false);
                }
                else
                {
                    SetLoading(false);
                }
                lblLoadingMessages.SetVisibility(false);
                LoadMessages();
            });
        }

        private void SetLoading(bool loading)
        {
            btnRefresh.gameObject.SetActive(!loading);
            loader.gameObject.SetActive(loading);
        }

        private void LoadMessages()
        {
            // Clears the previously built buttons but keeps the two labels that live inside
            // content, so they survive every rebuild.
            content.DestroyAllChildrenBut(new [] {lblNewMessages.transform, lblLoadingMessages.transform});
            if (NotificationManager.Instance.Notifications.Count > 0)
            {
                content.gameObject.SetActive(true);
                lblNoMessages.SetVisibility(false);

                // Buttons are created in the manager's list order, and each one forwards its
                // clicks to OnClickMessage.
                for (int i = 0; i < NotificationManager.Instance.Notifications.Count; i++)
                {
                    Model.Wapiti.Notification notification = NotificationManager.Instance.Notifications[i];
                    SettingsMessageButtonView button = Instantiate(messagePrefab, content, false);
                    button.SetData(notification);
                    button.RefreshData();
                    button.OnClickMessage += OnClickMessage;
                }
                
                // Brings the unread label in line with the count after a rebuild, even when no
                // change event fires.
                UnreadNotificationChanged(NotificationManager.Instance.UnreadNotificationCount);
            }
            else
            {
                content.gameObject.SetActive(false);
                lblNoMessages.SetVisibility(true);
            }
        }

        /// <summary>
        /// Opens the detailed view, puts the message title in the header and hides the top-right
        /// controls, then registers a back action that reverses each of these steps.
        /// </summary>
        private void OnClickMessage(SettingsMessageButtonView obj)
        {
            detailedView.SetData(obj.GetData());
            detailedView.RefreshData();
            detailedView.GetComponent<UiItem>().SetVisibility(true);
            lblHeader.text = obj.GetData().Title;
            anchorTopRight.SetActive(false);

            // With zero delay, the mark happens on the coroutine's next step; if the back action
            // runs first, it stops the coroutine and the notification is not marked.
            markAsReadCoroutine = AppController.Instance.CoroutineSlave.StartCoroutine(MarkAsRead(obj.GetData(), true, 0.0f));
            AddBackButtonAction(() =>
            {
                if (markAsReadCoroutine != null)
                {
                    AppController.Instance.CoroutineSlave.StopCoroutine(markAsReadCoroutine);    
                }
                detailedView.GetComponent<UiItem>().SetVisibility(false);
                lblHeader.text = LanguageManager.Instance.GetLocalisedString(HEADER_LABEL_LOCALE);
                anchorTopRight.SetActive(true);
            });
        }

        /// <summary>
        /// Null is passed as the completion callback, so the result of marking is not observed
        /// here.
        /// </summary>
        private IEnumerator MarkAsRead(Model.Wapiti.Notification notification, bool read, float delay)
        {
            yield return new WaitForSeconds(delay);
            NotificationManager.Instance.MarkNotificationAsRead(notification.Key, read, null);
            markAsReadCoroutine = null;
        }

        private void UnreadNotificationChanged(int unread)
        {
            // Called from the manager's change event, from OnEnable and after each list rebuild.
            lblNewMessages.text = LanguageManager.Instance.GetLocalisedString(LABEL_NEW_MESSAGES).Format(unread.ToString());
        }
    }
}
