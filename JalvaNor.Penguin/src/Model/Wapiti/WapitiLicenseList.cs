/*
 * Parses a license-list XML string into three flat lists of licenses, products and tokens. It then
 * links each license to the first token, in document order, that shares one of its license groups
 * and passes its own date check. Later lookups run only over these lists: a product key or
 * subscription type leads to products, a product id leads to the licenses naming it, and
 * license-side checks pick the result. Tokens are linked once, at parse time, so a token that
 * becomes valid later is only seen after reparsing.
 */
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Penguin.Model.Wapiti
{
    public class WapitiLicenseList
    {
        /// <summary>
        /// Filled by ParseFromXml; the public getters hand out these same list objects, so changes
        /// made by callers are seen by every lookup here.
        /// </summary>
        private readonly List<WapitiLicense> licenseList = new List<WapitiLicense>();
        private readonly List<WapitiProduct> productList = new List<WapitiProduct>();
        private readonly List<WapitiToken> tokenList = new List<WapitiToken>();

        public static WapitiLicenseList ParseFromXml(string xml)
        {
            var xmlDoc = new XmlDocument();
            // A null resolver keeps LoadXml from fetching external entities or DTDs referenced by
            // the input string.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);

            var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            // XPath 1.0 matches unprefixed names only against elements with no namespace, so a
            // prefix bound to the root's namespace is needed for the queries below to find
            // namespaced elements.
            nsmgr.AddNamespace("x", xmlDoc.DocumentElement.NamespaceURI);

            var wapitiLicenseList = new WapitiLicenseList();

            // The descendant axis finds license-list at any depth; list order follows document
            // order.
            var licenseNodeList = xmlDoc.SelectNodes("//x:license-list/x:license", nsmgr);
            if (licenseNodeList != null)
            {
                foreach (XmlNode node in licenseNodeList)
                {
                    wapitiLicenseList.licenseList.Add(WapitiLicense.ParseFromXmlNode(node));
                }
            }

            var productNodeList = xmlDoc.SelectNodes("//x:product-list/x:product", nsmgr);
            if (productNodeList != null)
            {
                foreach (XmlNode node in productNodeList)
                {
                    wapitiLicenseList.productList.Add(WapitiProduct.ParseFromXmlNode(node));
                }
            }

            var tokenNodeList = xmlDoc.SelectNodes("//x:token-list/x:token", nsmgr);
            if (tokenNodeList != null)
            {
                foreach (XmlNode node in tokenNodeList)
                {
                    wapitiLicenseList.tokenList.Add(WapitiToken.ParseFromXmlNode(node));
                }
            }

            // Each license gets at most one token, because break stops at the first match. For
            // example, if tokens T1 (past valid_until) and T2 (in range) both share group G with a
            // license, T2 is attached. Licenses with no matching token are left untouched here.
            foreach (var license in wapitiLicenseList.licenseList)
            {
                foreach (var token in wapitiLicenseList.tokenList)
                {
                    if (token.IsInLicenseGroup(license.LicenseGroupRefList) && token.IsValid())
                    {
                        license.Token = token;
                        break;
                    }
                }
            }
            return wapitiLicenseList;
        }

        /// <summary>
        /// Returns null when the key matches no product, when no license names the product, or when
        /// none qualifies. Only licenses that have a linked token and pass their own IsValid take
        /// part, and WapitiLicense.GetMostValuedLicense folds them pairwise, receiving null as its
        /// first argument on the first call.
        /// </summary>
        public WapitiLicense GetActivatableLicenseForProduct(string productKey)
        {
            var product = GetProductByKey(productKey);
            if (product == null) return null;

            var licenseList = GetLicensesForProduct(product.Id);
            if (licenseList.Count == 0) return null;

            WapitiLicense activatableLicense = null;
            foreach (var license in licenseList)
            {
                if (license.Token != null && license.IsValid())
                {
                    activatableLicense = WapitiLicense.GetMostValuedLicense(activatableLicense, license);
                }
            }
            return activatableLicense;
        }

        /// <summary>
        /// Walks products in list order and returns as soon as one matching product yields an
        /// activatable license, so later products of the same type are not checked.
        /// </summary>
        public WapitiLicense GetActivatableSubscriptionLicense(
            WapitiProduct.WapitiProductSubscriptionType type)
        {
            foreach (var product in productList)
            {
                if (product.SubscriptionType == type)
                {
                    var license = GetActivatableLicenseForProduct(product.Key);
                    if (license != null)
                        return license;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Unlike the single-license lookup, no linked token is required: any license naming a
        /// product of this type that passes IsValid is collected. Contains stops a license that
        /// names several such products from appearing twice.
        /// </summary>
        public List<WapitiLicense> GetActivatableSubscriptionLicenses(WapitiProduct.WapitiProductSubscriptionType type)
        {
            var result = new List<WapitiLicense>();
            foreach (var product in productList)
            {
                if (product.SubscriptionType == type)
                {
                    foreach (var license in licenseList)
                    {
                        if (license.IsForProduct(product.Id) && license.IsValid() && !result.Contains(license))
                        {
                            result.Add(license);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An empty list, never null, signals no match; the caller tests Count.
        /// </summary>
        private List<WapitiLicense> GetLicensesForProduct(string productId)
        {
            var result = new List<WapitiLicense>();
            foreach (var license in licenseList)
            {
                if (license.IsForProduct(productId))
                {
                    result.Add(license);
                }
            }
            return result;
        }

        /// <summary>
        /// First match in list order wins if ids repeat; null when none.
        /// </summary>
        public WapitiProduct GetProductById(string id)
        {
            foreach (var product in productList)
            {
                if (product.Id == id)
                {
                    return product;
                }
            }
            return null;
        }

        private WapitiProduct GetProductByKey(string key)
        {
            foreach (var product in productList)
            {
                if (product.Key == key)
                {
                    return product;
                }
            }
            return null;
        }

        /// <summary>
        /// Several products may share an update key, so all matches are returned, or an empty list.
        /// </summary>
        public List<WapitiProduct> GetProductsForUpdateKey(string updateKey)
        {
            var result = new List<WapitiProduct>();
            foreach (var product in productList)
            {
                if (product.UpdateKey == updateKey)
                {
                    result.Add(product);
                }
            }
            return result;
        }

        private WapitiToken GetTokenById(string id)
        {
            foreach (var token in tokenList)
            {
                if (token.Id == id)
                {
                    return token;
                }
            }
            return null;
        }

        public List<WapitiLicense> LicenseList
        {
            get { return licenseList; }
        }

        public List<WapitiProduct> ProductList
        {
            get { return productList; }
        }
    }
}
