/*
 * Drives the top menu bar: menu, scan and quit buttons, a logo and an alert icon. Scan and quit
 * are shown only when both the caller's flag and a user setting allow it, and UpdateState
 * recomputes this when fullscreen or window settings change. The alert icon shows when there are
 * unread notifications, an update is available or there is no internet connection. Event handlers
 * are attached in Awake and detached in OnDestroy.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Scenes.General.Scan;
using JalvaNor.Penguin.Scenes.General.Settings;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Views;

using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.UI.Controls
{
	public class PenguinMenubar : MonoBehaviour
	{
		/// <summary>
		/// Both flags start false, but Awake does not call UpdateState, so scan and quit keep their
		/// scene state until a setter or an event runs.
		/// </summary>
		private bool           showQuitButton;
		private bool           showScanButton;
		[SerializeField] private PenguinButton btnMenu;
		[SerializeField] private RectTransform iconAlert;
		[SerializeField] private RectTransform logo;
		[SerializeField] private PenguinButton btnScan;
		[SerializeField] private PenguinButton btnQuit;

		private void Awake()
		{
			EventController.OnFullscreenChanged      += EventController_OnFullscreenChanged;
			EventController.OnWindowUISettingChanged += EventController_OnWindowUiSettingChanged;

			// Default actions. The Set*Action methods remove them along with any other listeners.
			btnMenu.onClick.AddListener(() => ViewController.Instance.OpenView<SettingsView>());
			btnScan.onClick.AddListener(() => ViewController.Instance.OpenView<ScanView>());
			btnQuit.onClick.AddListener(Application.Quit);

			// Sets the alert icon before subscribing, so it is correct even if the unread count
			// never changes.
			UpdateNotificationState();
			NotificationManager.Instance.UnreadNotificationChanged += UnreadNotificationChanged;
		}

		private void UpdateState()
		{
			// A button is visible only when its flag and its setting are both true.
			btnQuit.gameObject.SetActive(showQuitButton && SettingsManager.Instance.GetBooleanSetting("settings_settings_show_window_ui"));
			btnScan.gameObject.SetActive(showScanButton && SettingsManager.Instance.GetBooleanSetting("settings_settings_show_catalog_scan_button"));
		}

		private void EventController_OnWindowUiSettingChanged()
		{
			UpdateState();
		}

		private void EventController_OnFullscreenChanged()
		{
			UpdateState();
		}

		private void OnDestroy()
		{
			NotificationManager.Instance.UnreadNotificationChanged -= UnreadNotificationChanged;

			EventController.OnFullscreenChanged      -= EventController_OnFullscreenChanged;
			EventController.OnWindowUISettingChanged -= EventController_OnWindowUiSettingChanged;
		}

		private void UnreadNotificationChanged(int count)
		{
			// The count argument is ignored; the full alert state is recomputed from all three
			// sources.
			UpdateNotificationState();
		}

		private void UpdateNotificationState()
		{
			bool enabled = false;
			// Any one condition is enough: with zero unread notifications, no update available but
			// no internet, the icon still shows.
			enabled |= NotificationManager.Instance.UnreadNotificationCount > 0;
			enabled |= AppController.Instance.ApplicationInfo.UpdateAvailable;
			enabled |= !ConnectionController.HasInternet();
			
			iconAlert.gameObject.SetActive(enabled);
		}

		public bool IsInteractable
		{
			get
			{
				// Needs a CanvasGroup on the same object; without one GetComponent returns null
				// and both accessors throw.
				return GetComponent<CanvasGroup>()
				   .blocksRaycasts;
			}

			set
			{
				GetComponent<CanvasGroup>()
				   .blocksRaycasts = value;
			}
		}

		public bool IsMenuButtonVisible
		{
			get { return btnMenu.gameObject.activeSelf; }
			set { btnMenu.gameObject.SetActive(value); }
		}

		public bool IsScanButtonVisible
		{
			// The getter reports whether the button is active, which can differ from the flag just
			// set when the setting hides it.
			get { return btnScan.gameObject.activeSelf; }
			set
			{
				showScanButton = value;
				UpdateState();
			}
		}

		public bool IsLogoVisible
		{
			get { return logo.gameObject.activeSelf; }
			set { logo.gameObject.SetActive(value); }
		}

		public bool IsQuitButtonVisible
		{
			get { return btnQuit.gameObject.activeSelf; }
			set
			{
				showQuitButton = value;
				UpdateState();
			}
		}

		public void SetMenuButtonAction(UnityAction action)
		{
			// Replaces the default SettingsView action set in Awake.
			btnMenu.onClick.RemoveAllListeners();
			btnMenu.onClick.AddListener(action);
		}

		public void SetScanButtonAction(UnityAction action)
		{
			btnScan.onClick.RemoveAllListeners();
			btnScan.onClick.AddListener(action);
		}

		public void SetQuitButtonAction(UnityAction action)
		{
			btnQuit.onClick.RemoveAllListeners();
			btnQuit.onClick.AddListener(action);
		}
	}
}
