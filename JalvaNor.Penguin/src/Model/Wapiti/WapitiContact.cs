/*
 * Holds one contact entry (type, value and a verified flag) read from child elements of an XML
 * node; an absent element leaves its field null or false.
 */
using UnityEngine;
using System.Xml;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Model.Wapiti
{
    public class WapitiContact
    {
        public const string TYPE_EMAIL = "email";
        // Variables
        private string type;
        private string value;
        private bool verified;

        public WapitiContact()
        {
        }

        public static WapitiContact parseFromXmlNode(XmlNode node)
        {
            XmlElement type = node["type"];
            XmlElement value = node["value"];
            XmlElement verified = node["verified"];
            WapitiContact contact = new WapitiContact();
            if (type != null)
            {
                contact.type = type.InnerText;
            }
            if (value != null)
            {
                contact.value = value.InnerText;
            }
            if (verified != null)
            {
                // bool.Parse accepts only true or false, ignoring case and surrounding whitespace;
                // any other text, such as 1, throws a FormatException that is not caught here.
                contact.verified = bool.Parse(verified.InnerText);
            }

            return contact;
        }


        public string Type
        {
            get => type;
            set => type = value;
        }

        public string Value
        {
            get => value;
            set => this.value = value;
        }

        public bool Verified
        {
            get => verified;
            set => verified = value;
        }
    }
}
