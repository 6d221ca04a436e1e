/*
 * Builds an account record from an XML node and answers lookups on it. ParseFromXmlNode is the
 * only code that fills the fields, since every property exposes just a getter. It reads optional
 * child elements and copies each contact through WapitiContact.parseFromXmlNode. It also collects
 * named data entries into a dictionary, which GetData and Locale later read from. ContactList and
 * Data hand out the live collections, so callers that change them change the account.
 */
using System.Collections.Generic;
using JalvaNor.Penguin.Source.Model;
using System.Xml;

namespace JalvaNor.Penguin.Model.Wapiti
{
    /// <summary>
    /// A connect account is an account for connect like facebook/google.
    /// </summary>
    public class WapitiAccount
    {
        public const string TYPE_PROPRIETARY = "proprietary";

        public const string TYPE_FACEBOOK = "facebook";

        public const string TYPE_GOOGLE = "google";

        public const string TYPE_SELMEREX = "selmerex";

        public const string KEY_SELMEREX_DATA_NICKNAME = "nickname";

        public const string KEY_CONTACT_TYPE_EMAIL = "email";

        public const string KEY_DATA_LOCALE = "locale";

        private string key;

        private string type;

        private string external;

        private string username;

        private bool enabled;

        private string lastAuthenticated;

        private PenguinLocale locale;

        private List<WapitiContact> contactList = new List<WapitiContact>();

        private Dictionary<string, string> data = new Dictionary<string, string>();

        /// <summary>
        /// Returns null when the node has no key child. Every other child is optional and leaves
        /// its field at the default (null, or false for enabled) when absent.
        /// </summary>
        public static WapitiAccount ParseFromXmlNode(XmlNode node)
        {
            // Get the child nodes
            var key = node["key"];
            var type = node["type"];
            var external = node["external"];
            var username = node["username"];
            var enabled = node["enabled"];
            // The authentication time comes from the stamp element nested inside authenticated.
            // The null-conditional index yields null instead of throwing when authenticated is
            // missing.
            var authenticated = node["authenticated"]?["stamp"];
            var contactList = node["contact-list"];
            var dataList = node["data-list"];

            if (key == null)
            {
                return null;
            }

            var account = new WapitiAccount();
            account.key = key.InnerText;

            if (type != null)
            {
                account.type = type.InnerText;
            }

            if (external != null)
            {
                account.external = external.InnerText;
            }

            if (username != null)
            {
                account.username = username.InnerText;
            }

            if (enabled != null)
            {
                // bool.Parse accepts only "true" or "false" in any letter case. Any other text
                // throws FormatException out of the whole parse.
                account.enabled = bool.Parse(enabled.InnerText);
            }

            if (authenticated != null)
            {
                account.lastAuthenticated = authenticated.InnerText;
            }

            if (contactList != null)
            {
                // Each child node is handed on whatever its node type, and whatever the contact
                // parser returns is added to the list.
                foreach (XmlNode childNode in contactList.ChildNodes)
                {
                    account.contactList.Add(WapitiContact.parseFromXmlNode(childNode));
                }
            }

            if (dataList != null)
            {
                foreach (XmlNode childNode in dataList.ChildNodes)
                {
                    var keyAttribute = childNode.Attributes["name"];

                    // Entries with an empty name or empty text are skipped. A repeated name makes
                    // Dictionary.Add throw ArgumentException, which aborts the whole parse.
                    if (null != keyAttribute
                        && keyAttribute.Value.Length > 0
                        && childNode.InnerText.Length > 0)
                    {
                        account.data.Add(keyAttribute.Value, childNode.InnerText);
                    }
                }
            }

            return account;
        }

        /// <summary>
        /// Gets the contact object for the type.
        /// </summary>
        /// <returns>The contact.</returns>
        /// <param name="type">Type, like email.</param>
        public WapitiContact GetContact(string type)
        {
            // Returns the first contact whose Type matches exactly (ordinal, case-sensitive), or
            // null if none does.
            foreach (var contact in contactList)
            {
                if (contact.Type == type)
                {
                    return contact;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the data for a specific key.
        /// </summary>
        /// <returns>The data, or null.</returns>
        /// <param name="dataKey">Data key.</param>
        public string GetData(string dataKey)
        {
            // Keys compare case-sensitively. A null dataKey makes ContainsKey throw
            // ArgumentNullException.
            if (!data.ContainsKey(dataKey))
            {
                return null;
            }

            return data[dataKey];
        }

        public string Key
        {
            get { return key; }
        }

        public string Type
        {
            get { return type; }
        }

        public string External
        {
            get { return external; }
        }

        public string Username
        {
            get { return username; }
        }

        public PenguinLocale Locale
        {
            get
            {
                // The locale is parsed again from the data entry on each read, so edits made
                // through Data show up here. Returns null when there is no locale entry.
                if (data.ContainsKey(KEY_DATA_LOCALE))
                {
                    return PenguinLocale.Parse(data[KEY_DATA_LOCALE]);
                }

                return null;
            }
        }

        public bool Enabled
        {
            get { return enabled; }
        }

        public string LastAuthenticated
        {
            get { return lastAuthenticated; }
        }

        public List<WapitiContact> ContactList
        {
            get { return contactList; }
        }

        public Dictionary<string, string> Data
        {
            get { return data; }
        }
    }
}
