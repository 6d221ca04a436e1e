using JalvaNor.Penguin.Source.Model;

namespace JalvaNor.Penguin.App
{
    /// <summary>
    /// Contains all app related constants.
    /// </summary>
    public abstract class AppConstants
    {
        /// <summary>
        /// WHEN YOU COMMIT THIS FILE OR A BUILD, THESE SETTINGS MUST BE EMPTY OR LIVE
        /// </summary>
        public const string IMPERSONATION_ACCESS_TOKEN = null;
        /// <summary>
        /// Both impersonation settings are compile-time constants; they must stay null in committed
        /// builds.
        /// </summary>
        public const string IMPERSONATION_INSTALLATION_KEY = null;

        /// <summary>
        /// Enables verbose file logging
        /// </summary>
        public const bool ENABLE_LOGGING = false;
        
        public const string SERVICES_DEFAULT_HOST = "api-01.service.example";
        public const string SERVICES_DEFAULT_PROTOCOL = "https";
        /// <summary>
        /// Assigned to ServiceManager.Version during AppController.Initialize.
        /// </summary>
        public const string SERVICES_VERSION = "3.0";
        public const string URL_MY_EVROVO = "https://my.service.example";
        /// <summary>
        /// The locale placeholder is kept literally in the string and has to be replaced by the
        /// caller.
        /// </summary>
        public const string URL_SHOP_EVROVO = "https://shop.service.example/{$locale}/buy";

        /// <summary>
        /// Maximum lengths for user entry fields, in characters.
        /// </summary>
        public const int FIELD_MAX_LENGTH_FIRSTNAME = 100;
        public const int FIELD_MAX_LENGTH_LASTNAME = 100;
        public const int FIELD_MAX_LENGTH_EMAIL = 100;
        public const int FIELD_MAX_LENGTH_PASSWORD = 50;
        
        public static readonly PenguinLocale LOCALE_NL_BE = PenguinLocale.Parse("nl_be");

        public static readonly PenguinLocale LOCALE_NL_NL = PenguinLocale.Parse("nl_nl");

        public static readonly PenguinLocale LOCALE_FR_BE = PenguinLocale.Parse("fr_be");

        public static readonly PenguinLocale LOCALE_TR_TR = PenguinLocale.Parse("tr_tr");

        public const string WAPITI_DEFAULT_USERKEY = "YOUR_WAPITI_DEFAULT_USERKEY";
        public const string WAPITI_SUBSCRIPTION_CONTENT_TOKEN = "YOUR_WAPITI_SUBSCRIPTION_CONTENT_TOKEN";

        public const string WAPITI_APPLICATION_KEY = "YOUR_WAPITI_APPLICATION_KEY";

        //service timeouts
        public const int SERVICES_TIMEOUT = 20;
        
        /// <summary>
        /// Used whenever the device locale cannot be parsed or read.
        /// </summary>
        public static readonly PenguinLocale LOCALE_DEFAULT = LOCALE_NL_BE;
        
        //bundle downloader timeout, in Milliseconds
        public const int BUNDLE_DOWNLOAD_TIMEOUT = 20000;

        //BRANCH KEYS
        public const string BRANCH_QRCODE_PARAM = "qrcode";

        /// <summary>
        /// This build number SHOULD be updated with each build that goes to he app store.
        /// Its purpose is to distinguish offering and application updates.
        /// </summary>
        public const int BUILD_NR = 131;
        
        /// <summary>
        /// Max amount of free borrows. A borrow will be counted as free if the user has no current licenses
        /// </summary>
        public const int MAX_FREE_BORROW_COUNT = 3;

        /// <summary>
        /// Protected constructor on an abstract class, so the class acts only as a holder for
        /// constants.
        /// </summary>
        protected AppConstants()
        {
        }
    }
}
