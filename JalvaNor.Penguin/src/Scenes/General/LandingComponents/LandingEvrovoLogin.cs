/*
 * Logs in with email and password through UserManager while a loader replaces the pressed button.
 * On success it loads the catalog, activations and licenses in that order, then raises
 * OnLoginComplete; a failing load is only logged, so the chain continues. Failures branch by
 * service error. Alert-view errors offer an offline fallback or a retry, an unverified account
 * gets resend and try-again buttons, credential errors mark the fields invalid, and anything else
 * shows the generic exception dialog.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Alert;
using JalvaNor.Penguin.Scenes.General.Catalog;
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
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.LandingComponents
{
	public class LandingEvrovoLogin : LandingComponentBase
	{
		private const string TAG = "LandingEvrovoLogin";

		[Header("Input")]
		[SerializeField] private RectTransform inputContainer = null;
		[SerializeField] private UIPenguinInputFieldAnchor anchorTxtEmail = null;
		[SerializeField] private UIPenguinInputFieldAnchor anchorTxtPassword = null;
		[SerializeField] private Button btnForgotPassword = null;
		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnLogin = null;

		[SerializeField] private GameObject errorNotificationContainer = null;
		[SerializeField] private TextMeshProUGUI errorNotificationLabel = null;
		[Header("Notifications")]
		[SerializeField] private NotificationContainer notificationContainer = null;
		
		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnRegister = null;
		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnResendValidation = null;
		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnTryAgain = null;

		/// <summary>
		/// Login captures these values and ActualLogin reuses them. The alert retry therefore logs
		/// in again with the stored values, not the current field text.
		/// </summary>
		private string userEmail = null;
		private string userPassword = null;
		/// <summary>
		/// This is the button the loader replaced; it is cleared when validation stops the attempt.
		/// </summary>
		private RectTransform currentLoginButton;

		#region Events
		public event Action OnRegisterClicked;
		public event Action OnForgotPasswordClicked;
		public event Action OnLoginComplete;
		#endregion
		

		private void Start()
		{
			// The initial state is set without animation. Input, Login and Register are shown; the
			// notification, Resend and Try Again stay hidden until a login reports an unverified
			// account.
			SetItemActive(inputContainer.GetComponent<UiItemBase>(), true, false);
			SetItemActive(anchorBtnLogin.GetComponent<UiItemBase>(), true, false);
			SetItemActive(anchorBtnRegister.GetComponent<UiItemBase>(), true, false);
			SetItemActive(notificationContainer.GetComponent<UiItemBase>(), false, false);

			SetItemActive(anchorBtnResendValidation.GetComponent<UiItemBase>(), false, false);
			SetItemActive(anchorBtnTryAgain.GetComponent<UiItemBase>(), false, false);


			anchorBtnLogin.GetPrefabObject().SetOnClick(() =>
			{
				Login(anchorBtnLogin.transform as RectTransform);
			});
			// Login stays disabled until both fields contain text.
			anchorBtnLogin.GetPrefabObject().IsEnabled = false;

			// Try Again runs the same Login path, but the loader then replaces this button instead
			// of Login.
			anchorBtnTryAgain.GetPrefabObject().SetOnClick(() =>
			{
				Login(anchorBtnTryAgain.transform as RectTransform);
			});


			anchorBtnRegister.GetPrefabObject().SetOnClick(() =>
			{
				EnableView(false);
				OnRegisterClicked?.Invoke();
			});

			anchorBtnResendValidation.GetPrefabObject().SetOnClick(ResendValidationMail);

			btnForgotPassword.onClick.AddListener(() =>
			{
				EnableView(false);
				OnForgotPasswordClicked?.Invoke();
			});
			
			anchorTxtEmail.GetPrefabObject().SetOnValueChanged(a =>
			{
				OnInputChanged();
			});

			anchorTxtPassword.GetPrefabObject().SetOnValueChanged(a =>
			{
				OnInputChanged();
			});

			// The email is limited to 100 characters and the password to 50.
			anchorTxtEmail.GetPrefabObject().CharacterLimit = 100;
			anchorTxtPassword.GetPrefabObject().CharacterLimit = 50;

			// Starts in the normal state: both fields valid, Forgot Password and Login shown, the
			// error container hidden and any notification cleared.
			ToggleLoginActive(true);
		}

		private void Login(RectTransform button)
		{
			currentLoginButton = button;
			userEmail = anchorTxtEmail.GetPrefabObject().Text;
			userPassword = anchorTxtPassword.GetPrefabObject().Text;

			// Empty input only logs a warning and returns, with no visible feedback. Login is
			// disabled while a field is empty, but Try Again is not, so this guard can still be
			// reached.
			if (string.IsNullOrEmpty(userEmail) || string.IsNullOrEmpty(userPassword))
			{
				PLog.Warning(TAG, "Email or password is null or empty", "Login");
				currentLoginButton = null;
				return;
			}

			if (!ValidationUtil.IsValidEmail(userEmail))
			{
				// An invalid email marks only the email field, not the password.
				ShowLoginError(LanguageManager.Instance.GetLocalisedString("landing.evrovo.login.error.invalid_email"), true, false);
				PLog.Warning(TAG, "Email is invalid", "Login");
				currentLoginButton = null;
				return;
			}
					
			ActualLogin(button);
		}

		private void ActualLogin(RectTransform button)
		{
			// The view is locked for the request. Each failure branch re-enables it, while the
			// success path keeps it locked until OnGetLicensesComplete.
			EnableView(false);
			
			InlineLoader loader = InlineLoaderUtil.SwapLoader(button, LoaderPrefab);

			// Only the password is trimmed; the email is sent as typed.
			UserManager.Instance.LoginUser(userEmail, userPassword.Trim(), serviceException =>
			{
				if (serviceException != null)
				{

					// Alert-view errors are checked first and return early. After the loader is
					// cancelled, the alert gets a callback that switches to offline mode and opens
					// the catalog, and a second callback that calls ActualLogin again with the
					// stored button.
					if (AlertView.IsAlertViewError(serviceException.Error))
					{
						InlineLoaderUtil.CancelLoader(button, loader, true, () =>
						{
							EnableView(true);

							ServiceError serviceError = serviceException.Error;
							UnityAction errorButtonCallback = () =>
							{
								AppController.Instance.OfflineModus = true;
								ViewController.Instance.ShowLoadingView();
								ViewController.Instance.OpenView<CatalogView>();
							};
							AlertView.ShowServiceError(serviceError, errorButtonCallback, () => { ActualLogin(currentLoginButton); });
						});


						return;
					}
					// Unverified accounts get the resend and try-again view rather than an error
					// message.
					if (Equals(serviceException.Error, ServiceError.USER_NOT_VERIFIED))
					{
						InlineLoaderUtil.CancelLoader(button, loader, false, () =>
						{
							EnableView(true);
							ShowNotValidated(userEmail);
						});
					}
					else if (Equals(serviceException.Error, ServiceError.USER_NOT_FOUND) || Equals(serviceException.Error, ServiceError.USER_DISABLED) || Equals(serviceException.Error, ServiceError.USER_NOT_AUTHENTICATED))
						InlineLoaderUtil.CancelLoader(button, loader, false, () =>
						{
							// Not-found, disabled and not-authenticated errors show the error's
							// localised message. ShowLoginError's defaults mark both fields
							// invalid.
							EnableView(true);
							ShowLoginError(serviceException.Error.GetLocalizedErrorMessage());
						});
					else
					{
						// Other errors restore the original button instead of cancelling the
						// loader.
						AppController.Instance.ShowExceptionDialog(serviceException);
						InlineLoaderUtil.SwapLoaderBack(button, loader);
						EnableView(true);
					}
				}
				else
				{
					//proceed with loading the catalog + activations
					InlineLoaderUtil.SwapLoaderBack(loader);
					
					// The loading view is shown before the chained requests start.
					ViewController.Instance.ShowLoadingView();
					
					CatalogManager.Instance.LoadCatalog(OnLoadCatalogComplete);
				}
			}, true);
		}

		private void OnLoadCatalogComplete(ServiceException serviceException)
		{
			if (serviceException != null)
			{
				PLog.Exception(TAG, "LoadCatalog failed", serviceException, "OnLoadCatalogComplete");
			}
			
			ActivationsManager.Instance.GetActivations(OnGetActivationsComplete);
		}

		private void OnGetActivationsComplete(ServiceException serviceException)
		{
			if (serviceException != null)
			{
				PLog.Exception(TAG, "[GetActivations failed", serviceException, "OnGetActivationsComplete");
			}

			LicensesManager.Instance.GetLicenses(OnGetLicensesComplete);
		}
		
		private void OnGetLicensesComplete(ServiceException serviceException)
		{
			if (serviceException != null)
			{
				PLog.Exception(TAG, "GetLicenses failed", serviceException, "OnGetLicensesComplete");
			}
			
			// Re-enables the view and raises OnLoginComplete even if any of the three loads
			// failed.
			EnableView(true);
			OnLoginComplete?.Invoke();
		}
		
		private IEnumerator InternalResendValidationMail(string email)
		{			
			RectTransform button = anchorBtnResendValidation.transform as RectTransform;
			InlineLoader loader = InlineLoaderUtil.SwapLoader(button, LoaderPrefab);			
			ServiceCall serviceCall = ServiceManager.CreateResendValidationMail(email, 0f);
			yield return serviceCall.CallService();
			if (serviceCall.ServiceResult.ServiceException != null)
			{
				AppController.Instance.ShowExceptionDialog(serviceCall.ServiceResult.ServiceException);
				InlineLoaderUtil.SwapLoaderBack(button, loader);
			}
			else
			{
				// On success the loader isn't swapped back here; ShowValidationMailSent hides the
				// resend button instead.
				ShowValidationMailSent(email);
			}

			EnableView(true);
		}

		private void ResendValidationMail()
		{
			EnableView(false);
			// This uses the current email field text, not the userEmail stored at login time.
			StartCoroutine(InternalResendValidationMail(anchorTxtEmail.GetPrefabObject().Text));
		}

		private void OnInputChanged()
		{
			ToggleLoginActive(true);
			// Any edit first restores the normal state, clearing error marks and messages. It then
			// enables Login only when both fields have text.
			anchorBtnLogin.GetPrefabObject().IsEnabled = anchorTxtEmail.GetPrefabObject().Text.Length > 0 && anchorTxtPassword.GetPrefabObject().Text.Length > 0;
		}

		private void ShowLoginError(string error, bool showInvalidEmail = true, bool showInvalidPassword = true)
		{
			// Switching off hides Forgot Password and Login and shows the error container. Login
			// stays hidden until the next edit calls ToggleLoginActive(true).
			ToggleLoginActive(false);

			if (showInvalidEmail)
				anchorTxtEmail.GetPrefabObject().IsValid = false;

			if (showInvalidPassword)
				anchorTxtPassword.GetPrefabObject().IsValid = false;

			errorNotificationLabel.text = error;

			// The layout is rebuilt because the label's new text can change its size.
			RedoLayout();
		}

		private void ToggleLoginActive(bool isEnabled)
		{
			// Invalid marks are cleared here, before ShowLoginError may set them again.
			anchorTxtEmail.GetPrefabObject().IsValid = true;
			anchorTxtPassword.GetPrefabObject().IsValid = true;

			SetItemActive(btnForgotPassword.GetComponent<UiItemBase>(), isEnabled, true);
			SetItemActive(anchorBtnLogin.GetComponent<UiItemBase>(), isEnabled, true);
			SetItemActive(errorNotificationContainer.GetComponent<UiItemBase>(), !isEnabled, true);
			notificationContainer.HideNotification();
		}

		private void ShowNotValidated(string email)
		{
			// Input and Register are replaced by a warning that includes the email. The Try Again
			// button calls Login, which rereads the hidden fields.
			SetItemActive(inputContainer.GetComponent<UiItemBase>(), false, true);
			SetItemActive(anchorBtnRegister.GetComponent<UiItemBase>(), false, true);

			notificationContainer.ShowNotification(NotificationContainer.Type.Warning, LanguageManager.Instance.GetLocalisedString("landing.evrovo.login.error.not_validated.title"), string.Format(LanguageManager.Instance.GetLocalisedString("landing.evrovo.login.error.not_validated.text"), email));

			SetItemActive(anchorBtnResendValidation.GetComponent<UiItemBase>(), true, true);
			SetItemActive(anchorBtnTryAgain.GetComponent<UiItemBase>(), true, true);
		}

		private void ShowValidationMailSent(string email)
		{
			notificationContainer.ShowNotification(NotificationContainer.Type.Ok, LanguageManager.Instance.GetLocalisedString("landing.evrovo.login.label.validation_sent.title"), string.Format(LanguageManager.Instance.GetLocalisedString("landing.evrovo.login.label.validation_sent.text"), email));
			// Only Resend is hidden; Try Again stays available.
			SetItemActive(anchorBtnResendValidation.GetComponent<UiItemBase>(), false, true);
		}
	}
}
