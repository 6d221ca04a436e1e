/*
 * Parses the app info XML into read-only settings: Wapiti host, protocol, online state and
 * maintenance text, update versions and link, legal and account URLs, and list URLs. ParseFromXml
 * builds an instance and fills it in one pass. Each value comes from an info-property element
 * matched by its name attribute, with a default when that element is missing. Update availability
 * is derived by comparing the parsed versions with the running app version. AppInitChain reads
 * these values to decide whether startup stops and which lists to download.
 */
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using System;
using System.IO;
using System.Xml;

namespace JalvaNor.Penguin.App
{
    public class ApplicationInfo
    {
        private const string TAG = "ApplicationInfo";

        private const string KEY_WAPITI_HOST = "wapiti_host";
        private const string KEY_WAPITI_PROTOCOL = "wapiti_protocol";
        private const string KEY_WAPITI_ONLINE = "wapiti_online";
        private const string KEY_WAPITI_TITLE = "wapiti_title";
        private const string KEY_WAPITI_TEXT = "wapiti_text";
        private const string KEY_WAPITI_DATETIME = "wapiti_datetime";
        private const string KEY_UPDATE_MINIMUM = "update_minimum";
        private const string KEY_UPDATE_VERSION = "update_version";
        private const string KEY_UPDATE_REQUIRED = "update_required";
        private const string KEY_UPDATE_LINK = "update_link";
        private const string KEY_UPDATE_TEXT = "update_text";

        private const string KEY_LEGAL_VERSION = "legal_version";
        private const string KEY_LEGAL_IMAGE = "legal_image";
        private const string KEY_LEGAL_TEXT = "legal_text";
        private const string KEY_SELMEREX_PERIOD = "selmerex_period";
        private const string KEY_MANAGE_ACCOUNTS_LINK = "manage_accounts_link";
        private const string KEY_LIBRARY_LIST = "library_list";
        private const string KEY_SCHOOL_LIBRARY_LIST = "school_library_list";
        private const string KEY_LOCALE_LIST = "locale_list";





        /// <summary>
        /// True only when Parse ran to the end without an exception; exposed through
        /// IsAppInfoRetrieved.
        /// </summary>
        private bool appInfoRetrieved = false;

        private Version updateVersion;
        private Version updateMinimumVersion;
        private bool updateAvailable;
        private bool updateRequired;
        private string updateUrl;
        private string updateText;

        private string selmerexPeriod;

        /// <summary>
        /// These defaults hold when parsing fails early or the property is missing; Parse applies
        /// the same defaults. wapitiDateTime starts as the construction time.
        /// </summary>
        private string wapitiHost = "api-01.bookapp.example";
        private string wapitiProtocol = "https";
        private bool wapitiOnline = true;
        private DateTime wapitiDateTime = DateTime.Now;
        private string wapitiTitle;
        private string wapitiText;

        private Version legalVersion;
        private string legalImage;
        private string legalUrl;

        private string manageAccountsUrl;

        private string libraryListUrl;
        private string schoolLibraryListUrl;
        private string localeListUrl;

        /// <summary>
        /// Never returns null. On a parse failure the instance keeps the defaults plus whatever was
        /// read before the failure.
        /// </summary>
        public static ApplicationInfo ParseFromXml(string xml)
        {
            ApplicationInfo info = new ApplicationInfo();
            info.Parse(xml);
            return info;
        }

        private void Parse(string xml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                using (StringReader stringReader = new StringReader(xml))
                {
                    using (XmlTextReader xmlReader = new XmlTextReader(stringReader))
                    {
                        // Namespace processing is off and no resolver is set, so external
                        // resources such as DTDs are not fetched while loading.
                        xmlReader.Namespaces = false;
                        xmlReader.XmlResolver = null;
                        doc.Load(xmlReader);
                    }
                }

                wapitiHost = GetStringProperty(doc, KEY_WAPITI_HOST, "api-01.bookapp.example");
                wapitiProtocol = GetStringProperty(doc, KEY_WAPITI_PROTOCOL, "https");
                wapitiOnline = GetBoolProperty(doc, KEY_WAPITI_ONLINE, true);
                wapitiTitle = GetStringProperty(doc, KEY_WAPITI_TITLE);
                wapitiText = GetStringProperty(doc, KEY_WAPITI_TEXT);

                string wapitiDateTimeString = GetStringProperty(doc, KEY_WAPITI_DATETIME);
                // An empty or missing value keeps the construction-time default; a value that
                // fails to parse is only logged.
                if (!string.IsNullOrEmpty(wapitiDateTimeString) && !ParseUtil.ParseDate(wapitiDateTimeString, out wapitiDateTime))
                {
                    PLog.Error(TAG, string.Format("Failed to parse '{0}' to datetime", wapitiDateTimeString), "Parse");
                }

                selmerexPeriod = GetStringProperty(doc, KEY_SELMEREX_PERIOD);
                updateMinimumVersion = GetVersionProperty(doc, KEY_UPDATE_MINIMUM);
                updateVersion = GetVersionProperty(doc, KEY_UPDATE_VERSION);
                updateText = GetStringProperty(doc, KEY_UPDATE_TEXT);
                updateUrl = GetStringProperty(doc, KEY_UPDATE_LINK);
                updateRequired = GetBoolProperty(doc, KEY_UPDATE_REQUIRED, false);

                // The current version comes from AppController during parsing, so AppController
                // must be available before ParseFromXml is called.
                Version currentVersion = AppController.Instance.AppVersion;
                PLog.Info(TAG, string.Format("Current app version: {0}, update version: {1}, minimum version: {2}", currentVersion, updateVersion, updateMinimumVersion), "Parse");

                // Check if there's an update
                if (updateVersion != null && currentVersion != null && updateVersion > currentVersion)
                {
                    updateAvailable = true;
                }
                if (updateMinimumVersion != null && currentVersion != null && updateMinimumVersion > currentVersion)
                {
                    updateAvailable = true;
                    updateRequired = true;
                }

                legalVersion = GetVersionProperty(doc, KEY_LEGAL_VERSION);
                legalImage = GetStringProperty(doc, KEY_LEGAL_IMAGE);
                legalUrl = GetStringProperty(doc, KEY_LEGAL_TEXT);

                manageAccountsUrl = GetStringProperty(doc, KEY_MANAGE_ACCOUNTS_LINK);

                libraryListUrl = GetStringProperty(doc, KEY_LIBRARY_LIST);
                schoolLibraryListUrl = GetStringProperty(doc, KEY_SCHOOL_LIBRARY_LIST);
                localeListUrl = GetStringProperty(doc, KEY_LOCALE_LIST);

                // Set last, so a failure partway through leaves it false.
                appInfoRetrieved = true;
            }
            catch (Exception exc)
            {
                PLog.Exception(TAG, "Parse failed: " + exc.Message, exc, "Parse");
            }
        }

        private static string GetStringProperty(XmlDocument xmlDoc, string propertyName, string defaultValue = null)
        {
            if (xmlDoc.DocumentElement == null)
            {
                return defaultValue;
            }
        
            // The leading // matches info-property elements anywhere in the document, and only the
            // first match is used. InnerText joins the text of all child nodes.
            XmlNode node = xmlDoc.DocumentElement.SelectSingleNode("//info-property[@name='" + propertyName + "']");

            if (node != null)
            {
                return node.InnerText;
            }

            return defaultValue;
        }

        private static bool GetBoolProperty(XmlDocument xmlDoc, string propertyName, bool defaultValue)
        {
            if (xmlDoc.DocumentElement == null)
            {
                return defaultValue;
            }
           
            XmlNode node = xmlDoc.DocumentElement.SelectSingleNode("//info-property[@name='" + propertyName + "']");

            if (node == null)
            {
                return defaultValue;
            }

            bool result;
            // bool.TryParse accepts true or false in any letter case. Text such as 1 or yes logs
            // an error and returns the default.
            if (bool.TryParse(node.InnerText, out result))
            {
                return result;
            }
            PLog.Error(TAG, string.Format("Failed to parse info-property '{0}' ('{1}')", propertyName, node.InnerText), "GetBoolProperty");

            return defaultValue;
        }

        private static Version GetVersionProperty(XmlDocument xmlDoc, string propertyName)
        {
            // A missing root element is handled by the null-conditional operator and gives null.
            XmlNode node = xmlDoc.DocumentElement?.SelectSingleNode("//info-property[@name='" + propertyName + "']");

            if (node == null)
            {
                return null;
            }

            Version result;
            // Version.TryParse needs two to four numeric parts, so 2.1 parses, while 2 or 2.1-beta
            // logs an error and returns null.
            if (Version.TryParse(node.InnerText, out result))
            {
                return result;
            }
            PLog.Error(TAG, string.Format("Failed to parse info-property '{0}' ('{1}')", propertyName, node.InnerText), "GetVersionProperty");

            return null;
        }

        /// <summary>
        /// False when Parse threw before reaching its end.
        /// </summary>
        public bool IsAppInfoRetrieved
        {
            get { return appInfoRetrieved; }
        }

        public bool UpdateAvailable
        {
            get { return updateAvailable; }
        }

        /// <summary>
        /// Can be true while UpdateAvailable is false, when the XML sets update_required without a
        /// newer version.
        /// </summary>
        public bool UpdateRequired
        {
            get { return updateRequired; }
        }

        public string UpdateUrl
        {
            get { return updateUrl; }
        }

        public Version UpdateVersion
        {
            get { return updateVersion; }
        }

        public Version UpdateMinimumVersion
        {
            get { return updateMinimumVersion; }
        }

        public string UpdateText
        {
            get { return updateText; }
        }

        public string SelmerexPeriod
        {
            get { return selmerexPeriod; }
        }

        public string WapitiHost
        {
            get { return wapitiHost; }
        }

        public string WapitiProtocol
        {
            get { return wapitiProtocol; }
        }

        public bool WapitiOnline
        {
            get { return wapitiOnline; }
        }

        public DateTime WapitiDateTime
        {
            get { return wapitiDateTime; }
        }

        public string WapitiTitle
        {
            get { return wapitiTitle; }
        }

        public string WapitiText
        {
            get { return wapitiText; }
        }

        public Version LegalVersion
        {
            get { return legalVersion; }
        }

        public string LegalImage
        {
            get { return legalImage; }
        }

        /// <summary>
        /// Read from the legal_text property.
        /// </summary>
        public string LegalUrl
        {
            get { return legalUrl; }
        }

        public string ManageAccountsUrl
        {
            get { return manageAccountsUrl; }
        }

        public string LibraryListUrl
        {
            get { return libraryListUrl; }
        }

        public string SchoolLibraryListUrl
        {
            get { return schoolLibraryListUrl; }
        }

        public string LocaleListUrl
        {
            get { return localeListUrl; }
        }
    }
}
