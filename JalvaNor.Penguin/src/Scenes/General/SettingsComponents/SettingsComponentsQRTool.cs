/*
 * Settings panel whose start button opens QRToolView; it also shows an offline-mode view when the
 * app runs offline. Awake resolves the button from its anchor, which must happen before OnEnable
 * adds the click listener, and OnDisable removes the listener so it never stacks.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Scan;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public class SettingsComponentsQRTool : SettingsComponentsBase
    {
        [SerializeField] private UIPenguinTextButtonAnchor btnStartAnchor = null;
        
        private PenguinButton btnStart;

        [Header("Offline mode")]
        [SerializeField] private GameObject offlineModeView = null;
        
        protected override void Awake()
        {
            base.Awake();
            // The button is obtained from the anchor rather than serialized, so it has to be
            // fetched here before OnEnable uses it.
            btnStart = btnStartAnchor.GetPrefabObject<PenguinButton>();
        }

        private void Start()
        {
            offlineModeView.gameObject.SetActive(AppController.Instance.OfflineModus);
        }

        private void OnEnable()
        {
            btnStart.onClick.AddListener(StartScanClick);
        }
        private void OnDisable()
        {
            btnStart.onClick.RemoveListener(StartScanClick);
        }

        private void StartScanClick()
        {
            ViewController.Instance.OpenView<QRToolView>(null);
        }
    }
}
