/*
 * Settings section for content that offers a restore-purchases button on iPhone and macOS only. A
 * click shows the loading view and asks IAPManager to restore. The complete and failed events each
 * hide the loading view and show a popup with the same title and dismiss label but a success or
 * error description. Button and event subscriptions are paired in OnEnable and OnDisable, and
 * Awake switches the default panel toggle on when one is assigned.
 */
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Localisation;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public class SettingsComponentsContent : SettingsComponentsBase
    {
        /// <summary>
        /// Localisation keys for the restore popup; the title and dismiss keys are shared by both
        /// outcomes.
        /// </summary>
        private const string RESTORE_PURCHASES_TITLE = "iap.restore.title";
        private const string RESTORE_PURCHASES_DESC = "iap.restore.description";
        private const string RESTORE_PURCHASES_DESC_ERROR = "iap.restore.description.error";
        private const string RESTORE_PURCHASES_DISMISS_BUTTON = "iap.restore.dismiss";

        [Header("Buttons")]
        [SerializeField] private Button restorePurchasesButton;

        [Header("Toggles")]
        [SerializeField] private Toggle defaultPanel;

        protected override void Awake()
        {
            base.Awake();

            // Hidden on every other platform, including Windows and Android players.
            restorePurchasesButton.gameObject.SetActive(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor);

            if (defaultPanel != null)
            {
                defaultPanel.isOn = true;
            }
        }

        private void OnEnable()
        {
            restorePurchasesButton.onClick.AddListener(RestorePurchases);
            // Removed again in OnDisable, so each enable adds exactly one handler per event.
            IAPManager.Instance.OnRestorePurchasesComplete += OnRestorePurchasesComplete;
            IAPManager.Instance.OnRestorePurchasesFailed += OnRestorePurchasesFailed;
        }

        private void OnDisable()
        {
            restorePurchasesButton.onClick.RemoveListener(RestorePurchases);
            IAPManager.Instance.OnRestorePurchasesComplete -= OnRestorePurchasesComplete;
            IAPManager.Instance.OnRestorePurchasesFailed -= OnRestorePurchasesFailed;
        }

        private void RestorePurchases()
        {
            ViewController.Instance.ShowLoadingView();
            IAPManager.Instance.RestorePurchases();
        }

        private void OnRestorePurchasesComplete()
        {
            ViewController.Instance.HideLoadingView();
            PopupView.Show(LanguageManager.Instance.GetLocalisedString(RESTORE_PURCHASES_TITLE),
                LanguageManager.Instance.GetLocalisedString(RESTORE_PURCHASES_DESC),
                LanguageManager.Instance.GetLocalisedString(RESTORE_PURCHASES_DISMISS_BUTTON));
        }

        private void OnRestorePurchasesFailed()
        {
            ViewController.Instance.HideLoadingView();
            PopupView.Show(LanguageManager.Instance.GetLocalisedString(RESTORE_PURCHASES_TITLE),
                LanguageManager.Instance.GetLocalisedString(RESTORE_PURCHASES_DESC_ERROR),
                LanguageManager.Instance.GetLocalisedString(RESTORE_PURCHASES_DISMISS_BUTTON));
        }
    }
}
