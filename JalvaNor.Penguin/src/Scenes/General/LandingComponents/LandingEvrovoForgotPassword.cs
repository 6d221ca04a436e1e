/*
 * Runs the forgot-password flow. It validates the typed email, then calls the forgot-password
 * service in a coroutine while a loader replaces the Send button. Afterwards it swaps the input
 * for either a success notification or an account-not-found notification. Start sets the initial
 * visibility, wires the buttons and keeps Send disabled until text is typed. Register and Return
 * lock the controls and raise events for the owner. EnableUiView locks every input while the
 * request runs and unlocks them when the coroutine ends.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.Utils;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.General.LandingComponents
{
	public class LandingEvrovoForgotPassword : LandingComponentBase
	{
		[SerializeField] private RectTransform inputContainer = null;
		[SerializeField] private UiItemBase forgotPasswordInstructions = null;
		[SerializeField] private UIPenguinInputFieldAnchor anchorTxtEmail = null;
		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnRegister = null;
		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnReturn = null;
		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnSend = null;
		[SerializeField] private TextMeshProUGUI anchorLblInstruction = null;
		[SerializeField] private NotificationContainer notificationContainer = null;

		#region Events
		public event Action OnRegisterClicked;
		public event Action OnLoginClicked;
		#endregion
		

		private void Start()
		{
			// The initial state is set without animation. Input and Send are shown; the
			// notification, Return, Register, instruction label and instructions stay hidden until
			// a result arrives.
			SetItemActive(inputContainer.GetComponent<UiItemBase>(), true, false);
			SetItemActive(anchorBtnSend.GetComponent<UiItemBase>(), true, false);
			SetItemActive(notificationContainer.GetComponent<UiItemBase>(), false, false);

			SetItemActive(anchorBtnReturn.GetComponent<UiItemBase>(), false, false);
			SetItemActive(anchorBtnRegister.GetComponent<UiItemBase>(), false, false);
			SetItemActive(anchorLblInstruction.GetComponent<UiItemBase>(), false, false);
			SetItemActive(forgotPasswordInstructions, false, false);

			PenguinTextButton btnSend = anchorBtnSend.GetPrefabObject();
			btnSend.SetOnClick(SendForgotPassword);
			// Send stays disabled until OnInputChanged sees a non-empty email.
			btnSend.IsEnabled = false;


			anchorBtnRegister.GetPrefabObject().SetOnClick(() =>
			{
				// Nothing in this class re-enables the controls after this, other than a later
				// send request finishing.
				EnableUiView(false);
				OnRegisterClicked?.Invoke();
			});

			anchorBtnReturn.GetPrefabObject().SetOnClick(() =>
			{
				EnableUiView(false);
				OnLoginClicked?.Invoke();
			});

			anchorTxtEmail.GetPrefabObject().SetOnValueChanged(a =>
			{
				OnInputChanged();
			});

			// The email input is capped at 100 characters.
			anchorTxtEmail.GetPrefabObject().CharacterLimit = 100;
		}


		private void SendForgotPassword()
		{
			PenguinInputField pif = anchorTxtEmail.GetPrefabObject();
			string email = pif.Text;
			// An empty or malformed email skips the service call and only marks the field invalid;
			// OnInputChanged clears that mark on the next edit.
			if (!string.IsNullOrEmpty(email) && ValidationUtil.IsValidEmail(email))
			{
				EnableUiView(false);
				StartCoroutine(InternalSendForgotPassword(email));
			}
			else
				pif.IsValid = false;
		}

		private IEnumerator InternalSendForgotPassword(string email)
		{			
			RectTransform button = anchorBtnSend.transform as RectTransform;
			// The loader comes from the base class prefab and takes the Send button's place. The
			// returned instance is needed later to swap back or cancel.
			InlineLoader loader = InlineLoaderUtil.SwapLoader(button, LoaderPrefab);			
			ServiceCall serviceCall = ServiceManager.CreateForgotPassword(email, 0f);
			yield return serviceCall.CallService();
			if (serviceCall.ServiceResult.ServiceException != null)
			{				
				// USER_NOT_FOUND and USER_DISABLED both lead to the account-not-found view once
				// the button is restored. Any other error shows the generic exception dialog and
				// restores Send.
				if (Equals(serviceCall.ServiceResult.ServiceException.Error, ServiceError.USER_NOT_FOUND) || Equals(serviceCall.ServiceResult.ServiceException.Error, ServiceError.USER_DISABLED))
				{					
					InlineLoaderUtil.SwapLoaderBack(button, loader, () =>
					{
						ShowAccountNotFound(email);
					});
				}
				else
				{
					AppController.Instance.ShowExceptionDialog(serviceCall.ServiceResult.ServiceException);
					InlineLoaderUtil.SwapLoaderBack(button, loader);
				}
			}
			else
			{
				// On success the loader is cancelled instead of swapped back, and the success view
				// appears in its completion callback.
				InlineLoaderUtil.CancelLoader(button, loader, false, () =>
				{
					ShowValidationMailSent(email);
				});
			}

			// This runs for every outcome, without waiting for the loader callbacks above.
			EnableUiView(true);
		}

		private void ShowValidationMailSent(string email)
		{
			// Input and Send animate out, then the success notification appears with the email
			// formatted into its localised text, along with Return and the instructions.
			SetItemActive(inputContainer.GetComponent<UiItemBase>(), false, true);
			SetItemActive(anchorBtnSend.GetComponent<UiItemBase>(), false, true);

			notificationContainer.ShowNotification(NotificationContainer.Type.Ok, LanguageManager.Instance.GetLocalisedString("landing.evrovo.forgotpassword.label.ok.title"), string.Format(LanguageManager.Instance.GetLocalisedString("landing.evrovo.forgotpassword.label.ok.text"), email));

			SetItemActive(anchorBtnReturn.GetComponent<UiItemBase>(), true, true);
			SetItemActive(forgotPasswordInstructions, true, true);
		}

		private void ShowAccountNotFound(string email)
		{
			// In the error view, the input is hidden and the instruction label is filled before it
			// animates in. Register and Return are shown and Send is hidden.
			SetItemActive(inputContainer.GetComponent<UiItemBase>(), false, true);
			SetItemActive(anchorBtnRegister.GetComponent<UiItemBase>(), false, true);

			notificationContainer.ShowNotification(NotificationContainer.Type.Error, LanguageManager.Instance.GetLocalisedString("landing.evrovo.forgotpassword.label.error.title"), string.Format(LanguageManager.Instance.GetLocalisedString("landing.evrovo.forgotpassword.label.error.text"), email));
			anchorLblInstruction.text = LanguageManager.Instance.GetLocalisedString("landing.evrovo.forgotpassword.label.error.instructions");
			
			SetItemActive(anchorLblInstruction.GetComponent<UiItemBase>(), true, true);
			SetItemActive(anchorBtnRegister.GetComponent<UiItemBase>(), true, true);
			SetItemActive(anchorBtnReturn.GetComponent<UiItemBase>(), true, true);
			SetItemActive(anchorBtnSend.GetComponent<UiItemBase>(), false, true);
		}
		
		private void OnInputChanged()
		{
			// Any edit re-enables Send when the text is non-empty, and clears the invalid mark set
			// by SendForgotPassword.
			anchorBtnSend.GetPrefabObject().IsEnabled = anchorTxtEmail.GetPrefabObject().Text.Length > 0;
			anchorTxtEmail.GetPrefabObject().IsValid = true;
		}
		
		private void EnableUiView(bool enabled)
		{
			anchorTxtEmail.GetPrefabObject().IsEnabled = enabled;
			anchorBtnRegister.GetPrefabObject().IsEnabled = enabled;
			anchorBtnReturn.GetPrefabObject().IsEnabled = enabled;
			anchorBtnSend.GetPrefabObject().IsEnabled = enabled;
		}
	}
}
