/*
 * Keeps the signed-in user and runs login and logout. The lazily created singleton loads saved
 * user XML on creation, and CurrentUser falls back to a default user with a fixed key whenever no
 * user is set. Each login method builds a service call and runs internalLoginUser as a coroutine
 * on AppController's CoroutineSlave. On success that coroutine parses and saves the user XML,
 * fetches tokens and application info, then calls onComplete; an error that is not a connection
 * failure logs the user out. Logout resets to the default user and clears data held by the other
 * managers and storage.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Source.Managers
{
    public class UserManager
    {
        private const string TAG = "UserManager";

        // ------------- STATIC METHODS -------------

        private static UserManager singleton;

        // ------------- PRIVATE VARS -------------

        private WapitiUser currentUser;

        // ------------- INITIALIZATIONS -------------

        private UserManager()
        {
        }

        private void Initialize()
        {
            // Load saved user
            Load();
        }

        // ------------- PUBLIC OPERATIONS -------------
        /// <summary>
        /// Return the current active user
        /// </summary>
        public WapitiUser CurrentUser
        {
            get
            {
                // A null user, left after a start with no saved data or after a failed parse, is
                // replaced lazily by the default user, so this getter never returns null.
                if (currentUser == null)
                {
                    currentUser = GetDefaultUser();
                }
                return currentUser;
            }
        }

        /// <summary>
        /// Login a user via username and password
        /// </summary>
        /// <param name="returnConnectionExceptions">If true, any connection issues encountered while logging in is returned.  If false null is given for onComplete.</param>
        public void LoginUser(string email, string password, Action<ServiceException> onComplete, bool returnConnectionExceptions = true)
        {
            var serviceCall = ServiceManager.CreateFindUser(email, password);
            // The accountType string only labels the analytics login event that is sent after a
            // successful login.
            AppController.Instance.CoroutineSlave.StartCoroutine(internalLoginUser(serviceCall, onComplete, returnConnectionExceptions, "proprietary"));
        }

        public void LoginUser(string token, Action<ServiceException> onComplete, bool returnConnectionExceptions)
        {
            var serviceCall = ServiceManager.CreateFindUser(token);
            AppController.Instance.CoroutineSlave.StartCoroutine(internalLoginUser(serviceCall, onComplete, returnConnectionExceptions, "proprietary"));
        }

        public void LoginSelmerexUser(string token, Action<ServiceException> onComplete, bool returnConnectionExceptions = true)
        {
            var serviceCall = ServiceManager.CreateFindSelmerexUser(token);
            AppController.Instance.CoroutineSlave.StartCoroutine(internalLoginUser(serviceCall, onComplete, returnConnectionExceptions, "selmerex"));
        }

        private IEnumerator internalLoginUser(ServiceCall serviceCall, Action<ServiceException> onComplete, bool returnConnectionExceptions, string accountType)
        {
            yield return serviceCall.CallService();
            var error = serviceCall.ServiceResult.ServiceException;
            if (error != null)
            {
                // Connection failures leave the current user and the saved data untouched; only
                // errors from a reachable service log the user out.
                if (ServiceManager.IsServiceUnreachable(error.Error))
                {
                    // With returnConnectionExceptions false, an unreachable service is reported as
                    // null, the same value a successful login passes.
                    if (returnConnectionExceptions)
                    {
                        onComplete?.Invoke(serviceCall.ServiceResult.ServiceException);
                    }
                    else
                    {
                        //i.e. if there are no official connections issues, but we can't connect to the server for some unknown reason.
                        onComplete?.Invoke(null);
                    }
                }
                else
                {
                    PLog.Exception(TAG, "Login user failed", serviceCall.ServiceResult.ServiceException, "internalLoginUser");
                    Logout();
                    onComplete?.Invoke(serviceCall.ServiceResult.ServiceException);
                }
            }
            else
            {
                try
                {
                    // ParseUserXml rethrows, so bad XML ends the login with a wrapped error, skips
                    // saving and keeps the previous user. Save logs and swallows its own failures,
                    // so a storage problem does not fail the login.
                    ParseUserXml(serviceCall.ServiceResult.Result);
                    Save(serviceCall.ServiceResult.Result);
                }
                catch (Exception e)
                {
                    onComplete?.Invoke(ServiceException.WrapServiceException(e));
                    yield break;
                }

                // Token generation runs only when the parsed user has an account of that type. It
                // uses the period from the current ApplicationInfo, which is fetched again right
                // after.
                if (HasSelmerexAccount())
                {
                    yield return SelmerexManager.Instance.GenerateSelmerexTokens(CurrentUser, AppController.Instance.ApplicationInfo.SelmerexPeriod);
                }
                yield return WapitiController.GetApplicationInfo();
                // onComplete runs before the notifications are cleared and the analytics event is
                // sent, so callers see success before that cleanup.
                onComplete?.Invoke(null);

                NotificationManager.Instance.ClearNotifications();
                NotificationManager.Instance.ClearStartupNotifications();
                string eventKey = "login";
                System.Collections.Generic.Dictionary<string, object> eventArgs = new System.Collections.Generic.Dictionary<string, object>();
                eventArgs.Add("account_type", accountType);
                PenguinAnalytics.Custom(eventKey, eventArgs);
            }
        }

        /// <summary>
        /// Logout current user
        /// </summary>
        public void Logout()
        {
            // The user is reset first. Licenses, activations, token data, stored user data and
            // notifications are then cleared, and the catalog is updated only after all of that.
            currentUser = GetDefaultUser();
            LicensesManager.Instance.ClearLicensesUser();
            ActivationsManager.Instance.ClearUserActivations();
            SelmerexManager.Instance.ClearData();
            StorageManager.Instance.DeleteUserData();
            NotificationManager.Instance.ClearNotifications();
            NotificationManager.Instance.ClearStartupNotifications();
            CatalogManager.Instance.UpdateCatalogItems();
            AppController.Instance.SubscriptionActivationPopupShown = false;
        }

        private void ParseUserXml(string xml)
        {
            try
            {
                currentUser = WapitiUser.ParseFromXml(xml);
            }
            catch (Exception e)
            {
                PLog.Exception(TAG, "Failed to parse user xml.", e, "ParseUserXml");
                throw;
            }
        }

        private void Save(string xml)
        {
            try
            {
                StorageManager.Instance.SaveUserData(xml);
            }
            catch (Exception e)
            {
                PLog.Exception(TAG, "Failed to save user data", e, "Save");
            }
        }

        private void Load()
        {
            try
            {
                var xml = StorageManager.Instance.LoadUserData();
                // When there is no saved data, currentUser stays null, which CurrentUser turns
                // into the default user.
                if (xml == null)
                {
                    return;
                }
                currentUser = WapitiUser.ParseFromXml(xml);
            }
            catch (Exception e)
            {
                // Saved data that cannot be loaded or parsed triggers a full Logout, which also
                // deletes the stored user data.
                PLog.Exception(TAG, "Failed", e, "Load");
                Logout();
            }
        }

        public bool HasSelmerexAccount()
        {
            // Goes through CurrentUser, so when nobody is signed in it checks the default user.
            if (CurrentUser.GetAccount("selmerex") != null)
            {
                return true;
            }
            return false;
        }

        private static WapitiUser GetDefaultUser()
        {
            // Builds a new object on each call, carrying a fixed key.
            return new WapitiUser() { Key = "2d21b220-543b-11df-8afd-0026551e65fa" };
        }

        public static UserManager Instance
        {
            get
            {
                // Initialize runs after the field is set, so any call back into Instance during
                // Load returns this object rather than building another.
                if (singleton == null)
                {
                    singleton = new UserManager();
                    singleton.Initialize();
                }
                return singleton;
            }
        }
    }
}
