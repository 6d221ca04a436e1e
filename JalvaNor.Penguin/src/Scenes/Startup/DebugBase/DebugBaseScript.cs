/*
 * Debug start screen controls. Buttons reset the stored legal acceptance and first-run flag, clear
 * the covers cache, log out the user, or load the "base" scene. A toggle and a dropdown change
 * fullscreen settings, and each change reapplies the current width and height through
 * Screen.SetResolution. Any exception from the screen calls is written to the console and shown in
 * txtLog instead of propagating.
 */
using System;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Source.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Startup.DebugBase
{
    public class DebugBaseScript : MonoBehaviour
    {
        [SerializeField] private Toggle toggleFullscreen;
        [SerializeField] private TMP_Dropdown dropdownFullscreenMode;
        [SerializeField] private TextMeshProUGUI txtLog;

        private void Awake()
        {
            // Starts with an empty log, so it shows only errors raised in this session.
            txtLog.text = "";

            try
            {
                // Starts in borderless fullscreen-window mode, then syncs the toggle to the actual
                // fullscreen state.
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                toggleFullscreen.isOn = Screen.fullScreen;
                Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                txtLog.text = e.Message + "\n" + e.StackTrace;
            }
            
        }

        public void ClearLegal()
        {
            // Clears the accepted legal version and sets first run, then persists both with Save.
            AppDataManager.Instance.AcceptedLegalVersion = null;
            AppDataManager.Instance.IsFirstRun = true;
            AppDataManager.Instance.Save();
        }

        public void ClearCoversCache()
        {
            StorageManager.Instance.ClearCoversCache();
        }

        public void LogoutUser()
        {
            UserManager.Instance.Logout();
        }

        public void StartApp()
        {
            SceneManager.LoadScene("base");
        }

        public void OnFullscreenChanged(bool fullscreen)
        {
            try
            {
                Screen.fullScreen = fullscreen;
                    
                // Reapplies the current size with the new fullscreen flag so the change takes
                // effect at the present resolution.
                Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                txtLog.text = e.Message + "\n" + e.StackTrace;
            }
        }

        public void OnFullscreenModeChanged(int value)
        {
            try
            {
                // Dropdown order: 0 FullScreenWindow, 1 Windowed, 2 MaximizedWindow, 3
                // ExclusiveFullScreen; any other value falls back to FullScreenWindow.
                switch (value)
                {
                    case 0:
                        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                        break;

                    case 1:
                        Screen.fullScreenMode = FullScreenMode.Windowed;
                        break;

                    case 2:
                        Screen.fullScreenMode = FullScreenMode.MaximizedWindow;
                        break;

                    case 3:
                        Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
                        break;
                    
                    default:
                        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
                        break;
                }

                // This overload takes the mode rather than a bool, so the chosen mode is applied
                // at the current size.
                Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreenMode);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                txtLog.text = e.Message + "\n" + e.StackTrace;
            }
        }
    }
}
