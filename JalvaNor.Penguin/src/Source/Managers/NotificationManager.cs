using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using UnityEngine;

namespace JalvaNor.Penguin.Source.Managers
{
    /// <summary>
    /// The current user's messages from the content server. Notifications holds the full list,
    /// StartupNotifications the unread ones shown when the app starts. A message is unread while
    /// its Read date is DateTime.MinValue. Every change of the unread count is reported through
    /// UnreadNotificationChanged.
    /// </summary>
    public class NotificationManager
    {
        private const string TAG = "NotificationManager";

        /// <summary>
        /// Seconds between two automated refreshes of the full list.
        /// </summary>
        private const float AUTOMATED_REFRESH_INTERVAL = 300f;

        // XML tags of the list_notifications and mark_notification_read answers
        private const string KEY_NOTIFICATION = "notification";
        private const string KEY_KEY = "key";
        private const string KEY_TITLE = "title";
        private const string KEY_MESSAGE = "message";
        private const string KEY_IMAGE_URL = "image-url";
        private const string KEY_LINK_URL = "link-url";
        private const string KEY_PUBLICATION_DATE = "publication-date";
        private const string KEY_READ = "read";

        private static NotificationManager singleton;

        private List<Notification> notifications = new List<Notification>();

        private List<Notification> startupNotifications = new List<Notification>();

        private int lastUnreadCount;

        private bool automatedRefreshStarted;

        /// <summary>
        /// Raised with the new number of unread messages.
        /// </summary>
        public event Action<int> UnreadNotificationChanged;

        private NotificationManager()
        {
        }

        public static NotificationManager Instance
        {
            get
            {
                if (singleton == null)
                {
                    singleton = new NotificationManager();
                }
                return singleton;
            }
        }

        public List<Notification> Notifications => notifications;

        public List<Notification> StartupNotifications => startupNotifications;

        /// <summary>
        /// Unread messages over both lists, each key counted once.
        /// </summary>
        public int UnreadNotificationCount
        {
            get
            {
                var unreadKeys = new HashSet<string>();
                foreach (var notification in AllNotifications())
                {
                    if (notification.Read == DateTime.MinValue)
                    {
                        unreadKeys.Add(notification.Key);
                    }
                }
                return unreadKeys.Count;
            }
        }

        #region Fetching

        /// <summary>
        /// Fetches the full list. onComplete gets null on success; on failure the list keeps what
        /// it held.
        /// </summary>
        public void GetNotifications(Action<ServiceException> onComplete)
        {
            UnityThread.ExecuteCoroutine(InternalGetNotifications(false, onComplete));
        }

        /// <summary>
        /// Fetches the unread messages to show at start-up. In offline mode nothing is fetched and
        /// onComplete gets null.
        /// </summary>
        public void GetStartupNotifications(Action<ServiceException> onComplete)
        {
            UnityThread.ExecuteCoroutine(InternalGetNotifications(true, onComplete));
        }

        private IEnumerator InternalGetNotifications(bool startup, Action<ServiceException> onComplete)
        {
            if (AppController.Instance.OfflineModus)
            {
                PLog.Info(TAG, "Offline, notifications not fetched.", "InternalGetNotifications");
                onComplete?.Invoke(null);
                yield break;
            }

            var serviceCall = ServiceManager.CreateListNotifications(startup);
            yield return serviceCall.CallService();

            var serviceException = serviceCall.ServiceResult.ServiceException;
            if (serviceException == null)
            {
                try
                {
                    var list = ParseNotifications(serviceCall.ServiceResult.Result);
                    if (startup)
                    {
                        startupNotifications = list;
                    }
                    else
                    {
                        notifications = list;
                    }
                    PLog.Info(TAG, $"Received {list.Count} notification(s), startup = {startup}", "InternalGetNotifications");
                }
                catch (Exception e)
                {
                    PLog.Exception(TAG, "Failed to parse notifications", e, "InternalGetNotifications");
                    serviceException = ServiceException.WrapServiceException(e);
                }
            }
            else
            {
                PLog.Exception(TAG, "list_notifications failed", serviceException, "InternalGetNotifications");
            }

            RaiseUnreadNotificationChanged();
            onComplete?.Invoke(serviceException);
        }

        /// <summary>
        /// Refreshes the full list every few minutes for as long as the app runs. Starting it again
        /// does nothing.
        /// </summary>
        public void StartAutomatedRefresh()
        {
            if (automatedRefreshStarted)
            {
                return;
            }
            automatedRefreshStarted = true;
            UnityThread.ExecuteCoroutine(AutomatedRefresh());
        }

        private IEnumerator AutomatedRefresh()
        {
            while (true)
            {
                yield return new WaitForSeconds(AUTOMATED_REFRESH_INTERVAL);
                // Failures are logged by the fetch and retried at the next interval.
                yield return InternalGetNotifications(false, null);
            }
        }

        #endregion

        #region Read state

        /// <summary>
        /// Marks the message read (or unread again) at once, in both lists, then tells the server.
        /// onComplete gets the server's error, or null.
        /// </summary>
        public void MarkNotificationAsRead(string key, bool read, Action<ServiceException> onComplete)
        {
            var readDate = read ? DateTime.Now : DateTime.MinValue;
            foreach (var notification in AllNotifications())
            {
                if (notification.Key == key && (notification.Read == DateTime.MinValue) == read)
                {
                    // The setter raises the notification's own change event.
                    notification.Read = readDate;
                }
            }
            RaiseUnreadNotificationChanged();

            UnityThread.ExecuteCoroutine(InternalMarkNotificationAsRead(key, read, onComplete));
        }

        private IEnumerator InternalMarkNotificationAsRead(string key, bool read, Action<ServiceException> onComplete)
        {
            if (AppController.Instance.OfflineModus)
            {
                onComplete?.Invoke(null);
                yield break;
            }

            var serviceCall = ServiceManager.CreateMarkNotificationRead(key, read);
            yield return serviceCall.CallService();

            var serviceException = serviceCall.ServiceResult.ServiceException;
            if (serviceException != null)
            {
                PLog.Exception(TAG, $"Failed to mark notification '{key}' as read = {read}", serviceException, "InternalMarkNotificationAsRead");
            }
            onComplete?.Invoke(serviceException);
        }

        #endregion

        #region Clearing

        public void ClearNotifications()
        {
            notifications = new List<Notification>();
            RaiseUnreadNotificationChanged();
        }

        public void ClearStartupNotifications()
        {
            startupNotifications = new List<Notification>();
            RaiseUnreadNotificationChanged();
        }

        #endregion

        private IEnumerable<Notification> AllNotifications()
        {
            foreach (var notification in notifications)
            {
                yield return notification;
            }
            foreach (var notification in startupNotifications)
            {
                yield return notification;
            }
        }

        /// <summary>
        /// Raised only when the count differs from the one last reported.
        /// </summary>
        private void RaiseUnreadNotificationChanged()
        {
            var count = UnreadNotificationCount;
            if (count == lastUnreadCount)
            {
                return;
            }
            lastUnreadCount = count;
            UnreadNotificationChanged?.Invoke(count);
        }

        /// <summary>
        /// Reads every &lt;notification&gt; element, whatever its namespace. An empty &lt;read&gt;
        /// means unread.
        /// </summary>
        private static List<Notification> ParseNotifications(string xml)
        {
            var list = new List<Notification>();

            var document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xml);

            foreach (XmlNode node in document.GetElementsByTagName("*"))
            {
                if (node.LocalName != KEY_NOTIFICATION)
                {
                    continue;
                }

                var notification = new Notification
                {
                    Key = GetChildText(node, KEY_KEY),
                    Title = GetChildText(node, KEY_TITLE),
                    Message = GetChildText(node, KEY_MESSAGE),
                    ImageUrl = GetChildText(node, KEY_IMAGE_URL),
                    LinkUrl = GetChildText(node, KEY_LINK_URL),
                    PublicationDate = GetChildDate(node, KEY_PUBLICATION_DATE),
                    Read = GetChildDate(node, KEY_READ)
                };
                list.Add(notification);
            }

            // Newest first.
            list.Sort((a, b) => b.PublicationDate.CompareTo(a.PublicationDate));
            return list;
        }

        private static string GetChildText(XmlNode node, string name)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.LocalName == name)
                {
                    return string.IsNullOrEmpty(child.InnerText) ? null : child.InnerText;
                }
            }
            return null;
        }

        /// <summary>
        /// DateTime.MinValue when the element is missing, empty or not a date.
        /// </summary>
        private static DateTime GetChildDate(XmlNode node, string name)
        {
            var text = GetChildText(node, name);
            DateTime date;
            if (text == null || !ParseUtil.ParseDate(text, out date))
            {
                return DateTime.MinValue;
            }
            return date;
        }
    }
}
