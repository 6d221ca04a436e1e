/*
 * Last card of the notifications sequence, shown as a normal end card or as an optional or
 * required update prompt. SetMode fills the texts and shows the buttons for a mode. The click
 * handlers wired in Start read the stored mode to decide whether to raise OnContinue or OnUpdate.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Platypus.Localisation;
using System;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Startup.NotificationsView
{
    public class LastCard : MonoBehaviour, ICardActivation
    {
        public const string LOCALIZATION_KEY_BUTTON_CONTINUE = "notification.button.continue";
        public const string LOCALIZATION_KEY_BUTTON_SKIP = "notification.button.skip";
        public const string LOCALIZATION_KEY_BUTTON_UPDATE = "notification.button.update";
        public const string LOCALIZATION_KEY_UPDATE_NOT_REQUIRED = "notification.update_not_required";
        public const string LOCALIZATION_KEY_UPDATE_REQUIRED = "notification.update_required";
        public const string LOCALIZATION_KEY_END_TITLE = "notification.end.title";
        public const string LOCALIZATION_KEY_END_TEXT = "notification.end.text";

        [SerializeField]
        private LocalisableTextMeshProUGUI lblTitle;
        [SerializeField]
        private TextMeshProUGUI lblText;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnPrimary;
        [SerializeField]
        private UIPenguinTextButtonAnchor anchorBtnSecondary;

        public enum LastCardMode
        {
            Normal,
            OptionalUpdate,
            RequiredUpdate
        }

        /// <summary>
        /// Defaults to Normal until SetMode is called, so clicks before then raise OnContinue.
        /// </summary>
        private LastCardMode mode;

        /// <summary>
        /// Raised by the primary button in Normal mode and by the secondary button in
        /// OptionalUpdate mode.
        /// </summary>
        public event Action OnContinue;
        /// <summary>
        /// Raised by the primary button in either update mode.
        /// </summary>
        public event Action OnUpdate;

        private void Start()
        {
            var primaryButton = anchorBtnPrimary.GetPrefabObject();
            var secondaryButton = anchorBtnSecondary.GetPrefabObject();

            // Both update modes send the primary button to OnUpdate; with no subscribers the
            // null-conditional invoke does nothing.
            primaryButton.SetOnClick(() =>
            {
                if (mode == LastCardMode.Normal)
                {
                    OnContinue?.Invoke();
                }
                else
                {
                    OnUpdate?.Invoke();
                }
            });

            // The secondary button acts only in OptionalUpdate mode, where it is the skip button;
            // in other modes it is hidden and clicks do nothing.
            secondaryButton.SetOnClick(() =>
            {
                if (mode == LastCardMode.OptionalUpdate)
                {
                    OnContinue?.Invoke();
                }
            });
        }

        /// <summary>
        /// Sets it normal end or update card
        /// </summary>
        /// <param name="mode">Display mode Normal or Update</param>
        public void SetMode(LastCardMode mode)
        {
            this.mode = mode;

            if (mode == LastCardMode.Normal)
            {
                // The end card takes its body from a localised string, while the update modes show
                // UpdateText from the application info.
                lblTitle.SetKey(LOCALIZATION_KEY_END_TITLE);
                lblText.SetText(LanguageManager.Instance.GetLocalisedString(LOCALIZATION_KEY_END_TEXT));

                anchorBtnPrimary.Key = LOCALIZATION_KEY_BUTTON_CONTINUE;

                anchorBtnPrimary.gameObject.SetActive(true);
                anchorBtnSecondary.gameObject.SetActive(false);
            }
            else if (mode == LastCardMode.OptionalUpdate)
            {
                lblTitle.SetKey(LOCALIZATION_KEY_UPDATE_NOT_REQUIRED);
                lblText.SetText(AppController.Instance.ApplicationInfo.UpdateText);

                anchorBtnPrimary.Key = LOCALIZATION_KEY_BUTTON_UPDATE;
                anchorBtnSecondary.Key = LOCALIZATION_KEY_BUTTON_SKIP;

                anchorBtnPrimary.gameObject.SetActive(true);
                anchorBtnSecondary.gameObject.SetActive(true);
            }
            else if (mode == LastCardMode.RequiredUpdate)
            {
                lblTitle.SetKey(LOCALIZATION_KEY_UPDATE_REQUIRED);
                lblText.SetText(AppController.Instance.ApplicationInfo.UpdateText);

                anchorBtnPrimary.Key = LOCALIZATION_KEY_BUTTON_UPDATE;

                anchorBtnPrimary.gameObject.SetActive(true);
                anchorBtnSecondary.gameObject.SetActive(false);
            }
            else
            {
                // Reached only for values outside the enum, such as a cast integer.
                throw new Exception("Unsupported LastCardMode");
            }
        }

        /// <summary>
        /// Activation changes nothing on this card.
        /// </summary>
        public void SetActive(bool active)
        {
        }
    }
}
