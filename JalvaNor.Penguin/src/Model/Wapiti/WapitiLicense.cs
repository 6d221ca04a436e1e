/*
 * Parses a license element into its id, key, revision, product and license-group reference lists,
 * and two name-to-text dictionaries for meta and constraint properties. Nothing else is parsed up
 * front: validity, end dates, the RFID and subscription flags and the license and store types are
 * computed from those dictionaries on every call. Validity combines the valid_from/valid_until
 * window, a valid_for duration counted from the activation time and the token's own end date.
 * GetMostValuedLicense ranks licenses by type, and Token and UserKey are filled in by callers
 * after parsing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Model.Wapiti
{
    public class WapitiLicense
    {
        private const string TAG = "WapitiLicense";

        private const string CONSTRAINT_VALID_FROM = "valid_from";
        private const string CONSTRAINT_VALID_UNTIL = "valid_until";
        private const string CONSTRAINT_VALID_FOR = "valid_for";
        private const string CONSTRAINT_SUBSCRIPTION_ONLY = "subscription_only";
        private const string CONSTRAINT_RFID_ONLY = "rfid_only";
        private const string META_LICENSE_TYPE = "license_type";
        private const string META_STORE_TYPE = "store_type";
        /// <summary>
        /// Public so WapitiActivationList can read organisation_type from token meta and compare it
        /// with the library value.
        /// </summary>
        public const string META_ORGANISATION_TYPE = "organisation_type";
        public const string META_ORGANISATION_ID = "organisation_id";
        public const string META_DESCRIPTION = "description";
        public const string ORGANISATION_TYPE_SCHOOL = "school";
        public const string ORGANISATION_TYPE_LIBRARY = "library";

        // Lists & Dictionaries
        private readonly List<string> productRefList = new List<string>();
        private readonly List<string> licenseGroupRefList = new List<string>();
        private readonly Dictionary<string, string> meta = new Dictionary<string, string>();
        private readonly Dictionary<string, string> constraints = new Dictionary<string, string>();

        // Values
        private string id;
        private string key;
        private int revision;
        private WapitiToken token;
        private string userKey;

        public static WapitiLicense ParseFromXmlNode(XmlNode node)
        {
            WapitiLicense license = new WapitiLicense();
            // The id comes from the element's attribute and is what activations match through
            // their license reference.
            license.id = XmlUtil.GetStringAttribute(node, "id");

            license.key = node["key"]?.InnerText;

            string revisionElement = node["revision"]?.InnerText;
            if (String.IsNullOrEmpty(revisionElement))
            {
                PLog.Error(TAG, "Element 'revision' doesn't exist or is empty.", "ParseFromXmlNode");
            }
            else
            {
                // A missing or unparseable revision is only logged; the revision stays 0.
                if (!Int32.TryParse(revisionElement, out license.revision))
                {
                    PLog.Error(TAG, $"Failed to parse revision value '{revisionElement}' to integer.", "ParseFromXmlNode");
                }
            }
            
            // List of productIds the license applies to
            XmlNode licenseGroupNode = node["product-ref-list"];
            if (licenseGroupNode != null)
            {
                foreach (XmlNode licenseProperty in licenseGroupNode.ChildNodes)
                {
                    // Only product-ref children count; other nodes such as whitespace or comments
                    // are skipped, and refs for which GetStringAttribute returns null are dropped.
                    if (licenseProperty.LocalName != "product-ref")
                    {
                        continue;
                    }

                    string propertyValue = XmlUtil.GetStringAttribute(licenseProperty, "ref");
                    if (propertyValue != null)
                    {
                        license.productRefList.Add(propertyValue);
                    }
                }
            }

            // List of licenseGroup
            licenseGroupNode = node["license-group-ref-list"];
            if (licenseGroupNode != null)
            {
                foreach (XmlNode licenseProperty in licenseGroupNode.ChildNodes)
                {
                    // The license-group list is read the same way, reusing the group node
                    // variable.
                    if (licenseProperty.LocalName != "license-group-ref")
                    {
                        continue;
                    }

                    string propertyValue = XmlUtil.GetStringAttribute(licenseProperty, "ref");
                    if (propertyValue != null)
                    {
                        license.licenseGroupRefList.Add(propertyValue);
                    }
                }
            }

            // List of meta objects
            XmlNode metaGroupNode = node["meta"];
            if (metaGroupNode != null)
            {
                foreach (XmlNode metaProperty in metaGroupNode.ChildNodes)
                {
                    if (metaProperty.LocalName != "meta-property")
                    {
                        continue;
                    }

                    string key = XmlUtil.GetStringAttribute(metaProperty, "name");
                    if (key != null)
                    {
                        // Duplicate names keep the first value; later ones are logged and ignored.
                        if (license.meta.ContainsKey(key))
                        {
                            PLog.Warning(TAG, $"Duplicate meta key '{key}'", "ParseFromXmlNode");
                            continue;
                        }
                        // Values are stored as raw text; conversion into dates, ints or bools
                        // happens in the getters each time they are read.
                        license.meta.Add(key, metaProperty.InnerText);
                    }
                }
            }

            // List of constraint objects
            XmlNode constraintsGroupNode = node["constraints"];
            if (constraintsGroupNode != null)
            {
                foreach (XmlNode constraintProperty in constraintsGroupNode.ChildNodes)
                {
                    if (constraintProperty.LocalName != "constraints-property")
                    {
                        continue;
                    }

                    string constraintName = XmlUtil.GetStringAttribute(constraintProperty, "name");
                    if (constraintName != null)
                    {
                        // Same first-wins rule as for meta properties.
                        if (license.constraints.ContainsKey(constraintName))
                        {
                            PLog.Warning(TAG, $"Duplicate constraint key '{constraintName}'", "ParseFromXmlNode");
                            continue;
                        }
                        license.constraints.Add(constraintName, constraintProperty.InnerText);
                    }
                }
            }

            return license;
        }

        /// <summary>
        /// Declaration order is not the ranking; GetMostValuedLicense defines it.
        /// </summary>
        public enum WapitiLicenseType
        {
            Purchased,
            Borrowed,
            Subscribed,
            Demo,
            Unknown
        }

        /// <summary>
        /// Falls back step by step: the description meta if present; otherwise a localised template
        /// for a school or library organisation with the organisation id, or a localised
        /// placeholder, as {0}; otherwise a localised unknown text. Example: organisation_type
        /// library and organisation_id 42 give the library template formatted with 42.
        /// </summary>
        public string GetSubscriptionDescription()
        {
            string description = GetMetaProperty(META_DESCRIPTION);

            if (description != null)
            {
                return description;
            }

            string organisationType = GetMetaProperty(META_ORGANISATION_TYPE);
            string organisationId = GetMetaProperty(META_ORGANISATION_ID);

            if (organisationId == null)
            {
                organisationId = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString("subscription.activation.no_description.no_id");
            }

            if (organisationType != null)
            {
                if (organisationType == ORGANISATION_TYPE_SCHOOL)
                {
                    return string.Format(Platypus.Localisation.LanguageManager.Instance.GetLocalisedString("subscription.activation.no_description.school"), organisationId);
                }

                if (organisationType == ORGANISATION_TYPE_LIBRARY)
                {
                    return string.Format(Platypus.Localisation.LanguageManager.Instance.GetLocalisedString("subscription.activation.no_description.bib"), organisationId);
                }
            }

            return Platypus.Localisation.LanguageManager.Instance.GetLocalisedString("subscription.activation.no_description.unknown");
        }

        /// <summary>
        /// True whenever the constraint exists, even if its text would not parse as a date.
        /// </summary>
        public bool HasValidUntilConstraint => GetConstraintProperty(CONSTRAINT_VALID_UNTIL) != null;


        private DateTime GetValidFrom()
        {
            // Get 'valid_from' constraint (if missing return DateTime.MinValue so everything is >= than that limit)
            string validFromAttr = GetConstraintProperty(CONSTRAINT_VALID_FROM);
            if (validFromAttr == null)
            {
                return DateTime.MinValue;
            }

            if (!ParseUtil.ParseDate(validFromAttr, out DateTime validFrom))
            {
                PLog.Error(TAG, $"Failed to parse '{validFromAttr}' to DateTime.", "GetValidFrom");
                // An unparseable start date becomes DateTime.MaxValue, so IsValid's validFrom <
                // Now check fails and the license is never valid.
                validFrom = DateTime.MaxValue;
            }
            return validFrom;
        }

        public DateTime GetValidUntil()
        {
            // Get 'valid_until' constraint (if missing return DateTime.MaxValue so everything is <= than that limit)
            string validUntilAttr = GetConstraintProperty(CONSTRAINT_VALID_UNTIL);
            if (validUntilAttr == null)
            {
                return DateTime.MaxValue;
            }

            if (!ParseUtil.ParseDate(validUntilAttr, out DateTime validUntil))
            {
                PLog.Error(TAG, $"Failed to parse '{validUntilAttr}' to DateTime.", "GetValidUntil");
                // An unparseable end date becomes DateTime.MinValue, so the license is never valid
                // and GetEffectiveEndDate returns MinValue.
                validUntil = DateTime.MinValue;
            }
            return validUntil;
        }

        /// <summary>
        /// valid_for is a count of seconds added to the activation time; example: 604800 on an
        /// activation at time T ends at T plus seven days. A missing constraint means no end, an
        /// unparseable one counts as 0 seconds and ends at the activation time itself, and
        /// AddSeconds throws ArgumentOutOfRangeException if the sum leaves DateTime's range.
        /// </summary>
        private DateTime GetValidForEndDate(DateTime activationDateTime)
        {
            string validForAttr = GetConstraintProperty(CONSTRAINT_VALID_FOR);
            if (validForAttr == null)
            {
                return DateTime.MaxValue;
            }

            if (!ParseUtil.ParseInt(validForAttr, 0, out int validFor))
            {
                PLog.Error(TAG, $"Failed to parse '{validForAttr}' to int.", "GetValidForEndDate");
                validFor = 0;
            }
            return activationDateTime.AddSeconds(validFor);
        }

        /// <summary>
        /// The effective end is the earliest of valid_until, the valid_for end and, when a token is
        /// given, the token's LicenseValidUntil; valid_from plays no part. Example: valid_until 30
        /// days ahead, valid_for 7 days from an activation today and a token ending in 10 days give
        /// the activation plus 7 days. With no constraints and no token it is DateTime.MaxValue.
        /// </summary>
        public DateTime GetEffectiveEndDate(DateTime activationDateTime, WapitiToken activationToken)
        {
            DateTime validUntil = GetValidUntil();
            DateTime validForEndDate = GetValidForEndDate(activationDateTime);
            if (validForEndDate < validUntil)
            {
                validUntil = validForEndDate;
            }

            if (activationToken != null)
            {
                DateTime licenseValidUntil = activationToken.LicenseValidUntil;
                if (licenseValidUntil < validUntil)
                {
                    validUntil = licenseValidUntil;
                }
            }

            return validUntil;
        }

        /// <summary>
        /// Checks only the valid_from/valid_until window, both bounds exclusive, against local
        /// DateTime.Now; with neither constraint present the bounds are MinValue and MaxValue and
        /// the license is valid.
        /// </summary>
        public bool IsValid()
        {
            DateTime validFrom = GetValidFrom();
            DateTime validUntil = GetValidUntil();
            return (validFrom < DateTime.Now && DateTime.Now < validUntil);
        }

        /// <summary>
        /// Adds the activation checks to the window: the valid_for end must not be before now, and
        /// a given token's LicenseValidUntil must be later than now. A null token skips the token
        /// check entirely.
        /// </summary>
        public bool IsValid(DateTime activationDateTime, WapitiToken activationToken)
        {
            if (!IsValid())
            {
                return false;
            }

            if (GetValidForEndDate(activationDateTime) < DateTime.Now)
            {
                return false;
            }

            if (activationToken != null)
            {
                if (DateTime.Now >= activationToken.LicenseValidUntil)
                {
                    return false;
                }
            }
            
            return true;
        }

        // Returns true if the license applies to the given product.
        public bool IsForProduct(string productId)
        {
            // Ordinal string comparison; the first match returns true.
            foreach (string refId in productRefList)
            {
                if (refId == productId)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsInLicenseGroup(string licenseGroupId)
        {
            return licenseGroupRefList.Contains(licenseGroupId);
        }

        /// <summary>
        /// Returns null for an absent name; a null name makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public string GetMetaProperty(string name)
        {
            if (meta.ContainsKey(name))
            {
                return meta[name];
            }

            return null;
        }

        private string GetConstraintProperty(string name)
        {
            if (constraints.ContainsKey(name))
            {
                return constraints[name];
            }

            return null;
        }

        public bool IsSubscriptionOnly
        {
            get
            {
                // An absent constraint means false. On a parse failure the error is logged and the
                // value written by ParseUtil.ParseBool is still returned.
                string valueAttr = GetConstraintProperty(CONSTRAINT_SUBSCRIPTION_ONLY);
                if (valueAttr == null)
                {
                    return false;
                }

                if (!ParseUtil.ParseBool(valueAttr, true, out bool value))
                {
                    PLog.Error(TAG, $"Failed to parse '{valueAttr}' to bool.", "IsSubscriptionOnly");
                }
                return value;
            }
        }

        public bool IsRfidOnly
        {
            get
            {
                // The underscore spelling is checked first, so when both spellings exist the dash
                // one is ignored.
                string valueAttr = GetConstraintProperty(CONSTRAINT_RFID_ONLY);
                if (valueAttr == null)
                {
                    // Bugfix for dash instead of underscore
                    valueAttr = GetConstraintProperty("rfid-only");
                }

                if (valueAttr == null)
                {
                    return false;
                }

                if (!ParseUtil.ParseBool(valueAttr, true, out bool value))
                {
                    PLog.Error(TAG, $"Failed to parse '{valueAttr}' to bool.", "IsRfidOnly");
                }
                return value;
            }
        }

        public string Id => id;

        public string Key => key;

        public int Revision => revision;

        public List<string> ProductRefList => productRefList;

        public List<string> LicenseGroupRefList => licenseGroupRefList;

        public WapitiToken Token
        {
            get => token;
            set => token = value;
        }

        public string UserKey
        {
            get => userKey;
            set => userKey = value;
        }

        public WapitiLicenseType Type
        {
            get
            {
                // Enum.TryParse ignores case here, so purchased and PURCHASED both map to
                // Purchased, and a missing meta value or text naming no member gives Unknown. It
                // also accepts numeric text, so 1 maps to Borrowed by declaration order.
                if (!Enum.TryParse(GetMetaProperty(META_LICENSE_TYPE), true, out WapitiLicenseType result))
                {
                    return WapitiLicenseType.Unknown;
                }

                return result;
            }
        }

        public enum WapitiStoreType
        {
            Apple,
            Google,
            Evrovo,
            Unknown
        }

        public WapitiStoreType StoreType
        {
            get
            {
                // Same parsing as Type, applied to the store_type meta value.
                if (!Enum.TryParse(GetMetaProperty(META_STORE_TYPE), true, out WapitiStoreType result))
                {
                    return WapitiStoreType.Unknown;
                }

                return result;
            }
        }

        /// <summary>
        /// Determines which of 2 given licenses is the most valued. The most valued is: Purchased > Subscribed > Borrowed > Demo.
        /// </summary>
        /// <param name="lic1">The license to compare with.</param>
        /// <param name="lic2">The license to compare with.</param>
        /// <returns>The license with the most valued type.</returns>
        public static WapitiLicense GetMostValuedLicense(WapitiLicense lic1, WapitiLicense lic2)
        {
            // Nulls first: a null lic1 returns lic2, which is null when both are, and a null lic2
            // returns lic1. Each rank is then checked for lic1 before lic2, so equal ranks return
            // lic1, except two Unknown licenses, which fall through to lic2. Unknown ranks below
            // Demo: Demo against Unknown returns the Demo license in either order.
            if (lic1 == null)
            {
                return lic2;
            }

            if (lic2 == null)
            {
                return lic1;
            }

            if (lic1.Type == WapitiLicenseType.Purchased)
            {
                return lic1;
            }

            if (lic2.Type == WapitiLicenseType.Purchased)
            {
                return lic2;
            }

            if (lic1.Type == WapitiLicenseType.Subscribed)
            {
                return lic1;
            }

            if (lic2.Type == WapitiLicenseType.Subscribed)
            {
                return lic2;
            }

            if (lic1.Type == WapitiLicenseType.Borrowed)
            {
                return lic1;
            }

            if (lic2.Type == WapitiLicenseType.Borrowed)
            {
                return lic2;
            }

            if (lic1.Type == WapitiLicenseType.Demo)
            {
                return lic1;
            }

            return lic2;
        }
    }
}
