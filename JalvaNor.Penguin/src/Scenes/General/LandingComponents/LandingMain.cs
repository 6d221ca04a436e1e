/*
 * Turns taps on the four landing choices into events for other code to handle. The two text
 * buttons are reached through their anchors, while the skip and scan buttons are used directly and
 * wired through onClick listeners.
 */
using System;
using JalvaNor.Penguin.UI.Animation;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using JalvaNor.Platypus.Localisation;
using Locale = JalvaNor.Platypus.Localisation.Locale;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Scripts.Components;

namespace JalvaNor.Penguin.Scenes.General.LandingComponents
{
    /// <summary>
    /// First landing screen. Each choice raises its event and then disables the whole view, so a
    /// second tap cannot fire another choice.
    /// </summary>
    public class LandingMain : LandingComponentBase
    {
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnMyEvrovo;
        
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnMijnBib;

        [SerializeField]
        private PenguinButton btnSkipLogin;
        
        [SerializeField]
        private PenguinButton btnScan;

        /// <summary>
        /// If no handler is subscribed, a tap still disables the view, because the null-conditional
        /// invoke skips the event and the next step runs anyway.
        /// </summary>
        public event Action OnMyEvrovoClicked;
        
        public event Action OnSelmerexClicked;
        
        public event Action OnSkipLoginClicked;

        public event Action OnScanClicked;
        
        void Start()
        {
            // The buttons are kept in locals so the offline check at the end of Start can disable
            // them after their handlers are attached.
            var buttonMyEvrovo = anchorBtnMyEvrovo.GetPrefabObject<PenguinTextButton>();
            buttonMyEvrovo.SetOnClick(() =>
            {
                // The event fires before the view is disabled. Any handler that re-enables the
                // view is then overridden by the EnableView(false) that follows.
                OnMyEvrovoClicked?.Invoke();
                EnableView(false);
            });
            var buttonMijnBib = this.anchorBtnMijnBib.GetPrefabObject<PenguinTextButton>();
            buttonMijnBib.SetOnClick(() =>
            {
                OnSelmerexClicked?.Invoke();
                EnableView(false);
            });

            btnSkipLogin.onClick.AddListener(() =>
            {
                OnSkipLoginClicked?.Invoke();
                EnableView(false);
            });
            
            btnScan.onClick.AddListener(() =>
            {
                OnScanClicked?.Invoke();
                EnableView(false);
            });

            // Offline, the choices that need the network are disabled. Skip login stays available.
            if (AppController.Instance.OfflineModus)
            {
                buttonMyEvrovo.IsEnabled = false;
                buttonMijnBib.IsEnabled = false;
                // The scan button is blocked through interactable, while the text buttons use
                // IsEnabled.
                btnScan.interactable = false;
            }
        }

    }
}
