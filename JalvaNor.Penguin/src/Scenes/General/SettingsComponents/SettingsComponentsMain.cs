/*
 * Drives the top-level settings menu. A list of category buttons forwards each activation through
 * OnCategoryActivated to whoever owns the panel. Around it sit an account block, a parental-lock
 * notice, a messages label with an unread count and a QR tool block. Awake wires the buttons, sets
 * the login labels, hides the Subscriptions entry when nothing is active or activatable, and
 * applies the current lock state; OnDestroy undoes those subscriptions. OnEnable and OnDisable
 * pair a second set of subscriptions for notifications, the notice button and the accounts
 * container, so those follow the panel's visibility.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.General.Landing;
using JalvaNor.Penguin.Scenes.General.Parental;
using JalvaNor.Penguin.Scenes.General.Scan;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public class SettingsComponentsMain : SettingsComponentsBase
    {
        [Header("Categories")]
        [SerializeField] private List<SettingsMainButton> buttons     = null;
        [SerializeField] private GameObject               parentalLockNotice      = null;
        [SerializeField] private Button                   btnDisableParentalNotice = null;

        /// <summary>
        /// Raised with a category and its component panel whenever a button in buttons fires, or
        /// when SetDefaultCategory picks one; with no subscriber nothing happens.
        /// </summary>
        public Action<SettingsCategory, SettingsComponentsBase> OnCategoryActivated;

        private const string ACCOUNT_LOGGED_IN = "settings.accounts.logged-in-user";

        private const string ACCOUNT_NOT_LOGGED_IN = "settings.accounts.not-logged-in-user";

        private const string ACCOUNT_LOG_IN = "settings.accounts.log-in";

        private const string ACCOUNT_LOG_OUT = "settings.accounts.log-out";

        /// <summary>
        /// Used as a String.Format pattern with the unread count as its single argument, while the
        /// plain key below is shown when the count is not positive.
        /// </summary>
        private const string UNREAD_MESSAGES = "settings.main.category.messages.unread";

        private const string MESSAGES = "settings.main.category.messages";

        [SerializeField] private Button                      loginButton       = null;
        [SerializeField] private LocalisableTextMeshProUGUI  loginButtonLabel  = null;
        [SerializeField] private GameObject                  loggedInAccountsContainer = null;
        [SerializeField] private LocalisableTextMeshProUGUI  loggedInTitle     = null;
        [SerializeField] private TextMeshProUGUI             loggedInDisplayName = null;
        [SerializeField] private TextMeshProUGUI             messagesLabel = null;
        /// <summary>
        /// Shown only when a picture or avi subscription activation for "library" is valid at the
        /// time Awake runs.
        /// </summary>
        [SerializeField] private GameObject                  qrToolBlock = null;


        protected override void Awake()
        {
            base.Awake();
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].OnCategoryActivated += OnCategoryActivatedCallback;
            }
            // Login labels and the subscription check run only here, so they reflect the user and
            // activations as they were when the panel woke.
            CheckLoginState();
            CheckSubscriptions();
            loginButton.onClick.AddListener(OnLoginButtonClick);
            // Applies the current lock state before subscribing, so the panel starts correct
            // without waiting for a change; this handler stays subscribed until OnDestroy, unlike
            // ParentalLockAccessChanged, which follows OnEnable and OnDisable.
            ParentalLockOnAccessChanged(ParentalLock.IsLocked);
            ParentalLock.OnAccessChanged += ParentalLockOnAccessChanged;

            // hide qr tool if there are no subscriptions to choose from
                    WapitiActivation pictureSubscriptionActivation = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Picture, "library");
                    // Both lookups pass "library" as the second argument, unlike
                    // CheckSubscriptions, which passes null for the same subscription types.
                    WapitiActivation aviSubscriptionActivation = ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Avi, "library");
                    if (pictureSubscriptionActivation != null || aviSubscriptionActivation != null)
            {
                qrToolBlock.SetActive(true);
            }
            else
            {
                  qrToolBlock.SetActive(false);
                    
                }
        }

        private void OnEnable()
        {
            // Seeds the label with the current count before subscribing, so it is right even if no
            // change event arrives while the panel is enabled.
            UnreadNotificationChanged(NotificationManager.Instance.UnreadNotificationCount);
            btnDisableParentalNotice.onClick.AddListener(DisableParentalLock);
            NotificationManager.Instance.UnreadNotificationChanged += UnreadNotificationChanged;
            ParentalLock.OnAccessChanged += ParentalLockAccessChanged;
            // Subscribing first and then applying the current state makes the accounts container
            // match the lock as soon as the panel is shown.
            ParentalLockAccessChanged(ParentalLock.IsLocked);
        }

        /// <summary>
        /// The null check lets the panel run when no accounts container is assigned.
        /// </summary>
        private void ParentalLockAccessChanged(bool isLocked)
        {
            if (loggedInAccountsContainer != null)
                loggedInAccountsContainer.SetActive(!isLocked);
        }

        /// <summary>
        /// Removes exactly what OnEnable added, so enabling the panel again does not stack
        /// duplicate handlers.
        /// </summary>
        private void OnDisable()
        {
            btnDisableParentalNotice.onClick.RemoveListener(DisableParentalLock);
            NotificationManager.Instance.UnreadNotificationChanged -= UnreadNotificationChanged;
            ParentalLock.OnAccessChanged -= ParentalLockAccessChanged;
        }

        private void OnDestroy()
        {
            for(int i = 0; i < buttons.Count; i++)
            {
                buttons[i].OnCategoryActivated -= OnCategoryActivatedCallback;
            }
            loginButton.onClick.RemoveListener(OnLoginButtonClick);
            ParentalLock.OnAccessChanged -= ParentalLockOnAccessChanged;
        }

        private void OnCategoryActivatedCallback(SettingsCategory category, SettingsComponentsBase component)
        {
            OnCategoryActivated?.Invoke(category, component);
        }

        /// <summary>
        /// Fires OnCategoryActivated for the first button whose category matches, as a click would,
        /// without changing selection visuals; if none matches nothing is raised. Example: with
        /// buttons [Accounts, Messages], SetDefaultCategory(Messages) invokes once with the
        /// Messages button and its ComponentsBase.
        /// </summary>
        public void SetDefaultCategory(SettingsCategory category)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                if(buttons[i].Category == category)
                {
                    OnCategoryActivated?.Invoke(buttons[i].Category, buttons[i].ComponentsBase);
                    return;
                }
            }
        }
        /// <summary>
        ///     Set another button as selected but don't send the callback
        /// </summary>
        public void SetSelectedCategory(SettingsCategory category)
        {
            // Every button gets an explicit state: matching ones are selected and all others
            // deselected, so a category with no button deselects every button.
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].SetSelected(buttons[i].Category == category);
            }
        }

        public void SetArrowEnabled(bool enabled)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].SetArrowEnabled(enabled);
            }
        }

        /// <summary>
        /// A default user goes straight to LandingView, while any other user is logged out first;
        /// both paths clear the view history after opening LandingView.
        /// </summary>
        private void OnLoginButtonClick()
        {
            if (UserManager.Instance.CurrentUser.IsDefaultUser)
            {
                ViewController.Instance.OpenView<LandingView>(null);
                ViewController.Instance.ClearHistory();
            }
            else
            {
                UserManager.Instance.Logout();
                ViewController.Instance.OpenView<LandingView>(null);
                ViewController.Instance.ClearHistory();
            }
        }

        /// <summary>
        /// For the default user the display name is hidden and the Accounts button is made
        /// non-interactive with its arrow off; otherwise the display name is shown and the email
        /// returned with it is not used.
        /// </summary>
        private void CheckLoginState()
        {
            if (UserManager.Instance.CurrentUser.IsDefaultUser)
            {
                loginButtonLabel.SetKey(ACCOUNT_LOG_IN);
                loggedInTitle.SetKey(ACCOUNT_NOT_LOGGED_IN);
                loggedInDisplayName.gameObject.SetActive(false);
                SettingsMainButton settingsVouchersButton = GetButtonByCategory(SettingsCategory.Accounts);
                if (settingsVouchersButton != null)
                {
                    settingsVouchersButton.GetComponent<Button>().interactable = false;
                    settingsVouchersButton.SetArrowEnabled(false);
                }
            }
            else
            {
                string displayName, email;
                UserManager.Instance.CurrentUser.GetDisplayNameAndEmail(out displayName, out email);
                loginButtonLabel.SetKey(ACCOUNT_LOG_OUT);
                loggedInTitle.SetKey(ACCOUNT_LOGGED_IN);
                loggedInDisplayName.text = displayName;
            }
        }

        /// <summary>
        /// Hides the Subscriptions button only when all four checks come up empty: no valid picture
        /// or avi activation and no activatable picture or avi license. Any hit returns early and
        /// leaves the button alone. Example: no activations but one activatable avi license returns
        /// at the fourth check, so the entry stays visible.
        /// </summary>
        private void CheckSubscriptions()
        {
            if (ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Picture, null) != null)
            {
                return;
            }

            if (ActivationsManager.Instance.GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Avi, null) != null)
            {
                return;
            }

            if (LicensesManager.Instance.GetActivatableSubscriptionLicenses(WapitiProduct.WapitiProductSubscriptionType.Picture).Count > 0)
            {
                return;
            }

            if (LicensesManager.Instance.GetActivatableSubscriptionLicenses(WapitiProduct.WapitiProductSubscriptionType.Avi).Count > 0)
            {
                return;
            }

            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].Category == SettingsCategory.Subscriptions)
                {
                    buttons[i].gameObject.SetActive(false);
                }
            }
        }


        /// <summary>
        /// Returns the first button whose Category matches, or null when none does, so callers such
        /// as CheckLoginState must check for null.
        /// </summary>
        public SettingsMainButton GetButtonByCategory(SettingsCategory category)
        {
            for (int i = 0; i < buttons.Count; i++)
            {
                if (buttons[i].Category == category)
                {
                    return buttons[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Locking shows the notice, hides the login button and locks only the buttons marked
        /// Lockable; unlocking clears the lock on every button, Lockable or not.
        /// </summary>
        private void ParentalLockOnAccessChanged(bool locked)
        {
            if (locked)
            {
                parentalLockNotice.SetActive(true);
                loginButton.gameObject.SetActive(false);

                for (int i = 0; i < buttons.Count; i++)
                {
                    if (buttons[i].Lockable)
                    {
                        buttons[i].SetParentalLock(true);
                    }
                }
            }
            else
            {
                parentalLockNotice.SetActive(false);
                loginButton.gameObject.SetActive(true);
                for (int i = 0; i < buttons.Count; i++)
                {
                    buttons[i].SetParentalLock(false);
                }
            }
        }

        /// <summary>
        /// The notice button only opens ParentalLockView; this panel changes its own state solely
        /// through its OnAccessChanged handlers.
        /// </summary>
        private void DisableParentalLock()
        {
            ViewController.Instance.OpenView<ParentalLockView>(null);
        }
        
        /// <summary>
        /// A positive count uses the unread pattern filled with the count, while zero or a negative
        /// count falls back to the plain messages label. Example: 3 unread gives the unread text
        /// formatted with 3.
        /// </summary>
        private void UnreadNotificationChanged(int unreadMessages)
        {
            if (unreadMessages > 0)
            {
                messagesLabel.text = String.Format(LanguageManager.Instance.GetLocalisedString(UNREAD_MESSAGES), unreadMessages);
            }
            else
            {
                messagesLabel.text = LanguageManager.Instance.GetLocalisedString(MESSAGES);
            }
        }
    }
}
