using System.Collections.Generic;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;
using UnityEngine;

namespace JalvaNor.Penguin.Managers
{
    /// <summary>
    /// Builds one ServiceCall per content server service, with the service's form fields. Field
    /// names are lower case with hyphens; a null or empty argument leaves its field out.
    /// Host, Protocol and Version are set by AppController.Initialize and adopted from the
    /// application_info answer by WapitiController.
    /// </summary>
    public static class ServiceManager
    {
        private const string TAG = "ServiceManager";

        private const string SERVICE_APPLICATION_INFO = "application_info";
        private const string SERVICE_FIND_USER = "find_user";
        private const string SERVICE_FIND_SELMEREX_USER = "find_selmerex_user";
        private const string SERVICE_REGISTER_USER = "register_user";
        private const string SERVICE_FORGOT_PASSWORD = "forgot_password";
        private const string SERVICE_RESEND_VALIDATION_MAIL = "resend_validation_mail";
        private const string SERVICE_LIST_PRODUCTS = "list_products";
        private const string SERVICE_LIST_LICENSES = "list_licenses";
        private const string SERVICE_LIST_ACTIVATIONS = "list_activations";
        private const string SERVICE_ACTIVATE_LICENSE = "activate_license";
        private const string SERVICE_GENERATE_SELMEREX_TOKEN = "generate_selmerex_token";
        private const string SERVICE_GENERATE_QR_LINKED_TOKEN = "generate_qr_linked_token";
        private const string SERVICE_GENERATE_IN_APP_PURCHASE_TOKEN = "generate_in_app_purchase_token";
        private const string SERVICE_REGISTER_NOTIFICATION_INSTALLATION = "register_notification_installation";
        private const string SERVICE_SUPPORT_REQUEST = "support_request";
        private const string SERVICE_LIST_NOTIFICATIONS = "list_notifications";
        private const string SERVICE_MARK_NOTIFICATION_READ = "mark_notification_read";
        private const string SERVICE_DOWNLOAD_PRODUCT = "download_product";

        private const string SELMEREX_LOGIN_PATH = "/selmerex/login";

        public static string Host { get; set; }

        public static string Protocol { get; set; }

        public static string Version { get; set; }

        #region Parameters

        /// <summary>
        /// The fields every call carries: the application key, the installation key, the platform
        /// and the app version. With includeUserKey the current user's key is added too; while
        /// nobody is logged in that is the default user key.
        /// </summary>
        public static Dictionary<string, string> GetDefaultParams(bool includeUserKey)
        {
            var args = new Dictionary<string, string>();
            Put(args, "application-key", AppConstants.WAPITI_APPLICATION_KEY);
            Put(args, "installation-key", AppDataManager.Instance.InstallationKey);
            Put(args, "platform", Application.platform.ToString());
            Put(args, "app-version", AppController.Instance.AppVersion?.ToString());

            if (includeUserKey)
            {
                var user = UserManager.Instance.CurrentUser;
                Put(args, "user-key", user.IsDefaultUser ? AppConstants.WAPITI_DEFAULT_USERKEY : user.Key);
            }

            return args;
        }

        /// <summary>
        /// Sets a field, overwriting a default of the same name. Null or empty values are left out.
        /// </summary>
        private static void Put(Dictionary<string, string> args, string name, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            args[name] = value;
        }

        private static string ToParam(bool value)
        {
            return value ? "true" : "false";
        }

        private static ServiceCall Create(string service, Dictionary<string, string> args, float minimumDuration)
        {
            return new ServiceCall(Host, Protocol, Version, service, args, minimumDuration);
        }

        #endregion

        #region Application

        public static ServiceCall CreateApplicationInfo(float minimumDuration = 0f)
        {
            return Create(SERVICE_APPLICATION_INFO, GetDefaultParams(false), minimumDuration);
        }

        public static ServiceCall CreateRegisterNotificationInstallation(string pushToken, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "push-token", pushToken);
            return Create(SERVICE_REGISTER_NOTIFICATION_INSTALLATION, args, minimumDuration);
        }

        public static ServiceCall CreateSupportRequest(string email, string body, string deviceInformation, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "email", email);
            Put(args, "body", body);
            Put(args, "device-information", deviceInformation);
            return Create(SERVICE_SUPPORT_REQUEST, args, minimumDuration);
        }

        #endregion

        #region User

        /// <summary>
        /// Logs in with e-mail and password.
        /// </summary>
        public static ServiceCall CreateFindUser(string email, string password, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "email", email);
            Put(args, "password", password);
            return Create(SERVICE_FIND_USER, args, minimumDuration);
        }

        /// <summary>
        /// Logs in with the access token of an earlier login.
        /// </summary>
        public static ServiceCall CreateFindUser(string accessToken, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "access-token", accessToken);
            return Create(SERVICE_FIND_USER, args, minimumDuration);
        }

        /// <summary>
        /// Logs in with the token the library login page hands back.
        /// </summary>
        public static ServiceCall CreateFindSelmerexUser(string selmerexToken, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "selmerex-token", selmerexToken);
            return Create(SERVICE_FIND_SELMEREX_USER, args, minimumDuration);
        }

        public static ServiceCall CreateRegisterUser(string firstname, string lastname, string email, string locale, string password, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "firstname", firstname);
            Put(args, "lastname", lastname);
            Put(args, "email", email);
            Put(args, "locale", locale);
            Put(args, "password", password);
            return Create(SERVICE_REGISTER_USER, args, minimumDuration);
        }

        public static ServiceCall CreateForgotPassword(string email, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "email", email);
            return Create(SERVICE_FORGOT_PASSWORD, args, minimumDuration);
        }

        public static ServiceCall CreateResendValidationMail(string email, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "email", email);
            return Create(SERVICE_RESEND_VALIDATION_MAIL, args, minimumDuration);
        }

        /// <summary>
        /// The library's login page; it redirects to evrovo://access/{token} once logged in.
        /// </summary>
        public static string GetSelmerexLoginUrl()
        {
            return Protocol + "://" + Host + SELMEREX_LOGIN_PATH;
        }

        #endregion

        #region Products and licenses

        /// <summary>
        /// Example: CreateListProducts(null, "top", "2", "nl_be", null, null, null) lists the top
        /// product group two levels deep for Dutch (Belgium).
        /// </summary>
        public static ServiceCall CreateListProducts(string productKey, string productGroupKey, string depth, string locale, string keywords, string tokenType, string tokenCode, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "product-key", productKey);
            Put(args, "product-group-key", productGroupKey);
            Put(args, "depth", depth);
            Put(args, "locale", locale);
            Put(args, "keywords", keywords);
            Put(args, "token-type", tokenType);
            Put(args, "token-code", tokenCode);
            return Create(SERVICE_LIST_PRODUCTS, args, minimumDuration);
        }

        public static ServiceCall CreateListLicenses(string userKey, string productKey = null, string licenseKey = null, string productGroupKey = null, string locale = null, string tokenType = null, string tokenCode = null, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "user-key", userKey);
            Put(args, "product-key", productKey);
            Put(args, "license-key", licenseKey);
            Put(args, "product-group-key", productGroupKey);
            Put(args, "locale", locale);
            Put(args, "token-type", tokenType);
            Put(args, "token-code", tokenCode);
            return Create(SERVICE_LIST_LICENSES, args, minimumDuration);
        }

        public static ServiceCall CreateListActivations(string userKey, string productKey, string licenseKey, string installationKey, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "user-key", userKey);
            Put(args, "product-key", productKey);
            Put(args, "license-key", licenseKey);
            Put(args, "installation-key", installationKey);
            return Create(SERVICE_LIST_ACTIVATIONS, args, minimumDuration);
        }

        public static ServiceCall CreateActivateLicense(string userKey, string licenseKey, string tokenType, string tokenCode, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "user-key", userKey);
            Put(args, "license-key", licenseKey);
            Put(args, "token-type", tokenType);
            Put(args, "token-code", tokenCode);
            return Create(SERVICE_ACTIVATE_LICENSE, args, minimumDuration);
        }

        /// <summary>
        /// bookType is "picture" or "avi"; without a period the library's default period is used.
        /// </summary>
        public static ServiceCall CreateGenerateSelmerexToken(string externalKey, string bookType, string period = null, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "external-key", externalKey);
            Put(args, "book-type", bookType);
            Put(args, "period", period);
            return Create(SERVICE_GENERATE_SELMEREX_TOKEN, args, minimumDuration);
        }

        public static ServiceCall CreateGenerateQRLinkedToken(string organisationId, string productKey, string qrCode, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "organisation-id", organisationId);
            Put(args, "product-key", productKey);
            Put(args, "qr-code", qrCode);
            return Create(SERVICE_GENERATE_QR_LINKED_TOKEN, args, minimumDuration);
        }

        public static ServiceCall CreateGenerateInAppPurchaseToken(string transactionId, string storeId, bool restore, string payload, string signature, string productKey, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(false);
            Put(args, "transaction-id", transactionId);
            Put(args, "store-id", storeId);
            Put(args, "restore", ToParam(restore));
            Put(args, "payload", payload);
            Put(args, "signature", signature);
            Put(args, "product-key", productKey);
            return Create(SERVICE_GENERATE_IN_APP_PURCHASE_TOKEN, args, minimumDuration);
        }

        /// <summary>
        /// ProductDownload posts its own fields to this address, outside ServiceCall, and saves the
        /// zip it answers with.
        /// </summary>
        public static string GetDownloadProductUrl()
        {
            return new ServiceInvoker(Host, Protocol, Version).GetServiceUrl(SERVICE_DOWNLOAD_PRODUCT);
        }

        #endregion

        #region Notifications

        /// <summary>
        /// The current user's messages; with startup only the unread ones shown at start-up.
        /// </summary>
        public static ServiceCall CreateListNotifications(bool startup, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(true);
            Put(args, "startup", ToParam(startup));
            return Create(SERVICE_LIST_NOTIFICATIONS, args, minimumDuration);
        }

        public static ServiceCall CreateMarkNotificationRead(string notificationKey, bool read, float minimumDuration = 0f)
        {
            var args = GetDefaultParams(true);
            Put(args, "notification-key", notificationKey);
            Put(args, "read", ToParam(read));
            return Create(SERVICE_MARK_NOTIFICATION_READ, args, minimumDuration);
        }

        #endregion

        #region Errors

        /// <summary>
        /// True for the errors that mean the server could not be reached or could not answer, as
        /// opposed to an answer that refuses the request.
        /// </summary>
        public static bool IsServiceUnreachable(ServiceError error)
        {
            return error != null && (error.Equals(ServiceError.SERVICE_UNREACHABLE)
                                     || error.Equals(ServiceError.SERVICE_TIMEOUT)
                                     || error.Equals(ServiceError.SERVICE_FAILED)
                                     || error.Equals(ServiceError.SERVICE_UNAVAILABLE)
                                     || error.Equals(ServiceError.SERVICE_MAINTENANCE));
        }

        #endregion
    }
}
