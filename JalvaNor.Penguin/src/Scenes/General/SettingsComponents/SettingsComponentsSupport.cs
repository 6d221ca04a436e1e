/*
 * Support form panel that sends an email address and a message through Support.Send. The send
 * button starts disabled and is re-enabled only when the input validates. Listeners are attached
 * in OnEnable and detached in OnDisable. During a send, the button is swapped for an inline
 * loader, and both the success and failure callbacks swap it back before showing a localized
 * popup. The offline notice is shown at start according to the app's offline mode.
 */
using System;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using JalvaNor.Platypus.Localisation;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
	public class SettingsComponentsSupport : SettingsComponentsBase
	{
		// -------------------------------------------
		// Const
		// -------------------------------------------

        private const string SUPPORT_POPUP_TITLE = "settings.support.popup.title";
        private const string SUPPORT_POPUP_DESC = "settings.support.popup.description";
        private const string SUPPORT_POPUP_DESC_ERROR = "settings.support.popup.error";
        private const string SUPPORT_POPUP_DISMISS_BUTTON = "settings.support.popup.button.dismiss";


		// -------------------------------------------
		// Editor Vars
		// -------------------------------------------

		[SerializeField] private UIPenguinTextButtonAnchor btnSendAnchor;
		/// <summary>
		/// Resolved from btnSendAnchor in Awake; OnEnable and OnDisable rely on it already being
		/// set.
		/// </summary>
		private PenguinButton btnSend;
		/// <summary>
		/// Holds the current jump animation so that it can be completed before a new one starts.
		/// </summary>
		private Sequence btnSendSequence;
		
		[SerializeField] private TMP_InputField inputEmail;
		[SerializeField] private TMP_InputField inputMessage;
		
		[Header("Offline mode")]
		[SerializeField] private GameObject offlineModeView;

		// -------------------------------------------
		// Monobehaviors
		// -------------------------------------------

		protected override void Awake()
		{
			base.Awake();

			// Awake runs before OnEnable, so the button exists when OnEnable adds its click
			// listener.
			btnSend = btnSendAnchor.GetPrefabObject<PenguinButton>();
			// disable button (will be enabled through input validation)
			btnSend.interactable = false;
			btnSend.DisableInstant();
		}


		private void Start()
		{
			offlineModeView.gameObject.SetActive(AppController.Instance.OfflineModus);
		}


		private void OnEnable()
		{
			// Every listener added here is removed in OnDisable, so re-enabling the panel does not
			// stack duplicate handlers.
			btnSend.onClick.AddListener(SendSupport);
			
			// The default user has no stored address, so the email field is prefilled only for a
			// signed-in user.
			if (!UserManager.Instance.CurrentUser.IsDefaultUser)
			{
				UserManager.Instance.CurrentUser.GetDisplayNameAndEmail(out var _, out var email);
				// This assignment happens before the validation listeners are attached below, so
				// it does not itself run ValidateSendButton.
				inputEmail.text = email;
			}
			
			inputEmail.onValueChanged.AddListener(ValidateSendButton);
			inputMessage.onValueChanged.AddListener(ValidateSendButton);
		}


		private void OnDisable()
		{
			// Mirrors OnEnable.
			btnSend.onClick.RemoveListener(SendSupport);
			inputEmail.onValueChanged.RemoveListener(ValidateSendButton);
			inputMessage.onValueChanged.RemoveListener(ValidateSendButton);
		}

		// -------------------------------------------
		// Button Callbacks
		// -------------------------------------------

		private void SendSupport()
		{
			// The returned loader must be handed back to SwapLoaderBack on every outcome, which
			// both callbacks do before showing their popup.
			var loader = InlineLoaderUtil.SwapLoader(btnSendAnchor.transform as RectTransform, LoaderPrefab);
			
			Support.Send(inputEmail.text, inputMessage.text, 
				() =>
				{
					InlineLoaderUtil.SwapLoaderBack(btnSendAnchor.transform as RectTransform, loader);
					PopupView.Show(
						LanguageManager.Instance.GetLocalisedString(SUPPORT_POPUP_TITLE),
						LanguageManager.Instance.GetLocalisedString(SUPPORT_POPUP_DESC),
						LanguageManager.Instance.GetLocalisedString(SUPPORT_POPUP_DISMISS_BUTTON),
						// clear the message form field so user can see if it's sent again
						() => inputMessage.text = ""
					);
				}, 
				ex =>
				{
					// Errors are logged with the exception and then shown as a generic localized
					// error popup; the typed message is left intact.
					PLog.Exception("[SettingsSupport] Failed to send support request", ex);
					InlineLoaderUtil.SwapLoaderBack(btnSendAnchor.transform as RectTransform, loader);
					PopupView.Show(
						LanguageManager.Instance.GetLocalisedString(SUPPORT_POPUP_TITLE),
						LanguageManager.Instance.GetLocalisedString(SUPPORT_POPUP_DESC_ERROR),
						LanguageManager.Instance.GetLocalisedString(SUPPORT_POPUP_DISMISS_BUTTON), null
					);
				});
		}


		private void ValidateSendButton(string arg0)
		{
			bool wasInteractive = btnSend.interactable;
			btnSend.interactable = ValidationUtil.IsValidEmail(inputEmail.text) && !string.IsNullOrEmpty(inputMessage.text);

			// Animates only on an actual change of state, not on every keystroke.
			if (wasInteractive != btnSend.interactable)
			{
				// Kill(true) completes the previous jump before the new one starts, so the button
				// does not stay offset mid-jump.
				btnSendSequence?.Kill(true);
				// DOTween jump back to local zero, with a jump power of 15, one jump, over 0.25
				// seconds.
				btnSendSequence = btnSend.transform.DOLocalJump(Vector3.zero, 15, 1, .25f);
			}
		}
	}
}
