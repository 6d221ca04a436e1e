/*
 * Static coroutine helpers for the Wapiti licensing API: each builds a call through
 * ServiceManager, yields on CallService, then reads ServiceResult for an exception or an XML
 * result. Application info is fetched in a loop that rewrites ServiceManager.Host and Protocol
 * until they match what the server reports. Activation runs as a chain: list licenses for a token
 * to find a license key, activate that key, then optionally refresh ActivationsManager and update
 * the matching CatalogManager item. The QR, RFID reader and RFID tag helpers list licenses by
 * token type and pick the first product's activatable license. Errors reach callers as
 * ServiceException arguments to their callbacks, and parse failures are caught and wrapped the
 * same way.
 */
using System;
using System.Collections;
using System.Xml;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Source.Controllers
{
    /// <summary>
    ///     Special controller that contains methods for dealing with the Wapiti API.
    /// </summary>
    public abstract class WapitiController
    {
        /// <summary>
        /// Tag passed as the first argument of every PLog call in this class.
        /// </summary>
        private const String TAG = "WapitiController";

        /// <summary>
        /// Upper bound on application_info rounds, so a server that keeps reporting a different
        /// host or protocol cannot keep the loop running forever.
        /// </summary>
        private const int MAX_APP_INFO_CALLS = 10;

        /// <summary>
        /// User key for activations that are not tied to the signed-in user;
        /// ActivateLicenseCoroutine also compares against it to decide which activation lists to
        /// refresh.
        /// </summary>
        private const string TRIAL_USER_KEY = "YOUR_TRIAL_USER_KEY";

        /// <summary>
        /// Token code that ActivateProductWithSubscription pairs with the "serial" token type.
        /// </summary>
        private const string SUBSCRIPTION_TOKEN = "YOUR_SUBSCRIPTION_TOKEN";

        /// <summary>
        ///     Calls application_info repeatedly until the host and protocol match.
        /// </summary>
        /// <param name="callback">If the call succeeded ServiceException will be null.</param>
        public static IEnumerator GetApplicationInfo(UnityAction<ServiceException> callback = null)
        {
            // Declared outside the loop so that the last call's result, including any exception,
            // is still available after the loop ends.
            ServiceResult result = null;

            var counter = 0;
            var redoAppInfoCall = false;

            PLog.Info(TAG, "Starting app info call with protocol '" + ServiceManager.Protocol + "' and host '" + ServiceManager.Host + "'", "GetApplicationInfo");

            do
            {
                // Reset on each pass, so only a mismatch found in this pass asks for another
                // round.
                redoAppInfoCall = false;

                var call = ServiceManager.CreateApplicationInfo();
                yield return call.CallService();

                result = call.ServiceResult;
                // A failed call ends the loop at once, and Host and Protocol keep the values that
                // call used.
                if (result.ServiceException != null)
                {
                    break;
                }

                // Processing the raw result refreshes AppController's ApplicationInfo, which the
                // next lines read to compare against the values in use.
                AppController.Instance.ProcessApplicationInfo(call.ServiceResult.Result);

                var info = AppController.Instance.ApplicationInfo;

                // The ApplicationInfoResult may contain a different host than what we are using to make calls.
                // Repeat the call to application_info until we are happy.
                if (ServiceManager.Host != info.WapitiHost || ServiceManager.Protocol != info.WapitiProtocol)
                {
                    PLog.Info(TAG, "Used protocol and host = '" + ServiceManager.Protocol + "' and '" + ServiceManager.Host + "'", "GetApplicationInfo");
                    PLog.Info(TAG, "Received protocol and host = '" + info.WapitiProtocol + "' and '" + info.WapitiHost + "'", "GetApplicationInfo");
                    PLog.Info(TAG, "Host and or protocol didn't match, so we are calling app info again.", "GetApplicationInfo");
                    redoAppInfoCall = true;
                }

                // The reported values are adopted whether or not they matched. Example: calls go
                // to host A and the server answers B, so Host becomes B and the loop repeats; if
                // the call to B reports B, the loop stops after two calls.
                ServiceManager.Host = info.WapitiHost;
                ServiceManager.Protocol = info.WapitiProtocol;

                counter++;

            } while (counter < MAX_APP_INFO_CALLS && redoAppInfoCall);

            if (result.ServiceException != null)
            {
                PLog.Exception(TAG, "service call failed.", result.ServiceException, "GetApplicationInfo");
            }

            // This is reached only after MAX_APP_INFO_CALLS successful rounds, because a failed
            // call breaks out before counter is incremented.
            if (counter >= MAX_APP_INFO_CALLS)
            {
                PLog.Warning(TAG, "Called application_info 10 times but host and/or protocol kept changing, so we gave up.", "GetApplicationInfo");
            }        
    
            // The callback gets null whenever the last call succeeded, including when the loop
            // stopped at the limit while the host or protocol was still changing.
            callback?.Invoke(result.ServiceException);
        }

        /// <summary>
        ///     Borrows a product for the current user using a library credit of the specified type.
        /// </summary>
        /// <param name="productBookType">The book type of the credits to be used.</param>
        /// <param name="productKey">The key of the product to borrow.</param>
        /// <param name="onComplete">Callback that gets any error encountered.</param>
        public static IEnumerator BorrowProductWithCredits(String productKey,
            WapitiProduct.WapitiProductBookType productBookType,
            UnityAction<ServiceException> onComplete)
        {
            // A token matching the book type is required; without one the caller gets
            // UNEXPECTED_ERROR and no service call is made.
            var token = SelmerexManager.Instance.GetSelmerexTokenForBorrow(productBookType);
            if (token == null)
            {
                onComplete?.Invoke(
                    new ServiceException(
                        String.Format("No library token found for type '{0}'", productBookType),
                        ServiceError.UNEXPECTED_ERROR));
                yield break;
            }

            // The license is looked up by token alone, not by user, and is then activated for the
            // current user with activations refreshed.
            yield return ActivateLicenseWithProductKeyCoroutine
            (
                productKey,
                UserManager.Instance.CurrentUser.Key,
                token.Type,
                token.Code,
                false,
                serviceException =>
                {
                    if (serviceException == null)
                    {
                        // After a successful borrow the tokens are regenerated in a separate
                        // coroutine, and onComplete fires only when that finishes; a failure skips
                        // the regeneration and is reported directly.
                        UnityThread.ExecuteCoroutine(GenerateSelmerexTokens(() =>
                        {
                            onComplete?.Invoke(null);
                        }));
                    }
                    else
                    {
                        onComplete?.Invoke(serviceException);
                    }
                },
                true
            );
        }

        /// <summary>
        /// Regenerates tokens for the current user over SelmerexManager's Period and then signals
        /// completion; it passes on no error of its own.
        /// </summary>
        private static IEnumerator GenerateSelmerexTokens(Action onComplete)
        {
            yield return SelmerexManager.Instance.GenerateSelmerexTokens(
                UserManager.Instance.CurrentUser,
                SelmerexManager.Instance.Period);
            onComplete?.Invoke();
        }


        /// <summary>
        /// Activates a license the caller already holds under the trial user key, using the
        /// license's own token; a license without a token fails before any service call.
        /// Activations are refreshed by default.
        /// </summary>
        public static IEnumerator BorrowProductFree(WapitiLicense license, UnityAction<ServiceException> onComplete)
        {
            if (license.Token == null)
            {
                PLog.Error(TAG, "License had no token.", "BorrowProductFree");
                onComplete?.Invoke(new ServiceException("No token found for license.", ServiceError.UNEXPECTED_ERROR));
                yield break;
            }

            yield return ActivateLicenseCoroutine(
                license.Key,
                TRIAL_USER_KEY,
                license.Token.Type,
                license.Token.Code,
                onComplete);
        }

        /// <summary>
        /// Exchanges the store transaction for a token, parses that token from the XML result, then
        /// uses it to find and activate the product's license under the trial user key.
        /// </summary>
        public static IEnumerator GenerateAndActivateTokenForInAppPurchase(string transactionId, string storeId,
            bool restore, string payload, string signature, string productKey, UnityAction<ServiceException> onComplete)
        {
            var generateTokenCall = ServiceManager.CreateGenerateInAppPurchaseToken(transactionId, storeId, restore,
                payload, signature, productKey);
            yield return generateTokenCall.CallService();

            if (generateTokenCall.ServiceResult.ServiceException != null)
            {
                var serviceException = generateTokenCall.ServiceResult.ServiceException;
                PLog.Exception(TAG, "Failed to generate token", serviceException, "GenerateAndActivateTokenForInAppPurchase");
                onComplete?.Invoke(serviceException);
                yield break;
            }

            WapitiToken token = null;
            // A parse failure is wrapped in a ServiceException, so the caller receives the same
            // error type as for a failed call.
            try
            {
                token = WapitiToken.ParseFromXml(generateTokenCall.ServiceResult.Result);
            }
            catch (Exception ex)
            {
                PLog.Exception(TAG, "Failed to parse token", ex, "GenerateAndActivateTokenForInAppPurchase");
                onComplete?.Invoke(ServiceException.WrapServiceException(ex));
                yield break;
            }

            yield return ActivateInAppPurchaseRoutine(productKey, token, onComplete);
        }

        /// <summary>
        ///     Activates the supplied license using supplied user key.
        /// </summary>
        /// <param name="licenseKey">Key of license to activate.</param>
        /// <param name="userKey">Key of user to use when activating license.</param>
        /// <param name="tokenType">Type of token.</param>
        /// <param name="tokenCode">Code of token.</param>
        public static void ActivateLicense(string licenseKey, string userKey, string tokenType, string tokenCode,
            UnityAction<ServiceException> onComplete, bool refreshActivations = true)
        {
            // Starts the coroutine on UnityThread and returns at once, so the outcome arrives only
            // through onComplete.
            UnityThread.ExecuteCoroutine(
                ActivateLicenseCoroutine(licenseKey, userKey, tokenType, tokenCode, onComplete, refreshActivations));
        }

        private static IEnumerator ActivateLicenseCoroutine(string licenseKey, string userKey, string tokenType,
            string tokenCode, UnityAction<ServiceException> onComplete = null, bool refreshActivations = true)
        {
            var activateLicenseCall = ServiceManager.CreateActivateLicense(userKey, licenseKey, tokenType, tokenCode);
            yield return activateLicenseCall.CallService();

            if (activateLicenseCall.ServiceResult.ServiceException != null)
            {
                // LICENSE_ALREADY_ACTIVATED counts as success, so a repeated activation still goes
                // on to refresh activations and report null.
                if (activateLicenseCall.ServiceResult.ServiceException.Error !=
                    ServiceError.LICENSE_ALREADY_ACTIVATED) //we don't bother if license already activated
                {
                    onComplete?.Invoke(activateLicenseCall.ServiceResult.ServiceException);
                    yield break;
                }
            }

            // The trial user key refreshes owned activations and any other key refreshes library
            // activations; the two are never requested together.
            var fetchOwnedActivations = userKey == TRIAL_USER_KEY;
            var fetchLibraryActivations = userKey != TRIAL_USER_KEY;
            // Without a refresh the caller gets success straight after activation, and catalog
            // items are left unchanged.
            if (!refreshActivations)
            {
                onComplete?.Invoke(null);
                yield break;
            }

            yield return ActivationsManager.Instance.GetActivationsCoroutine(fetchOwnedActivations,
                fetchLibraryActivations,
                serviceException =>
                {
                    if (serviceException == null)
                    {
                        // For a Book product, the catalog item's activation is recomputed from the
                        // refreshed data, with the third argument true only when there is no
                        // subscription for that book type. LicenseToActivate is cleared once the
                        // activation is recorded.
                        var wapitiProduct = ActivationsManager.Instance.GetProductForLicense(licenseKey);
                        if (wapitiProduct != null && wapitiProduct.ProductType ==
                            WapitiProduct.WapitiProductType.Book)
                        {
                            var item = CatalogManager.Instance.GetCatalogItem(wapitiProduct.UpdateKey);
                            if (item != null)
                            {
                                var subscriptionStatus =
                                    ActivationsManager.Instance.HasSubscription(wapitiProduct.BookType);
                                item.Activation = ActivationsManager.Instance.GetMostValuedActivationByProductKey(
                                    wapitiProduct.Key, true, !subscriptionStatus);
                                item.LicenseToActivate = null;
                            }
                        }
                    }

                    // Called for both outcomes, so a failed refresh is reported even though the
                    // activation call itself succeeded.
                    onComplete?.Invoke(serviceException);
                }
            );
        }


        /// <summary>
        /// Activates a product for the current user with the fixed subscription token of type
        /// "serial"; the license is looked up by token only, not by user.
        /// </summary>
        public static void ActivateProductWithSubscription(String productKey,
            UnityAction<ServiceException> onComplete, bool refreshActivations = true)
        {
            UnityThread.ExecuteCoroutine(ActivateLicenseWithProductKeyCoroutine(
                productKey,
                UserManager.Instance.CurrentUser.Key,
                "serial",
                SUBSCRIPTION_TOKEN,
                false,
                onComplete,
                refreshActivations));
        }


        public static void ActivateInAppPurchase(String productKey, WapitiToken token,
            UnityAction<ServiceException> onComplete)
        {
            UnityThread.ExecuteCoroutine(ActivateInAppPurchaseRoutine(productKey, token, onComplete));
        }

        /// <summary>
        /// Activates the purchased product under the trial user key with activations refreshed;
        /// this version can be yielded on, whereas ActivateInAppPurchase starts it without waiting.
        /// </summary>
        public static IEnumerator ActivateInAppPurchaseRoutine(string productKey, WapitiToken token,
            UnityAction<ServiceException> onComplete)
        {
            yield return ActivateLicenseWithProductKeyCoroutine(
                productKey,
                TRIAL_USER_KEY,
                token.Type,
                token.Code,
                false,
                onComplete);
        }

        private static IEnumerator ActivateLicenseWithProductKeyCoroutine(string productKey, string userKey,
            string tokenType, string tokenCode, bool tokenIsLinkedToUser, UnityAction<ServiceException> onComplete,
            bool refreshActivations = true)
        {
            // Turns a product key plus token into a license key through a list-licenses call, then
            // hands off to ActivateLicenseCoroutine with the same token.
            XmlNode idNode;
            {
                ServiceCall listLicensesCall;
                // When the token is linked to the user, the user key narrows the search; otherwise
                // the token alone has to identify the license.
                if (tokenIsLinkedToUser)
                {
                    listLicensesCall = ServiceManager.CreateListLicenses(userKey, productKey, null, null,
                        null, tokenType, tokenCode);
                }
                else
                {
                    listLicensesCall = ServiceManager.CreateListLicenses(null, productKey,
                        null, null, null, tokenType, tokenCode);
                }
                
                yield return listLicensesCall.CallService();

                if (listLicensesCall.ServiceResult.ServiceException != null)
                {
                    onComplete?.Invoke(listLicensesCall.ServiceResult.ServiceException);
                    yield break;
                }

                idNode = null;
                try
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(listLicensesCall.ServiceResult.Result);

                    var nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
                    // XPath cannot match elements in a default namespace without a prefix, so "x"
                    // is bound to whatever namespace the root element uses.
                    nsManager.AddNamespace("x", xmlDoc.DocumentElement.NamespaceURI);

                    // Only the first license key in document order is used, even when several
                    // licenses are listed.
                    idNode = xmlDoc.SelectSingleNode("//x:license/x:key", nsManager);
                }
                catch (Exception ex)
                {
                    onComplete?.Invoke(new ServiceException(ServiceError.UNEXPECTED_ERROR, ex,
                        "Error reading license information."));
                    yield break;
                }
            }

            // A readable result that contains no license key is reported as an error instead of
            // silently activating nothing.
            if (idNode == null)
            {
                onComplete?.Invoke(new ServiceException("No product license found to activate.",
                    ServiceError.UNEXPECTED_ERROR));
                yield break;
            }

            var licenseKey = idNode.InnerText;

            yield return ActivateLicenseCoroutine(licenseKey, userKey, tokenType, tokenCode, onComplete,
                refreshActivations);
        }


        public static IEnumerator GetProductForQRCode(string qrCode,
            UnityAction<WapitiProduct, WapitiLicense, ServiceException> onComplete)
        {
            // Licenses are looked up under the "qr" token type with the scanned text as the code,
            // with no user or product filter.
            var call = ServiceManager.CreateListLicenses(null, null,
                null, null, null, "qr", qrCode);
            yield return call.CallService();

            if (call.ServiceResult.ServiceException != null)
            {
                onComplete?.Invoke(null, null, call.ServiceResult.ServiceException);
                yield break;
            }

            WapitiLicenseList licenseList;
            try
            {
                licenseList = WapitiLicenseList.ParseFromXml(call.ServiceResult.Result);
            }
            catch (Exception ex)
            {
                PLog.Exception(TAG, "Parsing list licenses result failed", ex, "GetProductForQRCode");
                onComplete?.Invoke(null, null,
                    new ServiceException(ServiceError.UNEXPECTED_ERROR, ex, "Error processing QR licenses."));
                yield break;
            }

            // An empty product list is not treated as an error: the callback gets three nulls, so
            // callers have to check for a null product.
            if (licenseList.ProductList.Count == 0)
            {
                // Leave this warning in so if no activation happens to a customer we can tell them to try their account.
                PLog.Warning(TAG, "License list didn't contain any products", "GetProductForQRCode");
                onComplete?.Invoke(null, null, null);
                yield break;
            }

            // Only the first product is considered, and its activatable license comes from the
            // same parsed list; the product is returned here, not activated.
            var product = licenseList.ProductList[0];
            var license = licenseList.GetActivatableLicenseForProduct(product.Key);
            if (license == null)
            {
                PLog.Error(TAG, "No activatable license found.", "GetProductForQRCode");
                onComplete?.Invoke(null, null,
                    new ServiceException("No QR license found to activate.", ServiceError.UNEXPECTED_ERROR));
                yield break;
            }

            onComplete?.Invoke(product, license, null);
        }


        public static IEnumerator SendPushNotificationToken()
        {
            // Nothing is sent without a stored token, and a failed call is only logged, because
            // this coroutine has no callback.
            if (string.IsNullOrEmpty(AppDataManager.Instance.PushNotificationsToken))
            {
                PLog.Error(TAG, "There is no push notification token!", "SendPushNotificationToken");
                yield break;
            }

            var call = ServiceManager.CreateRegisterNotificationInstallation(AppDataManager.Instance.PushNotificationsToken);
            yield return call.CallService();

            if (call.ServiceResult.ServiceException != null)
            {
                PLog.Exception(TAG, "Sending token failed.", call.ServiceResult.ServiceException,
                    "SendPushNotificationToken");
            }
        }


        public static IEnumerator ActivateRfidReader(string readerSerial, Action<string, bool, bool, ServiceException> onComplete)
        {
            // An existing valid activation skips the service call and reports success with both
            // flags true.
            if (ActivationsManager.Instance.GetValidRfidReaderActivation(readerSerial) != null)
            {
                PLog.Info(TAG, "Reader '" + readerSerial + "' already activated.", "ActivateRfidReader");
                onComplete?.Invoke(readerSerial, true, true, null);
                yield break;
            }

            // The reader serial is the token code under the "scl010" token type, both for this
            // lookup and for the activation below.
            var call = ServiceManager.CreateListLicenses(null, null, null, null, null, "scl010", readerSerial);
            yield return call.CallService();

            if (call.ServiceResult.ServiceException != null)
            {
                onComplete?.Invoke(readerSerial, false, false, call.ServiceResult.ServiceException);
                yield break;
            }

            WapitiLicenseList licenseList;
            try
            {
                licenseList = WapitiLicenseList.ParseFromXml(call.ServiceResult.Result);
            }
            catch (Exception ex)
            {
                PLog.Exception(TAG, "Parsing list licenses result failed", ex, "ActivateRfidReader");
                onComplete?.Invoke(readerSerial, false, false, new ServiceException(ServiceError.UNEXPECTED_ERROR, ex,  "Error processing rfid reader licenses."));
                yield break;
            }

            if (licenseList.ProductList.Count == 0)
            {
                PLog.Error(TAG, "License list didn't contain any products. This means the reader is not one of ours or has not been inserted in the database.", "ActivateRfidReader");
                // An unknown reader gets false flags with a null exception, which separates it
                // from a failed call.
                onComplete?.Invoke(readerSerial, false, false, null);
                yield break;
            }

            var product = licenseList.ProductList[0];
            var license = licenseList.GetActivatableLicenseForProduct(product.Key);
            if (license == null)
            {
                PLog.Error(TAG, "No activatable license found.", "ActivateRfidReader");
                onComplete?.Invoke(readerSerial, false, false, new ServiceException("No rfid reader license found to activate.", ServiceError.UNEXPECTED_ERROR));
                yield break;
            }

            // ActivateLicense starts its own coroutine, so this enumerator finishes before the
            // activation does, and onComplete is called later from that coroutine.
            ActivateLicense(license.Key, TRIAL_USER_KEY, "scl010",
                readerSerial,
                serviceException =>
                {
                    if (serviceException != null)
                    {
                        onComplete?.Invoke(readerSerial, false, false, serviceException);
                    }
                    else
                    {
                        onComplete?.Invoke(readerSerial, true, true, null);
                    }
                });
        }


        public static IEnumerator ActivateRfidTag(string tagSerial, Action<string, WapitiProduct, WapitiLicense, bool, bool, ServiceException> onComplete)
        {
            // An existing activation also supplies the product and license that are passed back to
            // the caller.
            var activation = ActivationsManager.Instance.GetValidRfidTagActivation(tagSerial);
            if (activation != null)
            {
                PLog.Info(TAG, "Tag '" + tagSerial + "' already activated.", "ActivateRfidTag");
                onComplete?.Invoke(tagSerial, activation.Product, activation.License, true, true, null);
                yield break;
            }

            // Tags use the "rfid" token type, with the tag serial as the code.
            var call = ServiceManager.CreateListLicenses(null, null, null, null, null, "rfid", tagSerial);
            yield return call.CallService();

            if (call.ServiceResult.ServiceException != null)
            {
                onComplete?.Invoke(tagSerial, null, null, false, false, call.ServiceResult.ServiceException);
                yield break;
            }

            WapitiLicenseList licenseList;
            try
            {
                licenseList = WapitiLicenseList.ParseFromXml(call.ServiceResult.Result);
            }
            catch (Exception ex)
            {
                PLog.Exception(TAG, "Parsing list licenses result failed", ex, "ActivateRfidTag");
                onComplete?.Invoke(tagSerial, null, null, false, false, new ServiceException(ServiceError.UNEXPECTED_ERROR, ex, "Error processing rfid tag licenses."));
                yield break;
            }

            if (licenseList.ProductList.Count == 0)
            {
                PLog.Error(TAG, "License list didn't contain any products. This means the tag is not one of ours or it has not been inserted in the database.", "ActivateRfidTag");
                onComplete?.Invoke(tagSerial, null, null, false, false, null);
                yield break;
            }

            var product = licenseList.ProductList[0];
            var license = licenseList.GetActivatableLicenseForProduct(product.Key);
            if (license == null)
            {
                PLog.Error(TAG, "No activatable license found.", "ActivateRfidTag");
                onComplete?.Invoke(tagSerial, null, null, false, false, new ServiceException("No rfid tag license found to activate.", ServiceError.UNEXPECTED_ERROR));
                yield break;
            }

            ActivateLicense(license.Key, TRIAL_USER_KEY, "rfid",
                tagSerial,
                serviceException =>
                {
                    if (serviceException != null)
                    {
                        onComplete?.Invoke(tagSerial, null, null, false, false, serviceException);
                    }
                    else
                    {
                        // Looked up again by product key after ActivateLicense has refreshed owned
                        // activations, since the trial user key was used; if it is still missing,
                        // that is reported as an error.
                        activation = ActivationsManager.Instance.GetValidRfidActivation(product.Key);
                        if (activation == null)
                        {
                            PLog.Error(TAG,
                                "No activation found after activation was successful.",
                                "ActivateRfidTag");
                            onComplete?.Invoke(tagSerial, null, null, false, false,
                                new
                                    ServiceException(
                                        "No activation found after successful activation.",
                                        ServiceError.UNEXPECTED_ERROR));
                        }
                        else
                        {
                            onComplete?.Invoke(tagSerial, activation.Product, activation.License, true, true, null);
                        }
                    }
                });
        }
    }
}
