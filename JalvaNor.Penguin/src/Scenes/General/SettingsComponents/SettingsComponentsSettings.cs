/*
 * Builds the settings panel by hiding every settings block and then letting each setup method bind
 * one block's toggle to a boolean key in SettingsManager and show that block again. Each toggle
 * first takes its stored value through SetValueInstant and then gets a listener that writes the
 * new value and saves at once. Some listeners also notify other parts of the app through the
 * window UI event, the catalog reload flag or a cursor switch. The parental lock block works
 * differently: its toggle only mirrors ParentalLock state, a separate button changes the lock, and
 * a subscription made in Awake and removed in OnDestroy keeps the toggle in step.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Parental;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
	public class SettingsComponentsSettings : SettingsComponentsBase
	{
		[SerializeField]
		private UIPenguinToggleAnchor fullscreenToggleAnchor;

		[Header("General")]
		[SerializeField]
		private SettingsBlockView fullscreenBlock;

		[SerializeField]
		private SettingsBlockView showWindowUIBlock;

		[SerializeField]
		private SettingsBlockView parentalLockBlock;

		[SerializeField]
		private SettingsBlockView pushNotificationsBlock;

		[SerializeField]
		private SettingsBlockView customCursorBlock;

		/// <summary>
		/// Click target for the parental lock. The block's toggle gets no listener in this class,
		/// so this button is the only way this panel changes the lock.
		/// </summary>
		[SerializeField]
		private Button parentalLockButton;

		[Header("Catalog")]
		[SerializeField]
		private SettingsBlockView hideNoSubCatalogsBlock;

		[SerializeField]
		private SettingsBlockView showOnlyDownloadedBooksBlock;

		[SerializeField]
		private SettingsBlockView showScanButtonBlock;

		[SerializeField]
		private SettingsBlockView allowPurchaseBlock;

		[SerializeField]
		private SettingsBlockView allowDownloadBlock;

		[SerializeField]
		private SettingsBlockView allowBorrowBlock;

		[Header("Watching")]
		[SerializeField]
		private SettingsBlockView watchSettingsBlock;

		[SerializeField]
		private SettingsBlockView watchInvertLanguagesBlock;

		[Header("Reading")]
		[SerializeField]
		private SettingsBlockView readSettingsBlock;

		[Header("Theatre")]
		[SerializeField]
		private SettingsBlockView theatreSaveBlock;

		[Header("Drawing")]
		[SerializeField]
		private SettingsBlockView drawPrintBlock;

		[SerializeField]
		private SettingsBlockView drawSaveBlock;

		[SerializeField]
		private SettingsBlockView drawShareBlock;

		[SerializeField]
		private SettingsBlockView drawShareMobileBlock;

		/// <summary>
		/// Order matters here. SetAllActive(false) must run before the setup calls, because each
		/// setup call reactivates its own block. Blocks whose setup method has an empty body
		/// therefore stay hidden: fullscreen, push notifications, invert languages, draw print,
		/// draw share and draw share mobile.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			SetAllActive(isOn: false);
			Fullscreen();
			WindowUi();
			ParentLock();
			PushNotifications();
			UseCustomCursor();
			HideNoSubscriptionCatalogs();
			ShowOnlyDownloadedBooks();
			ShowScanButton();
			AllowPurchase();
			AllowDownload();
			AllowBorrow();
			WatchSettings();
			WatchInvertLanguages();
			ReadSettings();
			TheatreSave();
			DrawPrint();
			DrawSave();
			DrawShare();
			DrawShareMobile();
			// Subscribed after ParentLock has set the toggle's first value, so lock changes made
			// later anywhere, such as through ParentalLockView, are reflected in the toggle.
			ParentalLock.OnAccessChanged += ParentalLockOnAccessChanged;
		}

		/// <summary>
		/// Removes the handler added in Awake. Without this, the event would keep calling
		/// ParentalLockOnAccessChanged on this destroyed component and its stale toggle.
		/// </summary>
		private void OnDestroy()
		{
			ParentalLock.OnAccessChanged -= ParentalLockOnAccessChanged;
		}

		/// <summary>
		/// Shows or hides the GameObjects of all nineteen blocks in one pass. Awake calls it only
		/// with false, as a reset before the setup methods run.
		/// </summary>
		private void SetAllActive(bool isOn)
		{
			fullscreenBlock.gameObject.SetActive(isOn);
			showWindowUIBlock.gameObject.SetActive(isOn);
			parentalLockBlock.gameObject.SetActive(isOn);
			pushNotificationsBlock.gameObject.SetActive(isOn);
			customCursorBlock.gameObject.SetActive(isOn);
			hideNoSubCatalogsBlock.gameObject.SetActive(isOn);
			showOnlyDownloadedBooksBlock.gameObject.SetActive(isOn);
			showScanButtonBlock.gameObject.SetActive(isOn);
			allowPurchaseBlock.gameObject.SetActive(isOn);
			allowDownloadBlock.gameObject.SetActive(isOn);
			allowBorrowBlock.gameObject.SetActive(isOn);
			watchSettingsBlock.gameObject.SetActive(isOn);
			watchInvertLanguagesBlock.gameObject.SetActive(isOn);
			readSettingsBlock.gameObject.SetActive(isOn);
			theatreSaveBlock.gameObject.SetActive(isOn);
			drawPrintBlock.gameObject.SetActive(isOn);
			drawSaveBlock.gameObject.SetActive(isOn);
			drawShareBlock.gameObject.SetActive(isOn);
			drawShareMobileBlock.gameObject.SetActive(isOn);
		}

		private void Fullscreen()
		{
		}

		/// <summary>
		/// This is the pattern the toggle setups below follow: read the stored key, apply it with
		/// SetValueInstant, then attach the listener. Because the listener is attached after the
		/// initial set, loading the stored value cannot run the save handler through this listener.
		/// Every change is saved immediately rather than when the panel closes.
		/// </summary>
		private void WindowUi()
		{
			PenguinToggle prefabObject = showWindowUIBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_show_window_ui"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_show_window_ui", isOn);
				SettingsManager.Instance.Save();
				// Lets listeners of the window UI event refresh when this flag flips.
				// ShowScanButton raises the same event for its own key.
				EventController.WindowUISettingChanged();
			});
			showWindowUIBlock.gameObject.SetActive(value: true);
		}

		private void ParentLock()
		{
			// Reads the lock state once at setup; later changes arrive through
			// ParentalLockOnAccessChanged.
			parentalLockBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>().SetValueInstant(ParentalLock.IsLocked);
			parentalLockButton.onClick.AddListener(ParentalLockClicked);
			parentalLockBlock.gameObject.SetActive(value: true);
		}

		private void PushNotifications()
		{
		}

		/// <summary>
		/// Besides storing the flag, this switches the active cursor right away. True selects the
		/// arrow through SetCursorArrow, and false falls back to the system default cursor.
		/// </summary>
		private void UseCustomCursor()
		{
			PenguinToggle prefabObject = customCursorBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_use_custom_cursor"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_use_custom_cursor", isOn);
				SettingsManager.Instance.Save();
				if (isOn)
				{
					CursorController.Instance.GetCursorBehaviour().SetCursorArrow();
				}
				else
				{
					CursorController.Instance.GetCursorBehaviour().SetCursorSystemDefault();
				}
			});
			customCursorBlock.gameObject.SetActive(value: true);
		}

		private void HideNoSubscriptionCatalogs()
		{
			PenguinToggle prefabObject = hideNoSubCatalogsBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_hide_no_subscription_catalogs"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_hide_no_subscription_catalogs", isOn);
				SettingsManager.Instance.Save();
				// Sets a static flag on CatalogView instead of rebuilding the catalog here.
				// ShowOnlyDownloadedBooks sets the same flag, so either filter toggle marks the
				// catalog for reload.
				CatalogView.reloadCatalog = true;
			});
			hideNoSubCatalogsBlock.gameObject.SetActive(value: true);
		}

		private void ShowOnlyDownloadedBooks()
		{
			PenguinToggle prefabObject = showOnlyDownloadedBooksBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_show_only_downloaded_books"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_show_only_downloaded_books", isOn);
				SettingsManager.Instance.Save();
				CatalogView.reloadCatalog = true;
			});
			showOnlyDownloadedBooksBlock.gameObject.SetActive(value: true);
		}

		private void ShowScanButton()
		{
			PenguinToggle prefabObject = showScanButtonBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_show_catalog_scan_button"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_show_catalog_scan_button", isOn);
				SettingsManager.Instance.Save();
				// Unlike the two catalog filters above, this key raises the window UI event rather
				// than setting the catalog reload flag.
				EventController.WindowUISettingChanged();
			});
			showScanButtonBlock.gameObject.SetActive(value: true);
		}

		/// <summary>
		/// The purchase, download and borrow toggles only store and save their keys. No event or
		/// flag is raised, so any code that acts on these keys must read them itself.
		/// </summary>
		private void AllowPurchase()
		{
			PenguinToggle prefabObject = allowPurchaseBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_purchase"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_allow_purchase", isOn);
				SettingsManager.Instance.Save();
			});
			allowPurchaseBlock.gameObject.SetActive(value: true);
		}

		private void AllowDownload()
		{
			PenguinToggle prefabObject = allowDownloadBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_download"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_allow_download", isOn);
				SettingsManager.Instance.Save();
			});
			allowDownloadBlock.gameObject.SetActive(value: true);
		}

		private void AllowBorrow()
		{
			PenguinToggle prefabObject = allowBorrowBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_allow_borrow"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_allow_borrow", isOn);
				SettingsManager.Instance.Save();
			});
			allowBorrowBlock.gameObject.SetActive(value: true);
		}

		/// <summary>
		/// Like the permission toggles, the watch, read, theatre save and draw save setups only
		/// store and save their keys, with no further notification.
		/// </summary>
		private void WatchSettings()
		{
			PenguinToggle prefabObject = watchSettingsBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_watch_settings"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_watch_settings", isOn);
				SettingsManager.Instance.Save();
			});
			watchSettingsBlock.gameObject.SetActive(value: true);
		}

		private void WatchInvertLanguages()
		{
		}

		private void ReadSettings()
		{
			PenguinToggle prefabObject = readSettingsBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_read_settings"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_read_settings", isOn);
				SettingsManager.Instance.Save();
			});
			readSettingsBlock.gameObject.SetActive(value: true);
		}

		private void TheatreSave()
		{
			PenguinToggle prefabObject = theatreSaveBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_theatre_save"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_theatre_save", isOn);
				SettingsManager.Instance.Save();
			});
			theatreSaveBlock.gameObject.SetActive(value: true);
		}

		private void DrawPrint()
		{
		}

		private void DrawSave()
		{
			PenguinToggle prefabObject = drawSaveBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>();
			prefabObject.SetValueInstant(SettingsManager.Instance.GetBooleanSetting("settings_settings_draw_save"));
			prefabObject.onValueChanged.AddListener(delegate(bool isOn)
			{
				SettingsManager.Instance.SetBooleanSetting("settings_settings_draw_save", isOn);
				SettingsManager.Instance.Save();
			});
			drawSaveBlock.gameObject.SetActive(value: true);
		}

		private void DrawShare()
		{
		}

		private void DrawShareMobile()
		{
		}

		/// <summary>
		/// Handler for ParentalLock.OnAccessChanged that sets the toggle without user interaction;
		/// for example, locked = true turns it on. It uses SetValueInstant, as the setup does.
		/// </summary>
		private void ParentalLockOnAccessChanged(bool locked)
		{
			parentalLockBlock.ToggleAnchor.GetPrefabObject<PenguinToggle>().SetValueInstant(locked);
		}

		/// <summary>
		/// When the lock is on, a click unlocks at once through ForceUnlock without opening any
		/// view. When it is off, the click opens ParentalLockView, and the toggle changes only once
		/// OnAccessChanged fires.
		/// </summary>
		private void ParentalLockClicked()
		{
			if (ParentalLock.IsLocked)
			{
				ParentalLock.ForceUnlock();
			}
			else
			{
				ViewController.Instance.OpenView<ParentalLockView>(null);
			}
		}
	}
}
