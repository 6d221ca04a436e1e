/*
 * Parses a user element into a key, enabled and authentication flags, an access token, linked
 * accounts and a name/value data map. It keeps the original node so ToXmlElement can copy it into
 * another document. Parsing returns null instead of throwing when the user element or its key is
 * missing. Locale and display name are derived on each read, and the setters change fields without
 * touching the stored node that ToXmlElement copies.
 */
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Source.Model;

namespace JalvaNor.Penguin.Model.Wapiti
{
	public class WapitiUser
	{
        private const string KEY_DATA_LOCALE = "locale";
        private const string KEY_DATA_FIRSTNAME = "firstname";

        private string key;
        private bool enabled;
        private bool authenticated;
        private string lastAuthenticated;
        private string token;
        private List<WapitiAccount> accountList = new List<WapitiAccount>();
        private Dictionary<string, string> data = new Dictionary<string, string>();
        /// <summary>
        /// The parsed user node itself, owned by the document built in ParseFromXml; ToXmlElement
        /// imports its children from here.
        /// </summary>
        private XmlNode xmlRootNode;

        public static WapitiUser ParseFromXml(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);

            // The user element must be a direct child of the root, found by name. A missing root
            // or user element makes ParseFromXmlNode return null.
            return ParseFromXmlNode(xmlDoc.DocumentElement?["user"]);
        }

        private static WapitiUser ParseFromXmlNode(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }

            XmlElement keyElement = node["key"];
            XmlElement enabledElement = node["enabled"];
            XmlElement authenticatedElement = node["authenticated"];
            XmlElement accountListElement = node["account-list"];
            XmlElement dataListElement = node["data-list"];

            // A user without a key element is treated as absent, even when other elements are
            // present.
            if (keyElement == null)
            {
                return null;
            }

            WapitiUser ret = new WapitiUser();
            ret.key = keyElement.InnerText;

            if (enabledElement != null)
            {
                // bool.Parse accepts "true" or "false" in any letter case, with surrounding
                // whitespace allowed.
                ret.enabled = bool.Parse(enabledElement.InnerText);
            }

            if (authenticatedElement != null)
            {
                if (authenticatedElement["state"] != null)
                {
                    // Only the exact text "authenticated" sets the flag; any other state leaves it
                    // false.
                    ret.authenticated = "authenticated".Equals(authenticatedElement["state"].InnerText);
                }
                if (authenticatedElement["access"] != null)
                {
                    ret.token = authenticatedElement["access"].InnerText;
                }
                if (authenticatedElement["stamp"] != null)
                {
                    ret.lastAuthenticated = authenticatedElement["stamp"].InnerText;
                }
            }

            if (accountListElement != null)
            {
                foreach (XmlNode childNode in accountListElement.ChildNodes)
                {
                    ret.accountList.Add(WapitiAccount.ParseFromXmlNode(childNode));
                }
            }
            if (dataListElement != null)
            {
                foreach (XmlNode dataElement in dataListElement.ChildNodes)
                {
                    XmlAttribute nameAttribute = dataElement.Attributes?["name"];
                    // Entries with no name attribute, an empty name or empty text are not stored.
                    if (nameAttribute != null && nameAttribute.Value.Length > 0 && dataElement.InnerText.Length > 0)
                    {
                        ret.data.Add(nameAttribute.Value, dataElement.InnerText);
                    }
                }
            }

            ret.xmlRootNode = node;
            return ret;
        }

        /// <summary>
        /// The first account whose Type equals type exactly; null when none.
        /// </summary>
        public WapitiAccount GetAccount(string type)
        {
            foreach (WapitiAccount account in accountList)
            {
                if (account.Type == type)
                {
                    return account;
                }
            }
            return null;
        }

        public void GetDisplayNameAndEmail(out string display, out string email)
        {
            WapitiAccount account = null;
            display = null;
            email = null;

            // Accounts are tried in a fixed order: proprietary, selmerex, facebook, google, then the
            // first account. Facebook and google match but set no display name; they only choose
            // the source for the email.
            if ((account = GetAccount("proprietary")) != null)
            {
                display = account?.Username;
            }
            else if ((account = GetAccount("selmerex")) != null)
            {
                display = account?.Data?["nickname"];
            }
            else if ((account = GetAccount("facebook")) != null)
            {
            }
            else if ((account = GetAccount("google")) != null)
            {
            }
            else if (accountList.Count > 0)
            {
                account = accountList[0];
            }

            // With no accounts both outputs stay null. Otherwise the email comes from the chosen
            // account's email contact, or is null when it has none.
            email = account?.GetContact("email")?.Value;
        }

        /// <summary>
        /// ImportNode with deep set copies each child, with its subtree, into xmlDoc, since nodes
        /// cannot be appended across documents. Without a stored node the new element is empty.
        /// </summary>
        public XmlElement ToXmlElement(XmlDocument xmlDoc, string name)
        {
            XmlElement element = xmlDoc.CreateElement(name);

            if (xmlRootNode != null)
            {
                foreach (XmlNode childNode in xmlRootNode.ChildNodes)
                {
                    XmlNode importedNode = xmlDoc.ImportNode(childNode, true);
                    element.AppendChild(importedNode);
                }
            }
            return element;
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Token
        {
            get { return token; }
            set { token = value; }
        }

        public bool Authenticated
        {
            get { return authenticated; }
            set { authenticated = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
           
        /// <summary>
        /// Tries the locale data entry first if it parses to non-null, then the proprietary
        /// account's locale, and finally AppConstants.LOCALE_DEFAULT.
        /// </summary>
        public PenguinLocale Locale
        {
            get 
            {
                PenguinLocale locale = null;
                if (data != null && data.ContainsKey(KEY_DATA_LOCALE))
                {
                    locale = PenguinLocale.Parse(data[KEY_DATA_LOCALE]);
                }

                if (locale == null)
                {
                    WapitiAccount account = GetAccount("proprietary");
                    if (account?.Locale != null)
                        locale = account.Locale;
                }

                if (locale != null) return locale;

                return AppConstants.LOCALE_DEFAULT;
            }

        }

        /// <summary>
        /// Empty string, not null, when firstname is absent; because empty data values are never
        /// stored, an empty firstname also lands here.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!data.ContainsKey(KEY_DATA_FIRSTNAME))
                {
                    return "";
                }
                return data[KEY_DATA_FIRSTNAME];
            }
        }

        public bool IsDefaultUser
        {
            // Return true of the 2d21b220-543b-11df-8afd-0026551e65fa guid equals the User key
            get { return "2d21b220-543b-11df-8afd-0026551e65fa".Equals(key); }
        }

        /// <summary>
        /// Returns the live list, so additions by callers affect GetAccount and
        /// GetDisplayNameAndEmail.
        /// </summary>
        public List<WapitiAccount> Accounts
        {
            get { return accountList; }
        }
	}
}
