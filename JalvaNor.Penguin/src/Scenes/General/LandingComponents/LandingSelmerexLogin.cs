/*
 * Runs a login page inside an embedded web view and, once login succeeds, loads the catalog,
 * activations and licences before reporting that login is complete. Start adds a PenguinWebView to
 * the container at runtime. Once the web view is initialized, it registers a custom URL scheme and
 * loads the login page, which reports back by navigating to a URL with that scheme.
 * OnUrlSchemeReceived hides the web view and either shows an error popup for one of four fixed
 * codes or treats the rest of the URL as a token. The token login and the three loads that follow
 * run one after another through callbacks.
 */
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Alert;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Platypus.Localisation;
using System;
using JalvaNor.Penguin.UI.Scripts.Components;
using UnityEngine;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Services;

namespace JalvaNor.Penguin.Scenes.General.LandingComponents
{
    public class LandingSelmerexLogin : LandingComponentBase
    {
        private const string TAG = nameof(LandingSelmerexLogin);
        private const string EvrovoSelmerexCallbackScheme = "evrovo://";

        [SerializeField]
        private RectTransform webviewContainer = default;
        [SerializeField]
        private InlineLoader inlineLoader = default;

        private PenguinWebView webview;

        public event Action OnLoginComplete;
        public event Action OnSelmerexError;
        public event Action OnContinueOffline;

        /// <summary>
        /// The loader starts before the web view exists. WebViewInitialized runs at once if the
        /// added component is already initialized, and otherwise later through its Initialized
        /// event.
        /// </summary>
        private void Start()
        {
            inlineLoader.StartLoad();

            webview = webviewContainer.gameObject.AddComponent<PenguinWebView>();
            if (webview.IsInitialized)
            {
                WebViewInitialized();
            }
            else
            {
                webview.Initialized += WebViewInitialized;
            }
        }

        private void WebViewInitialized()
        {
            // Registers "evrovo", the part before the colon, so callback URLs reach
            // OnUrlSchemeReceived.
            webview.RegisterUrlScheme(EvrovoSelmerexCallbackScheme.Split(':')[0]);
            // The scheme handler is attached before LoadUrl, so it is already in place when the
            // login page first navigates.
            webview.OnURLScheme += (message => OnUrlSchemeReceived(message));
            webview.SetZoom(2f);
            PLog.Info(TAG, "Navigating to selmerex login page.");
            webview.LoadUrl(ServiceManager.GetSelmerexLoginUrl());
        }

        private void OnUrlSchemeReceived(string url)
        {
            PLog.Debug("OnUrlSchemeReceived");
            webviewContainer.gameObject.SetActive(false);
            string responseData = url.Replace(EvrovoSelmerexCallbackScheme, "");
            // Only these four exact payloads are errors, and each one picks its own localisation
            // key, for example "landing.selmerex.login.error.down". Any other payload, including
            // an empty one, goes on as a token.
            if (responseData == "invalid" || responseData == "error" || responseData == "down" || responseData == "unknown")
            {
                string message = LanguageManager.Instance.GetLocalisedString($"landing.selmerex.login.error.{responseData}");
                PopupView.Show(LanguageManager.Instance.GetLocalisedString("landing.selmerex.login.error.title"), message, LanguageManager.Instance.GetLocalisedString("landing.selmerex.login.error.dismiss"), () =>
                {
                    OnSelmerexError?.Invoke();
                });
            }
            else
            {
                // Replace removes "access/" wherever it occurs in the payload, not only at the
                // start.
                responseData = responseData.Replace("access/", "");
                LoginSelmerexUser(responseData);
            }
        }

        /// <summary>
        /// On failure, errors that AlertView recognises offer two paths: continue offline, which
        /// raises OnContinueOffline, or retry, which calls this method again with the same token.
        /// Other errors show an exception dialog that raises OnSelmerexError.
        /// </summary>
        private void LoginSelmerexUser(string token)
        {
            UserManager.Instance.LoginSelmerexUser(token, serviceException =>
            {
                if (serviceException != null)
                {
                    if (AlertView.IsAlertViewError(serviceException.Error))
                    {
                        AlertView.ShowServiceError(serviceException.Error, () =>
                        {
                            OnContinueOffline?.Invoke();
                        }, () =>
                        {
                            LoginSelmerexUser(token);
                        });
                    }
                    else
                    {
                        PopupView.ShowExceptionDialog(serviceException, OnSelmerexError);
                    }
                }
                else
                {
                    // The flag is set before the loads start, so it is in place whatever they
                    // return.
                    AppController.Instance.ShowSelmerexStatusViewOnNextCatalogView = true;
                    CatalogManager.Instance.LoadCatalog(OnLoadCatalogComplete);
                }
            });
        }

        /// <summary>
        /// This handler and the two after it each log a failure and still start the next request. A
        /// failed catalog, activations or licences load therefore never stops the chain, and
        /// OnLoginComplete is raised after the licences callback.
        /// </summary>
        private void OnLoadCatalogComplete(ServiceException serviceException)
        {
            if (serviceException != null)
            {
                PLog.Exception(TAG, "LoadCatalog failed", serviceException);
            }
            ActivationsManager.Instance.GetActivations(OnGetActivationsComplete);
        }

        private void OnGetActivationsComplete(ServiceException serviceException)
        {
            if (serviceException != null)
            {
                PLog.Exception(TAG, "GetActivations failed", serviceException);
            }
            LicensesManager.Instance.GetLicenses(OnGetLicensesComplete);
        }

        private void OnGetLicensesComplete(ServiceException serviceException)
        {
            if (serviceException != null)
            {
                PLog.Exception(TAG, "GetLicenses failed", serviceException);
            }
            OnLoginComplete?.Invoke();
        }
    }
}
