using System;
using System.Xml;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Model.Wapiti
{
    /// <summary>
    /// Represents an &lt;activation> element in the activation list.
    /// </summary>
    public class WapitiActivation
    {
        private const string TAG = "WapitiActivation";

        // Attributes
        private DateTime timestamp;
        private bool current;

        // Variables
        private string installationKey;
        private string licenseRef;
        private string productRef;
        private string userRef;
        private string userKey;
        private string tokenRef;
        private WapitiLicense wapitiLicense;
        private WapitiProduct wapitiProduct;
        private WapitiToken wapitiToken;

        /// <summary>
        /// Parse failures in 'current' or 'timestamp' are logged, not thrown, so the activation
        /// still comes back with the field left at its default (false, or DateTime's default
        /// value).
        /// </summary>
        public static WapitiActivation ParseFromXmlNode(XmlNode node)
        {
            WapitiActivation activation = new WapitiActivation();

            // Attributes
            string currentAttr = node["current"]?.InnerText;
            if (String.IsNullOrEmpty(currentAttr))
            {
                PLog.Error(TAG, "Element 'current' doesn't exist or is empty.", "ParseFromXmlNode");
            }
            else
            {
                if (!ParseUtil.ParseBool(currentAttr, false, out activation.current))
                {
                    PLog.Error(TAG, $"Failed to parse '{currentAttr}' to bool.", "ParseFromXmlNode");
                }
            }

            string timestampAttr = node["timestamp"]?.InnerText;
            if (String.IsNullOrEmpty(timestampAttr))
            {
                PLog.Error(TAG, "Element 'timestamp' is doesn't exist or is empty.", "ParseFromXmlNode");
            }
            else
            {
                if (!ParseUtil.ParseDate(timestampAttr, out activation.timestamp))
                {
                    PLog.Error(TAG, $"Failed to parse timestamp value '{timestampAttr}' to DateTime.", "ParseFromXmlNode");
                }
            }

            // Values
            activation.installationKey = node["installation-key"]?.InnerText;
            // Each reference is read from the element's 'ref' attribute; a missing element leaves
            // the reference null, and the matching lookup in the list then stays null too.
            activation.licenseRef = node["license-ref"] == null ? null : XmlUtil.GetStringAttribute(node["license-ref"], "ref");
            activation.productRef = node["product-ref"] == null ? null : XmlUtil.GetStringAttribute(node["product-ref"], "ref");
            activation.userRef = node["user-ref"] == null ? null : XmlUtil.GetStringAttribute(node["user-ref"], "ref");
            activation.tokenRef = node["token-ref"] == null ? null : XmlUtil.GetStringAttribute(node["token-ref"], "ref");

            return activation;
        }

        /// <summary>
        /// Returns the activation that has the license type that is considered the most valued.
        /// If noRfidOnly is true, if both activations are for a RFID license, or one of them is a RFID license while the other one is not, null will be returned. Similarly for noSubscriptionOnly.
        /// If mustBeValid is true, if both activations are invalid, null will be returned.
        /// If latestProductVersionOnly is true, the activation with the higher product version is returned. If the product versions are equal, the other checks continue.
        /// If the activation passed in for act1 is null, and noRfidOnly, noSubscriptionOnly and mustBeValid checks pass the activation passed in for act2 is returned.
        /// If the activation passed in for act2 is null, and noRfidOnly, noSubscriptionOnly and mustBeValid checks pass the activation passed in for act1 is returned.
        /// If both activations could not be checked, as both exceptions from noRfidOnly, noSubscriptionOnly and mustBeValid matched, null is returned.
        /// </summary>
        /// <returns>The <see cref="WapitiActivation"/> with the most valued license type.</returns>
        public static WapitiActivation GetMostValuedActivation(WapitiActivation act1, WapitiActivation act2, bool noRfidOnly = true, bool noSubscriptionOnly = true, bool mustBeValid = true, bool latestProductVersionOnly = false)
        {
            // The current flag is checked before anything else, so a non-current activation loses
            // to a current one even if its licence is valid and of a higher type.
            if (act1 == null && act2 == null)
            {
                return null;
            }

            // With only one activation present it must pass every filter by itself; otherwise null
            // is returned, not the lone activation.
            if (act1 == null)
            {
                if (!ValidateActivation(act2, noRfidOnly, noSubscriptionOnly, mustBeValid))
                {
                    return null;
                }
                return act2;
            }

            if (act2 == null)
            {
                if (!ValidateActivation(act1, noRfidOnly, noSubscriptionOnly, mustBeValid))
                {
                    return null;
                }
                return act1;
            }

            // Past this point both activations are non-null and current, and License is used
            // without a null check, so both must have had a licence resolved.
            if (!act1.Current && !act2.Current)
            {
                return null;
            }

            if (act1.Current && !act2.Current)
            {
                return act1;
            }

            if (!act1.Current && act2.Current)
            {
                return act2;
            }

            // Validity is worked out once here because it is needed both by the mustBeValid filter
            // and by the fallback preference further down.
            bool act1IsValid = act1.IsValid();
            bool act2IsValid = act2.IsValid();

            // The order of these filters sets the priority: RFID-only status decides before
            // subscription-only status, and that decides before validity. An RFID-only valid
            // activation loses to a non-RFID expired one.
            if (noRfidOnly)
            {
                if (act1.License.IsRfidOnly && act2.License.IsRfidOnly)
                {
                    // Both activations are RFID only, nothing will have changed, don't bother storing activation
                    return null;
                }
                if (!act1.License.IsRfidOnly && act2.License.IsRfidOnly)
                {
                    return act1;
                }
                if (act1.License.IsRfidOnly && !act2.License.IsRfidOnly)
                {
                    return act2;
                }
            }

            if (noSubscriptionOnly)
            {
                if (act1.License.IsSubscriptionOnly && act2.License.IsSubscriptionOnly)
                {
                    // Both activations are subscription only, nothing will have changed, don't bother storing activation
                    return null;
                }
                if (!act1.License.IsSubscriptionOnly && act2.License.IsSubscriptionOnly)
                {
                    return act1;
                }
                if (act1.License.IsSubscriptionOnly && !act2.License.IsSubscriptionOnly)
                {
                    return act2;
                }
            }

            if (mustBeValid)
            {
                if (!act1IsValid && !act2IsValid)
                {
                    return null;
                }
                if (act1IsValid && !act2IsValid)
                {
                    return act1;
                }
                if (!act1IsValid && act2IsValid)
                {
                    return act2;
                }
            }
            
            // Activations are equal, if both are valid use latestProductVersionOnly to decide
            if (latestProductVersionOnly)
            {
                // Product must be non-null on both activations here; only a strictly higher
                // version wins, and equal versions fall through to the later checks.
                if (act1.Product.Version > act2.Product.Version)
                {
                    return act1;
                }
                if (act1.Product.Version < act2.Product.Version)
                {
                    return act2;
                }
            }

            // Activations are equal, or both are expired, prefer valid licenses
            if (act1IsValid && !act2IsValid)
            {
                return act1;
            }

            if (!act1IsValid && act2IsValid)
            {
                return act2;
            }

            // Both activations fulfill the filter criteria, look for the most valued license

            if (WapitiLicense.GetMostValuedLicense(act1.License, act2.License) == act1.License)
            {
                return act1;
            }

            return act2;
        }

        /// <summary>
        /// This mirrors the filters in GetMostValuedActivation for the case where only one
        /// activation is present, so both paths reject the same cases.
        /// </summary>
        private static bool ValidateActivation(WapitiActivation act, bool noRfidOnly = true, bool noSubscriptionOnly = true, bool mustBeValid = true)
        {
            if (act == null || !act.Current)
            {
                return false;
            }
            
            if (noRfidOnly && act.License.IsRfidOnly)
            {
                return false;
            }

            if (noSubscriptionOnly && act.License.IsSubscriptionOnly)
            {
                return false;
            }

            if (mustBeValid && !act.IsValid())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A non-current activation is never valid, whatever its licence dates say; the timestamp
        /// and token also limit the licence's own window.
        /// </summary>
        public bool IsValid()
        {
            if (!current)
            {
                return false;
            }

            return License.IsValid(timestamp, wapitiToken);
        }

        /// <summary>
        /// Throws if License was never resolved, because it is dereferenced here without a null
        /// check.
        /// </summary>
        public DateTime GetEffectiveEndDate()
        {
            return License.GetEffectiveEndDate(timestamp, wapitiToken);
        }

        public DateTime Timestamp => timestamp;

        public bool Current => current;

        public string InstallationKey => installationKey;

        public string LicenseRef => licenseRef;

        public WapitiLicense License
        {
            get => wapitiLicense;
            set => wapitiLicense = value;
        }

        public string ProductRef => productRef;

        public WapitiProduct Product
        {
            get => wapitiProduct;
            set => wapitiProduct = value;
        }

        public string UserRef => userRef;

        public string UserKey
        {
            get => userKey;
            set => userKey = value;
        }

        public string TokenRef => tokenRef;

        public WapitiToken Token
        {
            get => wapitiToken;
            set => wapitiToken = value;
        }
    }
}
