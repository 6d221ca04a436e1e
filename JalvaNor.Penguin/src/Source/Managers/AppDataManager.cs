/*
 * Keeps a small set of app-wide values in memory and persists them as an XML document through
 * StorageManager: the first-run flag, a generated installation key, the accepted legal version, a
 * push token and the last server time. Instance creates the single object lazily and runs Load
 * straight away. Load either parses the stored XML or, when there is none or reading fails,
 * creates first-run data and saves it at once. Property setters change memory only, so callers
 * must call Save to persist a change.
 */
using System;
using System.Xml;

using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Source.Managers
{
    public class AppDataManager
    {
        private const string TAG = "AppDataManager";

        // XML tags
        private const string KEY_FIRST_RUN = "first-run";
        private const string KEY_INSTALLATION_KEY = "installation-key";
        private const string KEY_ACCEPTED_LEGAL_VERSION = "accepted-legal-version";
        private const string KEY_PUSH_NOTIFICATIONS_TOKEN = "push-notifications-token";
        private const string KEY_LAST_SERVER_TIME = "last-server-time";

        // App data
        private bool firstRun = true;
        /// <summary>
        /// Set only by Load or, on first run, to a new GUID string; there is no public setter.
        /// </summary>
        private string installationKey;
        private Version acceptedLegalVersion;
        private string pushNotificationsToken;        
        /// <summary>
        /// Stays DateTime.MinValue until loaded or set, and Save still writes that value.
        /// </summary>
        private DateTime lastServerTime;

        // Singleton
        private static AppDataManager singleton = null;

        private AppDataManager() { }

        private void Initialize()
        {
            this.Load();
        }

        public bool IsFirstRun { 
            get
            {
                return firstRun;
            }
            set
            {
                this.firstRun = value;
            }
        }

        public string InstallationKey { 
            get
            {
                return installationKey;
            }
        }

        public Version AcceptedLegalVersion {
            get
            {
                return acceptedLegalVersion;
            }
            set
            {
                this.acceptedLegalVersion = value;
            }
        }

        public string PushNotificationsToken
        {
            get
            {
                return pushNotificationsToken;
            }
            set
            {
                this.pushNotificationsToken = value;
            }
        }

        public DateTime LastServerTime {
            get
            {
                return lastServerTime;
            }
            set
            {
                this.lastServerTime = value;
            }
        }

        /// <summary>
        /// The first access builds the instance and runs Load, so it reads storage and may write
        /// new first-run data before returning; later accesses return the same object.
        /// </summary>
        public static AppDataManager Instance {
            get 
            {
                if (singleton == null)
                {	
                    singleton = new AppDataManager();
                    singleton.Initialize();
                }
                return singleton;
            }
        }

        public void PrintSomeInfo()
        {
            try
            {
                PLog.Debug(TAG, string.Format("device locale = '{0}'", AppController.Instance.DeviceLocale), "PrintSomeInfo");
                PLog.Debug(TAG, string.Format("first run = '{0}'", firstRun), "PrintSomeInfo");
                PLog.Debug(TAG, "installation-key = '" + installationKey + "'", "PrintSomeInfo");
                PLog.Debug(TAG, string.Format("accepted legal version = '{0}'", acceptedLegalVersion), "PrintSomeInfo");
                // The token itself is never logged: it shows as '***' when set and as an empty
                // value when null or empty.
                PLog.Debug(TAG, "push notifications token = '" + (string.IsNullOrEmpty(pushNotificationsToken) ? "" : "***") + "'", "PrintSomeInfo");
                PLog.Debug(TAG, "last server time = '" + FormatUtil.ParseDateTimeToUtcString(lastServerTime) + "'", "PrintSomeInfo");
                PLog.Debug(TAG, "bundles directory = '" + StorageManager.Instance.BundlesDirectory + "'", "PrintSomeInfo");
            }
            catch (Exception e)
            {
                // Any failure here, including one from AppController or StorageManager, is only
                // logged, so printing info never throws to the caller.
                PLog.Exception(TAG, "There was an exception logging some general info.", e, "PrintSomeInfo");
            }
        }

        private void Load()
        {
            try
            {
                string appDataString = StorageManager.Instance.LoadAppData();

                if (appDataString != null)
                {
                    XmlDocument document = new XmlDocument();
                    // With no resolver, the document doesn't fetch external DTDs or entities named
                    // in the stored text.
                    document.XmlResolver = null;

                    document.LoadXml(appDataString);

                    // First run
                    firstRun = document.SelectSingleNode("//" + KEY_FIRST_RUN)?.InnerText == "true";

                    // Installation key
                    installationKey = document.SelectSingleNode("//" + KEY_INSTALLATION_KEY)?.InnerText;

                    // Accepted legal version
                    XmlElement versionElement = document.DocumentElement?[KEY_ACCEPTED_LEGAL_VERSION];

                    if (versionElement != null)
                    {
                        // On a failed parse TryParse sets the out field to null, so a stored but
                        // malformed version reads back as no accepted version.
                        if (Version.TryParse(versionElement.InnerText, out acceptedLegalVersion) == false)
                        {
                            PLog.Error(TAG, "Failed to parse accepted legal version (" + versionElement.InnerText + ")", "Load");
                        }
                    }

                    // Notifications token
                    XmlElement pushTokenElement = document.DocumentElement?[KEY_PUSH_NOTIFICATIONS_TOKEN];
                    // A missing element leaves the token as it was, which is null on a fresh
                    // instance.
                    if (pushTokenElement != null)
                    {
                        pushNotificationsToken = pushTokenElement.InnerText;
                    }

                    // Last servertime
                    String serverTime = document.SelectSingleNode("//" + KEY_LAST_SERVER_TIME)?.InnerText;
                    // An empty or missing value skips parsing and leaves lastServerTime unchanged.
                    if (string.IsNullOrEmpty(serverTime) == false && !ParseUtil.ParseDate(serverTime, out lastServerTime))
                    {
                        PLog.Error(TAG, "Failed to parse '" + serverTime + "' to datetime", "Load");
                    }
                }
                else
                {
                    // With no stored data, a new installation key is made and saved right away.
                    CreateFirstRunData();
                }
            }
            catch (Exception e)
            {
                PLog.Exception(TAG, "Load() threw exception", e, "Load");
                // Any failure while reading also falls back to fresh data, which replaces the
                // installation key and overwrites storage; values read before the failure stay in
                // their fields.
                CreateFirstRunData();
            }
        }

        private void CreateFirstRunData()
        {
            // Only the first-run flag and the key are reset; other fields keep their current
            // values and are saved with them.
            this.firstRun = true;
            this.installationKey = Guid.NewGuid().ToString();
            Save();
        }

        public void Save()
        {
            try
            {
                XmlDocument document = new XmlDocument();

                XmlElement baseElement = document.CreateElement("app-data");
                document.AppendChild(baseElement);

                // Written as 'true' or 'false' so that the exact text check in Load reads it back.
                baseElement.AppendChild(XmlUtil.CreateElement(document, KEY_FIRST_RUN, firstRun ? "true" : "false"));
                baseElement.AppendChild(XmlUtil.CreateElement(document, KEY_INSTALLATION_KEY, installationKey));

                // Null values get no element, and Load leaves a field as it is when its element is
                // missing, so these round-trip as null on a fresh instance.
                if (acceptedLegalVersion != null)
                {
                    baseElement.AppendChild(XmlUtil.CreateElement(document, KEY_ACCEPTED_LEGAL_VERSION, acceptedLegalVersion.ToString()));
                }

                if (pushNotificationsToken != null)
                {
                    baseElement.AppendChild(XmlUtil.CreateElement(document, KEY_PUSH_NOTIFICATIONS_TOKEN, pushNotificationsToken));
                }

                // Always written; Load reads it back only when its text is non-empty.
                baseElement.AppendChild(XmlUtil.CreateElement(document, KEY_LAST_SERVER_TIME, FormatUtil.ParseDateTimeToUtcString(lastServerTime)));

                string xmlString = XmlUtil.XmlDocumentToString(document);

                StorageManager.Instance.SaveAppData(xmlString);
            }
            catch (Exception e)
            {
                // A failed save is only logged; the in-memory values stay as they are and the
                // caller is not told.
                PLog.Exception(TAG, "Save() threw exception", e, "Save");
            }
        }
    }
}
