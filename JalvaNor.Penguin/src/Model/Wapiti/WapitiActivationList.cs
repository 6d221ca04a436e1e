/*
 * Parses a namespaced activation-list XML string into four lists (activations, licenses, products,
 * tokens), then links every activation to its license, product and token by matching its reference
 * strings to their ids, and to its user key through the user-list. The linking loop runs only
 * after all four lists are filled, because each link is a scan of those lists. Every query method
 * walks the activations in XML order and reads these links, so an activation whose reference
 * matched nothing carries a null there. Id and key lookups return the first match, so with
 * duplicate ids the earlier entry wins.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Model.Wapiti
{
    /// <summary>
    /// Represents a parsed activation list with its licenses, products and tokens.
    /// </summary>
    public class WapitiActivationList
    {
        // Lists
        private readonly List<WapitiActivation> activationList = new List<WapitiActivation>();
        /// <summary>
        /// Licenses, products and tokens are shared instances: every activation that refers to the
        /// same id receives the same object from the lookups below.
        /// </summary>
        private readonly List<WapitiLicense> licenseList = new List<WapitiLicense>();
        private readonly List<WapitiProduct> productList = new List<WapitiProduct>();
        private readonly List<WapitiToken> tokenList = new List<WapitiToken>();

        public static WapitiActivationList ParseFromXml(string xml)
        {
            // Load xml document
            XmlDocument xmlDocument = new XmlDocument();
            // LoadXml throws an XmlException on malformed input; nothing here catches it, so no
            // partial list is returned.
            xmlDocument.LoadXml(xml);
            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDocument.NameTable);
            // XPath steps without a prefix only match elements in no namespace, so the root's
            // namespace is bound to the prefix x for every query below; without it, a root in a
            // default namespace would match nothing.
            ns.AddNamespace("x", xmlDocument.DocumentElement.NamespaceURI);

            // Create object
            WapitiActivationList activationList = new WapitiActivationList();

            // Build activation list
            XmlNodeList activationListNodes = xmlDocument.SelectNodes("//x:activation-list/x:activation", ns);
            if (activationListNodes != null)
            {
                foreach (XmlNode node in activationListNodes)
                {
                    // Each activation keeps its references as plain strings until the linking loop
                    // below.
                    activationList.activationList.Add(WapitiActivation.ParseFromXmlNode(node));
                }
            }

            // Build license list
            XmlNodeList licenseListNodes = xmlDocument.SelectNodes("//x:license-list/x:license", ns);
            if (licenseListNodes != null)
            {
                foreach (XmlNode node in licenseListNodes)
                {
                    activationList.licenseList.Add(WapitiLicense.ParseFromXmlNode(node));
                }
            }

            // Build product list
            XmlNodeList productListNodes = xmlDocument.SelectNodes("//x:product-list/x:product", ns);
            if (productListNodes != null)
            {
                foreach (XmlNode node in productListNodes)
                {
                    activationList.productList.Add(WapitiProduct.ParseFromXmlNode(node));
                }
            }

            // Build token list
            XmlNodeList tokenListNodes = xmlDocument.SelectNodes("//x:token-list/x:token", ns);
            if (tokenListNodes != null)
            {
                foreach (XmlNode node in tokenListNodes)
                {
                    activationList.tokenList.Add(WapitiToken.ParseFromXmlNode(node));
                }
            }

            // Fill values on all activations
            foreach (WapitiActivation activation in activationList.activationList)
            {
                // Find UserKey
                string xpath = $"//x:user-list/x:user[@id='{activation.UserRef}']/x:key";
                // The user element is found by its id attribute equal to the activation's user
                // reference, and only the first matching key node is used.
                XmlNode userKeyNode = xmlDocument.SelectSingleNode(xpath, ns);
                if (userKeyNode == null)
                {
                    // A missing user is only logged; UserKey stays null and the license, product
                    // and token are still linked.
                    PLog.Error($"[WapitiActivationList] ParseFromXml - No user found for ref '{activation.UserRef}'");
                }
                else
                {
                    activation.UserKey = userKeyNode.InnerText;
                }

                // Set license info
                activation.License = activationList.GetLicenseById(activation.LicenseRef);

                // Set product info
                activation.Product = activationList.GetProductById(activation.ProductRef);

                // Set token info
                activation.Token = activationList.GetTokenById(activation.TokenRef);
            }

            return activationList;
        }

        /// <summary>
        /// Null-tolerant pick between two activations by license rank, comparing
        /// GetMostValuedLicense's result by reference with act1's license. With act1 null the
        /// ranking returns act2's license, so act2 is returned; with equal ranks of Purchased,
        /// Subscribed, Borrowed or Demo it returns lic1 and act1 wins, while two Unknown licenses
        /// yield act2.
        /// </summary>
        public static WapitiActivation GetActivationWithMostValuedLicenseType(WapitiActivation act1, WapitiActivation act2)
        {
            if (WapitiLicense.GetMostValuedLicense(act1?.License, act2?.License) == act1?.License)
            {
                return act1;
            }

            return act2;
        }

        /// <summary>
        /// Returns the activation that has the license type that is considered the most valued.
        /// Only activations for the given product key will be checked, other ones are discarded.
        /// </summary>
        /// <returns>The <see cref="WapitiActivation"/> with the most valued license type.</returns>
        public WapitiActivation GetMostValuedValidActivation(string productKey, bool noRfidOnly = true, bool noSubscriptionOnly = true)
        {
            // An unknown product key ends the search at once with null, before any activation is
            // looked at.
            WapitiProduct product = GetProductByKey(productKey);
            if (product == null)
            {
                return null;
            }

            WapitiActivation bestActivation = null;

            // Candidates must be current, belong to the product's id and have a linked license;
            // the flags then drop RFID-only and subscription-only licenses, and only valid
            // activations are ranked.
            foreach (WapitiActivation activation in activationList)
            {
                // Check if activation is current, belongs to the productId and has valid license
                if (activation.Current && activation.ProductRef == product.Id && activation.License != null)
                {
                    // Check for ignored values
                    if (noRfidOnly && activation.License.IsRfidOnly)
                    {
                        continue;
                    }

                    if (noSubscriptionOnly && activation.License.IsSubscriptionOnly)
                    {
                        continue;
                    }

                    // Check if license is valid
                    if (activation.IsValid())
                    {
                        // A purchased license is the most valued, no need to look further
                        if (activation.License.Type == WapitiLicense.WapitiLicenseType.Purchased)
                        {
                            // Purchased is the top rank in GetMostValuedLicense, so the first
                            // valid purchased activation in XML order is returned without ranking
                            // the rest.
                            return activation;
                        }

                        // The running best is passed first, so among equal ranks other than
                        // Unknown the earlier activation is kept; example: Subscribed then
                        // Subscribed keeps the first, Borrowed then Subscribed switches to the
                        // second.
                        bestActivation = GetActivationWithMostValuedLicenseType(bestActivation, activation);
                    }
                }
            }

            return bestActivation;
        }

        /// <summary>
        /// Folds all activations of the product key through GetMostValuedActivation with the
        /// candidate first and the running best second. While the best is null, a candidate only
        /// enters if it passes ValidateActivation (current plus the requested filters); after that
        /// candidates are compared pairwise, and where the comparison reaches the license ranking
        /// with equal ranks other than Unknown, the later candidate replaces the earlier one.
        /// </summary>
        public WapitiActivation GetMostValuedActivationByProductKey(string productKey, bool noRfidOnly, bool noSubscriptionOnly, bool mustBeValid)
        {
            WapitiActivation bestActivation = null;

            foreach (WapitiActivation activation in activationList)
            {
                // Skip activations for other products
                if (activation.Product.Key != productKey)
                {
                    continue;
                }

                bestActivation = WapitiActivation.GetMostValuedActivation(activation, bestActivation, noRfidOnly, noSubscriptionOnly, mustBeValid);
            }

            return bestActivation;
        }
        
        /// <summary>
        /// Same fold as GetMostValuedActivationByProductKey, but matched on the product's update
        /// key and with latestProductVersionOnly, so a higher product version can win after the
        /// RFID, subscription and validity filters and before the license rank. A null key is
        /// rejected before the loop.
        /// </summary>
        public WapitiActivation GetMostValuedActivationByUpdateKey(string updateKey, bool noRfidOnly, bool noSubscriptionOnly, bool mustBeValid, bool latestProductVersionOnly = false)
        {
            if (updateKey == null)
            {
                throw new ArgumentNullException(nameof(updateKey));
            }

            WapitiActivation bestActivation = null;

            foreach (WapitiActivation activation in activationList)
            {
                // Skip activations for other products
                if (activation.Product.UpdateKey != updateKey)
                {
                    continue;
                }

                bestActivation = WapitiActivation.GetMostValuedActivation(activation, bestActivation, noRfidOnly, noSubscriptionOnly, mustBeValid, latestProductVersionOnly);
            }

            return bestActivation;
        }

        /// <summary>
        /// Returns the first current, valid activation whose product has the given subscription
        /// type; a non-null organisationType must also equal the license's organisation_type meta
        /// value, while null accepts any.
        /// </summary>
        public WapitiActivation GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType type, string organisationType = null)
        {
            foreach (WapitiActivation activation in activationList)
            {
                // Check if activation is current, is a subscription, and has the right organisation type
                if (activation.Current && activation.Product.SubscriptionType == type)
                {
                    if (organisationType != null && activation.License.GetMetaProperty("organisation_type") != organisationType)
                    {
                        continue;
                    }

                    if (activation.IsValid())
                    {
                        return activation;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first current, valid activation whose token has type scl010 and a code equal
        /// to readerSerial. Each current activation without a token logs a warning and is skipped,
        /// so one call may log several times.
        /// </summary>
        public WapitiActivation GetValidRfidReaderActivation(string readerSerial)
        {
            foreach (WapitiActivation activation in activationList)
            {
                // Check if activation is current, token is an RFID reader, and checks for serial number
                if (activation.Current)
                {
                    if (activation.Token == null)
                    {
                        PLog.Warning("[WapitiActivationList] GetValidRfidReaderActivation - Activation token is null");
                    }
                    else
                    {
                        if (activation.Token.Type == "scl010" && activation.Token.Code == readerSerial && activation.IsValid())
                        {
                            return activation;
                        }
                    }
                    
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first current, valid activation with an rfid token for the product key.
        /// Before returning, the token and user key are written onto the license; because license
        /// objects are shared per id, every activation linked to that license sees these values
        /// afterwards.
        /// </summary>
        public WapitiActivation GetValidRfidActivation(string productKey)
        {
            foreach (WapitiActivation activation in activationList)
            {
                // Check if activation is current, token is an RFID, and the product matches
                if (activation.Current && activation.Token?.Type == "rfid" && activation.Product.Key == productKey && activation.IsValid())
                {
                    // Copy additional fields needed for the license
                    activation.License.Token = activation.Token;
                    activation.License.UserKey = activation.UserKey;
                    return activation;
                }
            }

            return null;
        }

        /// <summary>
        /// Same as GetValidRfidActivation but matched on the tag serial instead of the product key,
        /// and with a warning logged for each current activation that has no token.
        /// </summary>
        public WapitiActivation GetValidRfidTagActivation(string tagSerial)
        {
            foreach (WapitiActivation activation in activationList)
            {
                // Check if activation is current, token is an RFID, and checks for serial number
                if (activation.Current)
                {
                    if (activation.Token == null)
                    {
                        PLog.Warning("[WapitiActivationList] GetValidRfidTagActivation - Activation token is null");
                    }
                    else
                    {
                        if (activation.Token.Type == "rfid" && activation.Token.Code == tagSerial && activation.IsValid())
                        {
                            // Copy additional fields needed for the license
                            activation.License.Token = activation.Token;
                            activation.License.UserKey = activation.UserKey;
                            return activation;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts borrowed licenses whose token meta marks a library organisation; activations
        /// without a token never count. Current is only checked when onlyStillValid is set, through
        /// IsValid. Example: three such activations, one expired, give 3 by default and 2 with
        /// onlyStillValid.
        /// </summary>
        public int GetBorrowedCount(bool onlyStillValid = false)
        {
            int count = 0;
            foreach (WapitiActivation activation in activationList)
            {
                string organisation_type = activation.Token?.GetMetaProperty(WapitiLicense.META_ORGANISATION_TYPE);
                if (activation.License.Type == WapitiLicense.WapitiLicenseType.Borrowed && organisation_type == WapitiLicense.ORGANISATION_TYPE_LIBRARY)
                {
                    if (!onlyStillValid || activation.IsValid())
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        public List<WapitiProduct> ProductList => productList;

        /// <summary>
        /// Linear scan returning the first product with the id, or null; used by the linking loop
        /// in ParseFromXml.
        /// </summary>
        private WapitiProduct GetProductById(string productId)
        {
            foreach (WapitiProduct product in productList)
            {
                if (product.Id == productId)
                {
                    return product;
                }
            }

            return null;
        }

        /// <summary>
        /// Like GetProductById but matched on Key; GetMostValuedValidActivation relies on its null
        /// for unknown keys.
        /// </summary>
        private WapitiProduct GetProductByKey(string productKey)
        {
            foreach (WapitiProduct product in productList)
            {
                if (product.Key == productKey)
                {
                    return product;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the product of the first activation whose license key matches, in XML order, or
        /// null if none does.
        /// </summary>
        public WapitiProduct GetProductForLicense(string licenseKey)
        {
            foreach (WapitiActivation activation in activationList)
            {
                if (activation.License.Key == licenseKey)
                {
                    return activation.Product;
                }
            }
            return null;
        }

        /// <summary>
        /// First license with the id, or null; a null result leaves the activation's License null,
        /// which GetMostValuedValidActivation filters out.
        /// </summary>
        private WapitiLicense GetLicenseById(string id)
        {
            foreach (WapitiLicense license in licenseList)
            {
                if (license.Id == id)
                {
                    return license;
                }
            }

            return null;
        }

        /// <summary>
        /// First token with the id, or null; a null token makes WapitiLicense.IsValid skip the
        /// token end-date check.
        /// </summary>
        private WapitiToken GetTokenById(string id)
        {
            foreach (WapitiToken token in tokenList)
            {
                if (token.Id == id)
                {
                    return token;
                }
            }

            return null;
        }

        public List<WapitiActivation> ActivationList => activationList;
    }
}
