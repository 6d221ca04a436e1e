/*
 * Fills the linked-accounts section of the settings screen from the current user's accounts and
 * offers a button that opens an external account-management page. On wake it looks up four account
 * keys in turn. Each account that is found writes its display name and email contact into its row,
 * and each missing one hides its row entirely. The manage button is shown only when the app info
 * holds a non-empty URL. Its click handler is attached while the component is enabled and detached
 * while it is disabled.
 */
#region

using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public class SettingsComponentsAccounts : SettingsComponentsBase
    {
        [Header("Managing")] [SerializeField] private Button manageAccountsButton;

        [Header("Evrovo")] [SerializeField] private RectTransform evrovoLinkedAccount;
        [SerializeField] private TextMeshProUGUI evrovoName;
        [SerializeField] private TextMeshProUGUI evrovoEmail;

        [Header("Facebook")] [SerializeField] private RectTransform facebookLinkedAccount;
        [SerializeField] private TextMeshProUGUI facebookName;
        [SerializeField] private TextMeshProUGUI facebookEmail;

        [Header("Google")] [SerializeField] private RectTransform googleLinkedAccount;
        [SerializeField] private TextMeshProUGUI googleName;
        [SerializeField] private TextMeshProUGUI googleEmail;

        [Header("Selmerex")] [SerializeField] private RectTransform selmerexLinkedAccount;
        [SerializeField] private TextMeshProUGUI selmerexName;
        [SerializeField] private TextMeshProUGUI selmerexEmail;

        protected override void Awake()
        {
            // Runs the base setup first, so the back button is wired before the rows are filled.
            base.Awake();

            // The "proprietary" account fills the Evrovo row, and its name is built from first
            // name and last name.
            var evrovoUser = UserManager.Instance.CurrentUser.GetAccount("proprietary");
            // A missing account hides the whole row instead of showing blank labels, and the same
            // pattern repeats for each account key below.
            if (evrovoUser != null)
            {
                evrovoName.text = evrovoUser.Data["firstname"] + " " + evrovoUser.Data["lastname"];
                // When the account has no email contact, the null-conditional yields null, so the
                // email label gets no address.
                evrovoEmail.text = evrovoUser.GetContact("email")?.Value;
            }
            else
            {
                evrovoLinkedAccount.gameObject.SetActive(false);
            }

            var facebookUser = UserManager.Instance.CurrentUser.GetAccount("facebook");
            if (facebookUser != null)
            {
                // The nickname from the account data is used as the name, and a null nickname
                // falls back to an empty string.
                facebookName.text = facebookUser.Data["nickname"] ?? "";
                facebookEmail.text = facebookUser.GetContact("email")?.Value;
            }
            else
            {
                facebookLinkedAccount.gameObject.SetActive(false);
            }

            var googleUser = UserManager.Instance.CurrentUser.GetAccount("google");
            if (googleUser != null)
            {
                // This row takes the account's username instead of an entry from its data map.
                googleName.text = googleUser.Username;
                googleEmail.text = googleUser.GetContact("email")?.Value;
            }
            else
            {
                googleLinkedAccount.gameObject.SetActive(false);
            }

            var selmerexUser = UserManager.Instance.CurrentUser.GetAccount("selmerex");
            if (selmerexUser != null)
            {
                selmerexName.text = selmerexUser.Data["nickname"] ?? "";
                selmerexEmail.text = selmerexUser.GetContact("email")?.Value;
            }
            else
            {
                selmerexLinkedAccount.gameObject.SetActive(false);
            }

            // The button is hidden when the URL is null or empty, since a click would have no page
            // to open. This is decided once, on wake.
            manageAccountsButton.gameObject.SetActive(!string.IsNullOrEmpty(AppController.Instance.ApplicationInfo.ManageAccountsUrl));
        }


        #region Events

        private void OnEnable()
        {
            // Adding here and removing in OnDisable keeps a single listener attached across
            // repeated enable and disable cycles.
            manageAccountsButton.onClick.AddListener(ManageAccountsClick);
        }

        private void OnDisable()
        {
            manageAccountsButton.onClick.RemoveListener(ManageAccountsClick);
        }

        private void ManageAccountsClick()
        {
            // The URL is read again at click time and handed to the platform to open outside the
            // app.
            Application.OpenURL(AppController.Instance.ApplicationInfo.ManageAccountsUrl);
        }
        #endregion
    }
}
