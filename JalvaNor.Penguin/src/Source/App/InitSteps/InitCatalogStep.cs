/*
 * Runs the startup sequence as a chain of IStep objects, each step starting the next from its
 * OnComplete handler. The order is: await catalog initialization in a coroutine, fetch application
 * info, log in a non-default user, fetch startup messages, load the catalog and fetch activations.
 * Progress events let the caller show terms, messages or an offline state; alerts are the only UI
 * this class shows itself. Failures that AlertView recognises show an alert offering to continue
 * offline or retry that step, and other failures are passed up through OnError.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Scenes.General.Alert;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;

namespace JalvaNor.Penguin.Source.App.InitSteps
{
    /// <summary>
    /// First InitStep used by AppInitChain. Gives startup notifications, initializes the catalog and lastly starts
    /// a GetActivationsStep.
    /// </summary>
    public class InitCatalogStep : IStep
    {
        private const string TAG = "INIT CATALOG";

        public event Action OnComplete;
        public event Action<ServiceException> OnError;
        public event Action OnContinueOffline;

        public void Start()
        {
            UnityThread.ExecuteCoroutine(InitializeCatalog());
        }

        private IEnumerator InitializeCatalog()
        {
            // The catalog manager's initialization routine is yielded on, so app info is requested
            // only after it finishes.
            yield return CatalogManager.Instance.Initialize();

            var appInfoStep = new AppInfoStep().WithLogging();
            // Handlers are attached before Start so a result raised during Start is still
            // received.
            appInfoStep.OnComplete += InterpretApplicationInfo;
            appInfoStep.OnError += serviceException =>
            {
                PLog.Exception(TAG, "Failed to get app info", serviceException, "InitializeCatalog");
                UnityEngine.Events.UnityAction onOfflineAction = ContinueOffline;
                // Retrying shows the loading view again and restarts the same wrapped step, whose
                // handlers are still attached.
                UnityEngine.Events.UnityAction onRepeatAction = delegate
                {
                    ViewController.Instance.ShowLoadingView();
                    appInfoStep.Start();
                };
                // On a first run the only choice offered is retry. Otherwise an alert-type error
                // offers offline or retry. Any other error is ignored, and startup carries on as
                // if app info had arrived, skipping the terms and message checks.
                if (AppDataManager.Instance.IsFirstRun)
                {
                    AlertView.ShowInternetRequiredOnFirstRunAlert(onRepeatAction);
                }
                else if (AlertView.IsAlertViewError(serviceException.Error))
                {
                    AlertView.ShowServiceError(serviceException.Error, onOfflineAction, onRepeatAction);
                }
                else
                {
                    ContinueAfterAppInfo();
                }
            };

            appInfoStep.Start();
        }

        private void InterpretApplicationInfo()
        {
            JalvaNor.Penguin.App.ApplicationInfo appInfo = AppController.Instance.ApplicationInfo;

            // When the service reports itself offline, the chain stops here and OnWapitiOffline
            // subscribers decide what happens next.
            if (!appInfo.WapitiOnline)
            {
                OnWapitiOffline?.Invoke();
                return;
            }

            // accept legalversion
            if (appInfo.LegalVersion != null)
            {
                // Terms are requested when nothing has been accepted yet or when the server's
                // version is newer than the accepted one. For example, accepted 2 and server 3
                // raises the event, while accepted 3 and server 3 does not.
                if (AppDataManager.Instance.AcceptedLegalVersion == null || appInfo.LegalVersion > AppDataManager.Instance.AcceptedLegalVersion)
                {
                    OnShowTermsAndConditions?.Invoke();
                }
            }

            if (NotificationManager.Instance.StartupNotifications.Count > 0)
            {
                OnShowMessages?.Invoke();
            }

            // Raising the events above does not pause the chain; it continues immediately.
            ContinueAfterAppInfo();
        }
        public event Action OnAppInfoRetrieved;
        private void ContinueAfterAppInfo()
        {
            OnAppInfoRetrieved?.Invoke();

            // if the user is the default user, we don't have to login again
            if (!UserManager.Instance.CurrentUser.IsDefaultUser)
            {
                // Only a non-default user is logged in again; for the default user the chain goes
                // straight to GetStartupNotifications.
                IStep step = new LoginStep().WithLogging();
                step.OnComplete += GetStartupNotifications;
                step.OnError += serviceException =>
                {
                    if (AlertView.IsAlertViewError(serviceException.Error))
                    {
                        // step.Start is passed as the retry action, so retrying reruns the login
                        // with the same handlers.
                        AlertView.ShowServiceError(serviceException.Error, ContinueOffline, step.Start);
                    }
                    else
                    {
                        OnError?.Invoke(serviceException);
                    }
                };
                step.WithLogging().Start();
            }
            else
                GetStartupNotifications();
        }

        public event Action OnWapitiOffline;
        public event Action OnShowTermsAndConditions;
        public event Action OnShowMessages;
        public event Action OnMessagesRetrieved;
        
        private void GetStartupNotifications()
        {
            IStep step = new GetMessagesStep().WithLogging();
            step.OnComplete += () =>
            {
                OnMessagesRetrieved?.Invoke();
                LoadCatalog();
            };
            step.OnError += serviceException=>
            {
                PLog.Exception(TAG, "GetStartupNotifications failed", serviceException, "GetStartupNotifications");
                if (AlertView.IsAlertViewError(serviceException.Error))
                {
                    // The retry here, and those in LoadCatalog and GetActivations, call the method
                    // itself again, which builds a fresh step and subscribes new handlers.
                    AlertView.ShowServiceError(serviceException.Error, ContinueOffline, GetStartupNotifications);
                }
                else
                {
                    OnError?.Invoke(serviceException);
                }
            };
            step.Start();
        }

        private void LoadCatalog()
        {
            IStep step = new LoadCatalogStep().WithLogging();
            step.OnComplete += GetActivations;
            step.OnError += serviceException =>
            {
                PLog.Exception(TAG, "LoadCatalog failed", serviceException, "LoadCatalog");
                if (AlertView.IsAlertViewError(serviceException.Error))
                {
                    AlertView.ShowServiceError(serviceException.Error, ContinueOffline, LoadCatalog);
                }
                else
                {
                    OnError?.Invoke(serviceException);
                }
            };
            step.Start();
        }

        private void GetActivations()
        {
            IStep step = new GetActivationsStep().WithLogging();
            // Activations are the last step; their success raises OnComplete for the whole chain.
            step.OnComplete += CompleteInit;
            step.OnError += serviceException =>
            {
                PLog.Exception(TAG, "GetActivations failed", serviceException, "GetActivations");
                if (AlertView.IsAlertViewError(serviceException.Error))
                {
                    AlertView.ShowServiceError(serviceException.Error, ContinueOffline, GetActivations);
                }
                else
                {
                    OnError?.Invoke(serviceException);
                }
            };
            step.Start();
        }

        private void CompleteInit()
        {
            OnComplete?.Invoke();
        }

        private void ContinueOffline()
        {
            OnContinueOffline?.Invoke();
        }

        /// <summary>
        /// Adapts the ActivationsManager callback to the IStep events: a non-null exception raises
        /// OnError, otherwise OnComplete is raised.
        /// </summary>
        public class GetActivationsStep : IStep
        {
            public event Action OnComplete;
            public event Action<ServiceException> OnError;

            public void Start()
            {
                ActivationsManager.Instance.GetActivations(OnGetActivationsComplete);
            }

            private void OnGetActivationsComplete(ServiceException serviceException)
            {
                if (serviceException != null)
                {
                    OnError?.Invoke(serviceException);
                    return;
                }

                OnComplete?.Invoke();
            }
        }
    }
}
