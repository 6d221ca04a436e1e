/*
 * Settings screen view that loads the main settings component prefab into its content object when
 * it starts. It then points the menubar's menu button at its own back handling and logs a
 * "settings_view" analytics event. A back press reaches the base view only while the object's
 * CanvasGroup is interactable, and the downloading handler is what turns that flag on and off.
 */
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.SettingsComponents;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Settings
{
    public class SettingsView : SimpleView
    {
        [SerializeField] private GameObject settingsViewContent;
        
        [Header("Controls")]
        [SerializeField] private UIPenguinMenubarAnchor menubarAnchor;

        [Header("Settings prefabs")] 
        [SerializeField] private SettingsComponentsBase settingsComponentsMainPrefab;

        protected override void Start()
        {
            base.Start();

            // The content object must carry a component implementing ISettingsViewContent,
            // otherwise GetComponent returns null and Load throws.
            settingsViewContent.GetComponent<ISettingsViewContent>().Load(settingsComponentsMainPrefab);
            
            var menubar = menubarAnchor.GetPrefabObject<PenguinMenubar>();
            // The menubar anchor may not resolve to a PenguinMenubar; in that case the view simply
            // has no menu-button back action.
            if (menubar != null)
            {
	            menubar.SetMenuButtonAction(OnBackPressed);
            }
            
            PenguinAnalytics.Custom("settings_view", null);
        }
        
        private void OnDestroy()
        {
        }


        public override void OnBackPressed()
        { 
	        // While the group is non-interactable, back presses are swallowed here rather than
	        // closing the view.
	        if (gameObject.GetComponent<CanvasGroup>(true).interactable)
	        {
				base.OnBackPressed();
	        }
        }

        /// <summary>
        /// The flag is inverted: downloading = true disables the group, which also blocks
        /// OnBackPressed until false arrives.
        /// </summary>
        private void EventController_OnContentManagementDownloading(bool downloading)
        {
	        gameObject.GetComponent<CanvasGroup>(true).interactable = !downloading;
        }
	}
}
