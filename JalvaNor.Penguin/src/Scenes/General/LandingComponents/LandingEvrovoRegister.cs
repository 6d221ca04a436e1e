/*
 * Drives a registration form on the landing screen: it collects name, email, country and password,
 * checks them locally, and sends a register request through a service call run as a coroutine.
 * Start sets the initial visibility, wires every button and field, and fills the country dropdown
 * from the locale list. It keeps parallel arrays so that a dropdown index maps back to a locale
 * key. When the service answers, the same panel switches between result states (account already
 * exists, registered, not validated, validation mail sent) by toggling items and showing a
 * notification. Login and resend-validation calls reuse the email and password fields, and
 * EnableView locks every control while a call is pending. Two events hand control back to the
 * owner: one when the user chooses to log in with an existing account, and one after a successful
 * login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.Utils;
using JalvaNor.Platypus.Localisation;
using UnityEngine;
using LocaleManager = JalvaNor.Penguin.Source.Managers.LocaleListManager;

namespace JalvaNor.Penguin.Scenes.General.LandingComponents
{
    public class LandingEvrovoRegister : LandingComponentBase
    {
        [Header("Input")]
        [SerializeField]
        private RectTransform inputContainer;
        
        [SerializeField]
        private UIPenguinInputFieldAnchor anchorTxtFirstname;
        [SerializeField]
        private UIPenguinInputFieldAnchor anchorTxtLastname;
        [SerializeField]
        private UIPenguinInputFieldAnchor anchorTxtEmail;
        [SerializeField]
        private UIPenguinDropdownFieldAnchor anchorTxtCountry;
        [SerializeField]
        private UIPenguinInputFieldAnchor anchorTxtPassword;
        [SerializeField]
        private UIPenguinInputFieldAnchor anchorTxtPasswordConfirm;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnRegister;
        
        [Header("Bottom")]
        [SerializeField]
        private UiItemBase bottomView;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnRegisterNew;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnLoginExisting;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnResendValidation;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnLogin;
        [SerializeField]
        private TMPro.TextMeshProUGUI anchorLblInstruction;

        [Header("Notification")] 
        [SerializeField]
        private GameObject errorNotificationContainer;
        
        [SerializeField] 
        private NotificationContainer notificationContainer;

        /// <summary>
        /// Locale keys in the order they were enumerated from the locale list. Index i pairs with
        /// localeDescriptions[i] and with dropdown option i, so the dropdown's Value is used
        /// directly as an index into this array.
        /// </summary>
        private string[] locales;
        /// <summary>
        /// Display texts used as dropdown options; only read while the options are built in Start.
        /// </summary>
        private string[] localeDescriptions;

        /// <summary>
        /// Raised after the view is disabled, when the user picks the button to log in with an
        /// existing account, so the owner can switch panels.
        /// </summary>
        public event Action OnLoginClicked;
        
        /// <summary>
        /// Raised only after a login succeeds, from the loader-cancel callback in LoginUser.
        /// </summary>
        public event Action OnLoginComplete;

        private void Start()
        {
            // Initial state: only the input container and register button are shown. The error
            // container, notification, instruction label and all follow-up buttons start hidden.
            SetItemActive(inputContainer.GetComponent<UiItemBase>(), true, false);
            SetItemActive(anchorBtnRegister.GetComponent<UiItemBase>(), true, false);
            SetItemActive(errorNotificationContainer.GetComponent<UiItemBase>(), false, false);
            SetItemActive(anchorBtnRegisterNew.GetComponent<UiItemBase>(), false, false);
            SetItemActive(notificationContainer.GetComponent<UiItemBase>(), false, false);
            SetItemActive(anchorBtnLogin.GetComponent<UiItemBase>(), false, false);
            SetItemActive(anchorBtnLoginExisting.GetComponent<UiItemBase>(), false, false);
            SetItemActive(anchorBtnResendValidation.GetComponent<UiItemBase>(), false, false);
            SetItemActive(anchorLblInstruction.GetComponent<UiItemBase>(), false, false);
            
            // The bottom view is hidden instantly here and is revealed later with SetVisibility
            // when a result state is shown.
            bottomView.SetInstantVisibility(false);

            anchorBtnLoginExisting.GetPrefabObject().SetOnClick(() =>
            {
                this.EnableView(false);
                OnLoginClicked?.Invoke();
            });

            PenguinTextButton registerButton = this.anchorBtnRegister.GetPrefabObject();
            registerButton.SetOnClick(this.RegisterUser);
            // The register button stays disabled until OnInputChanged finds every field non-empty.
            registerButton.IsEnabled = false;

            this.anchorBtnRegisterNew.GetPrefabObject().SetOnClick(() =>
            {
                this.ToggleRegisterActive(true);
            });

            this.anchorBtnResendValidation.GetPrefabObject().SetOnClick(this.ResendValidationMail);
            this.anchorBtnLogin.GetPrefabObject().SetOnClick(this.LoginUser);

            // Every field change goes to OnInputChanged, which re-evaluates the register button
            // and clears earlier validation marks.
            this.anchorTxtFirstname.GetPrefabObject().SetOnValueChanged(a => this.OnInputChanged());
            this.anchorTxtLastname.GetPrefabObject().SetOnValueChanged(a => this.OnInputChanged());
            this.anchorTxtEmail.GetPrefabObject().SetOnValueChanged(a => this.OnInputChanged());
            this.anchorTxtCountry.GetPrefabObject().SetOnValueChanged(a => this.OnInputChanged());
            this.anchorTxtPassword.GetPrefabObject().SetOnValueChanged(a => this.OnInputChanged());
            this.anchorTxtPasswordConfirm.GetPrefabObject().SetOnValueChanged(a => this.OnInputChanged());

            // Names and email are capped at 100 characters, and both password fields at 50.
            this.anchorTxtFirstname.GetPrefabObject().CharacterLimit = 100;
            this.anchorTxtLastname.GetPrefabObject().CharacterLimit = 100;
            this.anchorTxtEmail.GetPrefabObject().CharacterLimit = 100;
            this.anchorTxtPassword.GetPrefabObject().CharacterLimit = 50;
            this.anchorTxtPasswordConfirm.GetPrefabObject().CharacterLimit = 50;

            // The list is copied into the two arrays while it is loaded; after Unload only the
            // arrays are used.
            LocaleManager.Instance.Load();
            locales = new string[LocaleManager.Instance.LocaleList.Count];
            localeDescriptions = new string[LocaleManager.Instance.LocaleList.Count];
            int i = 0;
            // Each key and its description are written at the same index i, which keeps the arrays
            // aligned. With two entries, the second enumerated key lands at locales[1] and its
            // description at localeDescriptions[1].
            foreach (string locale in LocaleManager.Instance.LocaleList.Keys)
            {
                locales[i] = locale;
                localeDescriptions[i] = LocaleManager.Instance.LocaleList[locale];
                i++;
            }
            LocaleManager.Instance.Unload();

            var options = new List<TMPro.TMP_Dropdown.OptionData>();
            // Options are added in array order, so option index 1 shows localeDescriptions[1], and
            // selecting it makes RegisterUser send locales[1].
            for (var index = 0; index < locales.Length; ++index)
            {
                TMPro.TMP_Dropdown.OptionData optionData = new TMPro.TMP_Dropdown.OptionData(localeDescriptions[index]); 
                options.Add(optionData);
            }
            this.anchorTxtCountry.GetPrefabObject().SetOptions(options);
        }
        
        /// <summary>
        /// Validates the form locally and, if it passes, locks the view and starts the register
        /// coroutine. If it fails, the error notification is shown and the register button stays
        /// hidden until the next input change.
        /// </summary>
        public void RegisterUser()
        {
            bool isValidated = true;

            string firstname = this.anchorTxtFirstname.GetPrefabObject().Text.Trim();
            string lastname = this.anchorTxtLastname.GetPrefabObject().Text.Trim();
            string email = this.anchorTxtEmail.GetPrefabObject().Text.Trim();
            // The dropdown Value indexes the locales array built in Start.
            string locale = this.locales[this.anchorTxtCountry.GetPrefabObject().Value];
            string password = this.anchorTxtPassword.GetPrefabObject().Text.Trim();

            if (!ValidationUtil.IsValidEmail(email))
            {
                // The chained assignment marks the field invalid and clears isValidated in one
                // step; no later check sets it back to true.
                isValidated = this.anchorTxtEmail.GetPrefabObject().IsValid = false;
            }

            if (!ValidationUtil.IsValidPassword(password))
            {
                isValidated = this.anchorTxtPassword.GetPrefabObject().IsValid = false;
            }

            // A mismatch marks both password fields invalid.
            if (!password.Equals(this.anchorTxtPasswordConfirm.GetPrefabObject().Text))
            {
                isValidated = this.anchorTxtPassword.GetPrefabObject().IsValid = false;
                this.anchorTxtPasswordConfirm.GetPrefabObject().IsValid = false;
            }
            
            // An empty first name, last name, locale or password also fails, even if the email and
            // password checks passed.
            isValidated = isValidated &&
                          firstname.Length > 0 && lastname.Length > 0 && locale.Length > 0 && password.Length > 0;

            if (!isValidated)
            {
                SetItemActive(errorNotificationContainer.GetComponent<UiItemBase>(), true, true);
                // With false, ToggleRegisterActive hides the register button but leaves the error
                // container shown. OnInputChanged later calls it with true, which hides the error
                // again.
                this.ToggleRegisterActive(false);
                return;
            }

            this.EnableView(false);

            this.StartCoroutine(this.InternalRegisterUser(firstname, lastname, email, locale, password));
        }

        /// <summary>
        /// Replaces the register button with a loader while the service call runs, then picks the
        /// result state from the outcome. EnableView(true) runs on every path after the branch.
        /// </summary>
        private IEnumerator InternalRegisterUser(string firstname, string lastname, string email, string locale, string password)
        {
            RectTransform button = anchorBtnRegister.transform as RectTransform;
            var loader = InlineLoaderUtil.SwapLoader(button, LoaderPrefab);
            ServiceCall serviceCall = ServiceManager.CreateRegisterUser(firstname, lastname, email, locale, password);
            yield return serviceCall.CallService();

            if (serviceCall.ServiceResult.ServiceException != null)
            {
                // A duplicate email or duplicate username both lead to the account-already-exists
                // state. Any other error shows the app's exception dialog and restores the button.
                if (serviceCall.ServiceResult.ServiceException.Error == ServiceError.USER_DUPLICATE_EMAIL ||
                    serviceCall.ServiceResult.ServiceException.Error == ServiceError.USER_DUPLICATE_USERNAME)
                {
                    InlineLoaderUtil.CancelLoader(button, loader, false, () => { this.ShowAccountAlreadyExists(email); });
                }
                else
                {
                    App.AppController.Instance.ShowExceptionDialog(serviceCall.ServiceResult.ServiceException);
                    InlineLoaderUtil.SwapLoaderBack(button, loader);
                }
            }
            else
            {
                InlineLoaderUtil.CancelLoader(button, loader, false, () => { this.ShowRegisteredSucces(email); });        
            }

            this.EnableView(true);
        }
        
        /// <summary>
        /// Logs in with the email and password still held in the register fields, so after a
        /// successful registration the user can log in without retyping.
        /// </summary>
        private void LoginUser()
        {
            this.EnableView(false);

            string email = anchorTxtEmail.GetPrefabObject().Text;
            string password = anchorTxtPassword.GetPrefabObject().Text;
            
            RectTransform button = anchorBtnLogin.transform as RectTransform;
            var loader = InlineLoaderUtil.SwapLoader(button, LoaderPrefab);
            
            // Only the password is trimmed here. The result arrives in the callback, which also
            // re-enables the view on every branch.
            UserManager.Instance.LoginUser(email, password.Trim(), serviceException =>
            {
                if (serviceException != null)
                {
                    // An unverified account shows the warning notification with the resend and
                    // login buttons instead of the exception dialog.
                    if (serviceException.Error == ServiceError.USER_NOT_VERIFIED)
                    {
                        InlineLoaderUtil.SwapLoaderBack(button, loader, () => { this.ShowNotValidated(email); });
                    }
                    else
                    {
                        App.AppController.Instance.ShowExceptionDialog(serviceException);
                        InlineLoaderUtil.SwapLoaderBack(button, loader);
                    }
                }
                else
                {
                    InlineLoaderUtil.CancelLoader(button, loader, false, () => { OnLoginComplete?.Invoke(); });
                }

                this.EnableView(true);
            });
        }

        /// <summary>
        /// Sends the validation mail to the address currently in the email field, with the view
        /// locked until the call ends.
        /// </summary>
        private void ResendValidationMail()
        {
            this.EnableView(false);
            this.StartCoroutine(this.internalResendValidationMail(this.anchorTxtEmail.GetPrefabObject().Text));
        }

        private IEnumerator internalResendValidationMail(string email)
        {
            RectTransform button = anchorBtnResendValidation.transform as RectTransform;
            var loader = InlineLoaderUtil.SwapLoader(button, LoaderPrefab);
            ServiceCall serviceCall = ServiceManager.CreateResendValidationMail(email);
            yield return serviceCall.CallService();

            // On failure the button is restored so the user can retry. On success
            // ShowValidationMailSent hides the resend button, while login stays available.
            if (serviceCall.ServiceResult.ServiceException != null)
            {
                App.AppController.Instance.ShowExceptionDialog(serviceCall.ServiceResult.ServiceException);
                InlineLoaderUtil.SwapLoaderBack(button, loader);
            }
            else
            {
                InlineLoaderUtil.CancelLoader(button, loader, false, () => { this.ShowValidationMailSent(email); });        
            }

            this.EnableView(true);
        }

        /// <summary>
        /// Returns the panel to the form state: the input container is shown, and the result
        /// notification, instruction label and follow-up register/login-existing buttons are
        /// hidden. The login and resend-validation buttons are not changed here.
        /// </summary>
        private void ToggleRegisterActive(bool enabled)
        {
            SetItemActive(anchorBtnRegister.GetComponent<UiItemBase>(), enabled);

            if (enabled)
            {
                // The error container is hidden only when enabling; when disabling, it is left as
                // the caller set it.
                SetItemActive(errorNotificationContainer.GetComponent<UiItemBase>(), false);
            }
            
            SetItemActive(inputContainer.GetComponent<UiItemBase>(), true);
            SetItemActive(notificationContainer.GetComponent<UiItemBase>(), false);
            SetItemActive(anchorBtnRegisterNew.GetComponent<UiItemBase>(), false);
            SetItemActive(anchorLblInstruction.GetComponent<UiItemBase>(), false);
            SetItemActive(anchorBtnLoginExisting.GetComponent<UiItemBase>(), false);
        }
        
        /// <summary>
        /// Hides the form and offers two ways on: register a different account (back to the form
        /// via ToggleRegisterActive(true)) or log in with the existing one.
        /// </summary>
        private void ShowAccountAlreadyExists(string email)
        {
            SetItemActive(inputContainer.GetComponent<UiItemBase>(), false);
            SetItemActive(anchorBtnRegister.GetComponent<UiItemBase>(), false);
            
            // The email is passed as the first format argument into the localised text.
            notificationContainer.ShowNotification(NotificationContainer.Type.Error,
                LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.error.account_already_exists.title"),
                string.Format(LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.error.account_already_exists.text"), email));

            anchorLblInstruction.text = LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.label.account_already_exists");
            SetItemActive(anchorLblInstruction.GetComponent<UiItemBase>(), true);
            SetItemActive(anchorBtnRegisterNew.GetComponent<UiItemBase>(), true);
            SetItemActive(anchorBtnLoginExisting.GetComponent<UiItemBase>(), true);

            this.bottomView.SetVisibility(true);
        }

        /// <summary>
        /// Hides the form and shows the login button. The email and password fields keep their
        /// text, which LoginUser reads.
        /// </summary>
        private void ShowRegisteredSucces(string email)
        {
            SetItemActive(inputContainer.GetComponent<UiItemBase>(), false);
            SetItemActive(anchorBtnRegister.GetComponent<UiItemBase>(), false);
            
            this.notificationContainer.ShowNotification(NotificationContainer.Type.Ok,
                LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.label.registered.title"),
                string.Format(LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.label.registered.text"), email));
            
            SetItemActive(anchorBtnResendValidation.GetComponent<UiItemBase>(), false);
            SetItemActive(anchorBtnLogin.GetComponent<UiItemBase>(), true);

            this.bottomView.SetVisibility(true);
        }

        private void ShowValidationMailSent(string email)
        {
            this.notificationContainer.ShowNotification(NotificationContainer.Type.Ok,
                LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.label.validation_sent.title"),
                string.Format(LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.label.validation_sent.text"), email));

            SetItemActive(anchorBtnResendValidation.GetComponent<UiItemBase>(), false);
        }

        /// <summary>
        /// Shown when login reports the account is not verified; both the resend and login buttons
        /// become available.
        /// </summary>
        private void ShowNotValidated(string email)
        {
            this.notificationContainer.ShowNotification(NotificationContainer.Type.Warning,
                LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.error.not_validated.title"),
                string.Format(LanguageManager.Instance.GetLocalisedString("landing.evrovo.register.error.not_validated.text"), email));

            SetItemActive(anchorBtnResendValidation.GetComponent<UiItemBase>(), true);
            SetItemActive(anchorBtnLogin.GetComponent<UiItemBase>(), true);
        }

        /// <summary>
        /// The register button is enabled only when all six inputs are non-empty. For the country,
        /// the selected option's display text is checked, not the locale key.
        /// </summary>
        private void OnInputChanged()
        {
            this.anchorBtnRegister.GetPrefabObject().IsEnabled = this.anchorTxtFirstname.GetPrefabObject().Text.Length > 0 &&
                                                                 this.anchorTxtLastname.GetPrefabObject().Text.Length > 0 &&
                                                                 this.anchorTxtEmail.GetPrefabObject().Text.Length > 0 &&
                                                                 this.anchorTxtCountry.GetPrefabObject().GetOptions()[this.anchorTxtCountry.GetPrefabObject().Value].text.Length > 0 &&
                                                                 this.anchorTxtPassword.GetPrefabObject().Text.Length > 0 &&
                                                                 this.anchorTxtPasswordConfirm.GetPrefabObject().Text.Length > 0;

            // Any edit clears the invalid marks set by RegisterUser.
            this.anchorTxtEmail.GetPrefabObject().IsValid = true;
            this.anchorTxtPassword.GetPrefabObject().IsValid = true;
            this.anchorTxtPasswordConfirm.GetPrefabObject().IsValid = true;

            // Also returns the panel to the form state, so editing after a failed check shows the
            // register button again and hides the error.
            this.ToggleRegisterActive(true);
        }

        /// <summary>
        /// Locks or unlocks every input and button on top of the base behaviour. Callers disable
        /// the view before each service call and enable it when the call returns.
        /// </summary>
        protected override void EnableView(bool isEnabled)
        {
            base.EnableView(isEnabled);
            
            anchorTxtFirstname.GetPrefabObject().IsEnabled = isEnabled;
            anchorTxtLastname.GetPrefabObject().IsEnabled = isEnabled;
            anchorTxtEmail.GetPrefabObject().IsEnabled = isEnabled;
            anchorTxtCountry.GetPrefabObject().IsEnabled = isEnabled;
            anchorTxtPassword.GetPrefabObject().IsEnabled = isEnabled;
            anchorTxtPasswordConfirm.GetPrefabObject().IsEnabled = isEnabled;
            // Enabling turns the register button on regardless of field contents; the next input
            // change recomputes it.
            anchorBtnRegister.GetPrefabObject().IsEnabled = isEnabled;
            anchorBtnRegisterNew.GetPrefabObject().IsEnabled = isEnabled;
            anchorBtnLoginExisting.GetPrefabObject().IsEnabled = isEnabled;
            anchorBtnResendValidation.GetPrefabObject().IsEnabled = isEnabled;
            anchorBtnLogin.GetPrefabObject().IsEnabled = isEnabled;
        }
    }
}
