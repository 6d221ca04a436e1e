/*
 * Runs app startup when the base scene starts. It awaits AppController initialization, logs and
 * reports a launch event, caps the frame rate, starts the init chain and sets screen orientation
 * by device type. On pause it records the time. On resume it resets the analytics session count
 * after more than 300 seconds away and, unless the controller asked to skip one resume, runs a
 * return-from-background task. That task's callback chooses between a first-run internet alert, a
 * service error alert, a maintenance alert, or restoring the top view.
 */
using System;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Tasks;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Util;
using JalvaNor.Penguin.Scenes.General.Alert;
using JalvaNor.Penguin.Util;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.Startup.Base
{
    public class BaseSceneScript : MonoBehaviour
    {
        private const string TAG = "BaseSceneScript";

        /// <summary>
        /// Realtime seconds since startup at the last pause; it stays 0 until the first pause.
        /// </summary>
        private float lastPause;
        
        private async void Start()
        {
            // Everything below runs only after AppController initialization completes.
            await AppController.Instance.Initialize();
            
            PLog.Info(TAG, $"Starting app ({AppController.Instance.AppVersion})", "Start");
            AppDataManager.Instance.PrintSomeInfo();

            // The hour is sent with a fixed ":30" suffix, e.g. hour 14 is reported as "14:30".
            PenguinAnalytics.Custom("launch", new System.Collections.Generic.Dictionary<string, object> 
                { { "local_hour", $"{DateTime.Now.Hour}:30"} });

            Application.targetFrameRate = 30;
            
            // Start init chain
            AppInitChain.StartInitChain();

            // Phones are locked to portrait; any other device type auto-rotates between the two
            // landscape orientations only.
            if (Source.Util.DeviceInformation.Type == DeviceInformation.DeviceType.Phone)
            {
                Screen.orientation = ScreenOrientation.Portrait;
            }
            else
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
                Screen.autorotateToPortrait = false;
                Screen.autorotateToPortraitUpsideDown = false;
            }
        }
        
        private void OnApplicationPause(bool pauseStatus)
        {
            PLog.Info(TAG, $"pauseStatus: '{pauseStatus}', ignore: '{AppController.Instance.IgnoreNextAppUnpause}'", "OnApplicationPause");
            if (!pauseStatus)
            {
                // Example: paused at 100 s and resumed at 450 s gives 350 > 300, so GameSessions
                // is reset to 0.
                if (Time.realtimeSinceStartup - lastPause > 300)
                {
                    PenguinAnalytics.GameSessions = 0;
                }
                
                if (!AppController.Instance.IgnoreNextAppUnpause)
                {
                    PLog.Info(TAG, "Starting app unpause routine", "OnApplicationPause");
                    ReturnedFromBackgroundProcess();
                }

                // The skip flag is cleared on every resume, whether it was set or not, so it
                // suppresses at most one unpause routine.
                AppController.Instance.IgnoreNextAppUnpause = false;
            }
            else
            {
                lastPause = Time.realtimeSinceStartup;
            }
        }

        private static void ReturnedFromBackgroundProcess()
        {
            // The first callback receives the task and an error, which is null on success. The
            // second callback shows the loading view. DoTask starts the task.
            new ReturnedFromBackgroundTask(
                (t, e) =>
                {
                    // giveUp switches the app to offline mode and reactivates the top view, if
                    // there is one.
                    UnityAction giveUp = () =>
                    {
                        AppController.Instance.OfflineModus = true;
                        ViewController.Instance.GetTopView()?.Reactivate();
                    };

                    if (e != null)
                    {
                        // retry shows the loading view and reruns the same task instance, so this
                        // callback also handles the retried result.
                        UnityAction retry = () =>
                        {
                            ViewController.Instance.ShowLoadingView();
                            t.DoTask();
                        };

                        if (AppDataManager.Instance.IsFirstRun)
                        {
                            // On first run the alert offers only retry, with no offline fallback.
                            AlertView.ShowInternetRequiredOnFirstRunAlert(retry);
                        }
                        else
                        {
                            // When already offline, or when AlertView does not treat the error as
                            // one to show, the error is dropped and the UI is restored.
                            if (!AppController.Instance.OfflineModus &&
                                AlertView.IsAlertViewError(e.Error))
                            {
                                AlertView.ShowServiceError(e.Error, giveUp, retry);
                            }
                            else
                            {
                                ViewController.Instance.GetTopView()?.Reactivate();
                                ViewController.Instance.HideLoadingView();
                            }
                        }
                    }
                    else
                    {
                        // On success, a service reported as not online triggers the maintenance
                        // alert, using the title and text from ApplicationInfo; in offline mode
                        // this is skipped.
                        if (!AppController.Instance.OfflineModus &&
                            !AppController.Instance.ApplicationInfo.WapitiOnline)
                        {
                            ApplicationInfo appInfo = AppController.Instance.ApplicationInfo;
                            AlertView.ShowMaintenanceAlert(giveUp, appInfo.WapitiTitle, appInfo.WapitiText);
                        }
                        else
                        {
                            ViewController.Instance.GetTopView()?.Reactivate();
                            ViewController.Instance.HideLoadingView();
                        }
                    }
                },
                () =>
                {
                    ViewController.Instance.ShowLoadingView();
                }).DoTask();
        }
    }
}
