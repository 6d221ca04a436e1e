/*
 * Shows and hides a call-to-action panel through its UiItemBase. The panel is hidden on first wake
 * unless Show already ran. Show activates it, makes it visible and sets its layout width from the
 * device type and the screen's proportions.
 */
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
    public class CallToActionPanel : MonoBehaviour
    {
        [SerializeField]
        private UiItemBase uiItem;

        [SerializeField]
        private LayoutElement panelLayout;

        /// <summary>
        /// Set by Show before it activates the object. Activating the object can be what first
        /// triggers Awake, and this flag stops that Awake from hiding the panel again.
        /// </summary>
        private bool called = false;

        private void Awake()
        {
            if (!this.called)
            {
                this.uiItem.SetInstantVisibility(false);
            }
        }

        public void Show()
        {
            this.called = true;
            this.gameObject.SetActive(true);
            this.uiItem.SetVisibility(true);
            // True only on a non-desktop device whose screen is narrower than it is tall, for
            // example 1080 by 1920.
            var isLandscapeOrientation = JalvaNor.Penguin.Source.Util.DeviceInformation.Type != JalvaNor.Penguin.Source.Util.DeviceInformation.DeviceType.Desktop && Screen.width < Screen.height;
            // float.MaxValue makes the panel claim all the width it can get. -1 leaves
            // preferredWidth unset, so the LayoutElement does not drive it.
            this.panelLayout.preferredWidth = isLandscapeOrientation ? float.MaxValue : -1;
        }

        public void Hide()
        {
            this.uiItem.SetVisibility(false);
        }

        public bool IsVisible => this.uiItem.Visible;
    }
}
