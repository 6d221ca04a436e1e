/*
 * Keeps typed user settings in a locked in-memory dictionary keyed by string and stores them as
 * XML. The first Instance access builds the singleton and runs Load, which reads each setting
 * element, turns its text back into a value by its type attribute and fills the dictionary. The
 * typed getters and setters all go through the generic Get and Set under one lock, and Get falls
 * back to the caller's default, or BooleanDefaults, when a key is missing or holds another type.
 * Save copies the dictionary into an XML document under the lock and then writes the file outside
 * it, so nothing reaches disk until Save is called. ToLog prints the same values in key order for
 * diagnostics and masks the parental lock entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Source.Managers
{
    /// <summary>
    /// The user's settings: booleans, ints and strings by key. Set only changes the value in
    /// memory; Save writes all of them to settings.xml in the data folder, which the first access
    /// reads back. A key that was never set gives its default.
    /// </summary>
    public class SettingsManager
    {
        private const string TAG = "SettingsManager";

        private const string FILE_NAME = "settings.xml";

        // XML tags
        private const string KEY_ROOT = "settings";
        /// <summary>
        /// Each stored value becomes one setting element carrying its key and type attributes, and
        /// Load relies on the type attribute to turn the text back into a bool or an int.
        /// </summary>
        private const string KEY_SETTING = "setting";
        private const string KEY_NAME = "key";
        private const string KEY_TYPE = "type";

        /// <summary>
        /// Any value that is neither bool nor int is written with TYPE_STRING, and on load any
        /// unknown type name is read back as a string too.
        /// </summary>
        private const string TYPE_BOOL = "bool";
        private const string TYPE_INT = "int";
        private const string TYPE_STRING = "string";

        /// <summary>
        /// Boolean settings that are on until the user turns them off. Every other boolean key
        /// starts off.
        /// </summary>
        private static readonly Dictionary<string, bool> BooleanDefaults = new Dictionary<string, bool>
        {
            { "settings_settings_show_window_ui", true },
            { "settings_settings_show_catalog_scan_button", true },
            { "settings_settings_allow_purchase", true },
            { "settings_settings_allow_download", true },
            { "settings_settings_allow_borrow", true },
            { "settings_settings_watch_settings", true },
            { "settings_settings_read_settings", true },
            { "settings_settings_theatre_save", true },
            { "settings_settings_draw_save", true },
            { "settings_settings_draw_share_mobile", true },
        };

        private static SettingsManager singleton;

        /// <summary>
        /// One lock guards the dictionary for Get, Set, the snapshot in Save, Load and ToLog.
        /// </summary>
        private readonly object settingsLock = new object();

        /// <summary>
        /// Values are boxed bool, int or string, and the boxed type decides which typed getter can
        /// read them.
        /// </summary>
        private readonly Dictionary<string, object> settings = new Dictionary<string, object>();

        private SettingsManager()
        {
        }

        private void Initialize()
        {
            Load();
        }

        public static SettingsManager Instance
        {
            get
            {
                if (singleton == null)
                {
                    singleton = new SettingsManager();
                    // Load runs before the instance is returned, so the first getter call already
                    // sees stored values.
                    singleton.Initialize();
                }
                return singleton;
            }
        }

        /// <summary>
        /// The path is built again from Application.persistentDataPath on every read of this
        /// property.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, FILE_NAME);

        #region Get and set

        public bool GetBooleanSetting(string key)
        {
            bool defaultValue;
            // TryGetValue leaves defaultValue false when the key is not listed, so unknown boolean
            // keys read as off.
            BooleanDefaults.TryGetValue(key, out defaultValue);
            return Get(key, defaultValue);
        }

        public void SetBooleanSetting(string key, bool value)
        {
            Set(key, value);
        }

        public int GetIntSetting(string key, int defaultValue)
        {
            return Get(key, defaultValue);
        }

        public void SetIntSetting(string key, int value)
        {
            Set(key, value);
        }

        public string GetStringSetting(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        public void SetStringSetting(string key, string value)
        {
            Set(key, value);
        }

        /// <summary>
        /// A stored value of another type than asked for counts as not set.
        /// </summary>
        private T Get<T>(string key, T defaultValue)
        {
            lock (settingsLock)
            {
                object value;
                // After SetIntSetting("x", 5), GetBooleanSetting("x") fails the "is bool" test and
                // returns the default. A stored null string also fails the test, so the caller's
                // default comes back instead of null.
                if (settings.TryGetValue(key, out value) && value is T)
                {
                    return (T)value;
                }
                return defaultValue;
            }
        }

        private void Set(string key, object value)
        {
            lock (settingsLock)
            {
                // This overwrites any earlier value whatever its type and does not write anything
                // to disk.
                settings[key] = value;
            }
        }

        #endregion

        #region Persistence

        /// <summary>
        /// Failures are logged only; the values in memory stay as they are.
        /// </summary>
        public void Save()
        {
            try
            {
                XmlDocument document = new XmlDocument();
                XmlElement baseElement = document.CreateElement(KEY_ROOT);
                document.AppendChild(baseElement);

                // The lock is held only while the document is built, so the file write does not
                // block getters and setters.
                lock (settingsLock)
                {
                    foreach (var setting in settings)
                    {
                        XmlElement element = XmlUtil.CreateElement(document, KEY_SETTING, ToText(setting.Value));
                        element.SetAttribute(KEY_NAME, setting.Key);
                        element.SetAttribute(KEY_TYPE, TypeName(setting.Value));
                        baseElement.AppendChild(element);
                    }
                }

                // The data folder is created if it is absent, and the whole file is then replaced.
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(FilePath, XmlUtil.XmlDocumentToString(document), Encoding.UTF8);
            }
            catch (Exception e)
            {
                PLog.Exception(TAG, "Failed to save settings", e, "Save");
            }
        }

        /// <summary>
        /// A missing file leaves every setting at its default; an unreadable one is logged and
        /// ignored.
        /// </summary>
        private void Load()
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    return;
                }

                XmlDocument document = new XmlDocument();
                // With no resolver set, external DTDs or entities referenced by the file are not
                // fetched.
                document.XmlResolver = null;
                document.LoadXml(File.ReadAllText(FilePath, Encoding.UTF8));

                lock (settingsLock)
                {
                    // GetElementsByTagName searches all descendants, so a setting element is read
                    // wherever it sits under the root.
                    foreach (XmlElement element in document.DocumentElement.GetElementsByTagName(KEY_SETTING))
                    {
                        var key = element.GetAttribute(KEY_NAME);
                        var value = FromText(element.GetAttribute(KEY_TYPE), element.InnerText);
                        // Entries with no key, or whose text fails to parse for their type, are
                        // skipped and leave that key at its default. A later duplicate of a key
                        // overwrites an earlier one.
                        if (!string.IsNullOrEmpty(key) && value != null)
                        {
                            settings[key] = value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                PLog.Exception(TAG, "Failed to load settings", e, "Load");
            }
        }

        private static string TypeName(object value)
        {
            if (value is bool)
            {
                return TYPE_BOOL;
            }
            // Null is neither bool nor int, so it is labelled TYPE_STRING.
            return value is int ? TYPE_INT : TYPE_STRING;
        }

        private static string ToText(object value)
        {
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            // The invariant culture writes the int the same way on every device, and a null string
            // gives null text.
            return value is int ? ((int)value).ToString(CultureInfo.InvariantCulture) : (string)value;
        }

        private static object FromText(string type, string text)
        {
            switch (type)
            {
                case TYPE_BOOL:
                    bool boolValue;
                    // When ParseBool reports failure, null is returned, and Load then skips the
                    // entry.
                    return ParseUtil.ParseBool(text, false, out boolValue) ? (object)boolValue : null;
                case TYPE_INT:
                    int intValue;
                    return ParseUtil.ParseInt(text, 0, out intValue) ? (object)intValue : null;
                default:
                    // Strings come back as the element's raw inner text.
                    return text;
            }
        }

        #endregion

        /// <summary>
        /// One "key = value" line per setting that was set, sorted by key, for support requests.
        /// Example: "settings_settings_allow_borrow = false".
        /// </summary>
        public string ToLog()
        {
            var stringBuilder = new StringBuilder();
            lock (settingsLock)
            {
                // Ordinal sorting gives the same order on every device, whatever its culture.
                foreach (var setting in settings.OrderBy(s => s.Key, StringComparer.Ordinal))
                {
                    // The parental lock code is a secret, so only whether it is set is shown.
                    var text = setting.Key == "settings_settings_parental_lock"
                        ? (string.IsNullOrEmpty(setting.Value as string) ? "(not set)" : "***")
                        : ToText(setting.Value);
                    stringBuilder.AppendLine(setting.Key + " = " + text);
                }
            }
            return stringBuilder.ToString();
        }
    }
}
