using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System.Collections;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Penguin.UI.Controls.Anchors;
using TMPro;
using UnityEngine.Purchasing;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Scenes.General.Popup
{
    /// <summary>
    /// Modal message box shown through ViewController as a solo view; the static helpers pack
    /// title, text, button labels and callbacks into ViewData metadata, and Load unpacks them when
    /// the view opens.
    /// </summary>
    public class PopupView : SimpleView
    {
        #region Constants
        /// <summary>
        /// Metadata keys shared by the static helpers (writers) and Load (reader); renaming one
        /// side without the other leaves that setting unread.
        /// </summary>
        private const string KEY_TITLE = "popupview.title";
        private const string KEY_MESSAGE = "popupview.message";
        private const string KEY_BUTTON_1_TEXT = "popupview.button.1";
        private const string KEY_CALLBACK_1 = "popupview.callback.1";
        private const string KEY_BUTTON_2_TEXT = "popupview.button.2";
        private const string KEY_CALLBACK_2 = "popupview.callback.2";
        private const string KEY_BUTTON_3_TEXT = "popupview.button.3";
        private const string KEY_CALLBACK_3 = "popupview.callback.3";
        private const string KEY_BUTTON_4_TEXT = "popupview.button.4";
        private const string KEY_CALLBACK_4 = "popupview.callback.4";
        /// <summary>
        /// Written as false by every helper here but never read in Load, so title and text are
        /// shown exactly as passed.
        /// </summary>
        private const string KEY_IS_LOCALIZED = "popupview.localized";
        /// <summary>
        /// True only in the one-button Show; it decides whether OnBackPressed closes the popup or
        /// plays the error sound.
        /// </summary>
        private const string KEY_CAN_DISMISS = "popupview.can.dismiss";
        /// <summary>
        /// Holds a ManualClose object; when present, button clicks no longer close the popup on
        /// their own.
        /// </summary>
        private const string KEY_MANUAL_CLOSE = "popupview.manual.close";
        /// <summary>
        /// Hold PopupUpdater objects through which a caller can change the description and
        /// first-button state after the popup is shown.
        /// </summary>
        private const string KEY_UPDATE_DESCRIPTION = "popupview.update.description";
        private const string KEY_UPDATE_DISMISS = "popupview.update.dismiss";
        #endregion //Constants

        #region Variables
        [Header("Popup Settings")]
        [SerializeField] private TextMeshProUGUI titleLabel;
        [SerializeField] private TextMeshProUGUI descriptionLabel;

        [Header("Horizontal button group")]
        [SerializeField] private RectTransform horizontalButtonGroupContainer;
        /// <summary>
        /// The left/right pair is used when there are at most two buttons; the vertical set
        /// replaces it once a third label is supplied.
        /// </summary>
        [SerializeField] private UIPenguinTextButtonAnchor buttonAnchorLeft;
        [SerializeField] private UIPenguinTextButtonAnchor buttonAnchorRight;

        [Header("Horizontal button group")]
        [SerializeField] private RectTransform verticalButtonGroupContainer;
        /// <summary>
        /// FormerlySerializedAs lets Unity load inspector references saved under the listed names
        /// into these renamed fields.
        /// </summary>
        [FormerlySerializedAs("buttonAnchorTop")] [SerializeField] private UIPenguinTextButtonAnchor buttonAnchorFirst;
        [FormerlySerializedAs("buttonAnchorMiddle")] [SerializeField] private UIPenguinTextButtonAnchor buttonAnchorSecond;
        [FormerlySerializedAs("buttonAnchorBottom")] [SerializeField] private UIPenguinTextButtonAnchor buttonAnchorThird;
        [SerializeField] private UIPenguinTextButtonAnchor buttonAnchorFourth;
        #endregion //Variables

        #region Private Declaration
        /// <summary>
        /// Each callback serves two anchors: left and first invoke the first callback, right and
        /// second invoke the second, whichever layout is active.
        /// </summary>
        private Action onLeftOrFirstButton;
        private Action onRightOrSecondButton;
        private Action onThirdButton;
        private Action onFourthButton;
        /// <summary>
        /// Set in Load from metadata with a default of false, so a popup whose data lacks the key
        /// cannot be dismissed with back.
        /// </summary>
        private bool canDismiss;
        /// <summary>
        /// Read by the click handlers at click time; Load sets it to false only when a ManualClose
        /// was supplied.
        /// </summary>
        private bool autoClose;
        #endregion //Private Declaration

        #region Static
        /// <summary>
        /// Builds a one-button, back-dismissable error popup, plays a matching error sound and logs
        /// the exception.
        /// </summary>
        public static void ShowExceptionDialog(Exception e, Action onDismiss = null)
        {
            string title = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("popup.title");
            string dismiss = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("popup.ok");
            string description;

            // A ServiceException contributes its own error's localised message; any other
            // exception, including a ServiceException with no Error match, falls back to the
            // UNEXPECTED_ERROR text.
            if (e is ServiceException {Error: var error})
            {
                description = error.GetLocalizedErrorMessage();
            }
            else
            {
                description = ServiceError.UNEXPECTED_ERROR.GetLocalizedErrorMessage();
            }

            // ExtraInfo is appended after a blank line, e.g. "Network failed" plus ExtraInfo
            // "timeout" gives "Network failed\n\nDetails: timeout".
            if (e is ServiceException serviceException && serviceException.ExtraInfo != null) {
                description += "\n\nDetails: " + serviceException.ExtraInfo;
            }

            // The sound is chosen with the same rule as the message, so text and audio always
            // describe the same error.
            AudioClip clip = e is ServiceException {Error: var errorSound}
                ? errorSound.GetErrorAudio()
                : ServiceError.UNEXPECTED_ERROR.GetErrorAudio();
            
            AudioManager.Instance.PlayAudio (clip);

            // The popup is requested before the exception is logged, so a logging failure would
            // not stop the message from appearing.
            Show(title, description, dismiss, onDismiss);

            PLog.Exception(e);
        }

        /// <summary>
        /// Shows a one-button popup whose message is the localised text for the store's purchase
        /// failure reason.
        /// </summary>
        public static void ShowPurchaseFailureReason(PurchaseFailureReason reason, Action callback = null)
        {
            string title = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("popup.title");
            string dismiss = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("popup.ok");
            string description;
            
            // Each listed reason maps to its own "iap.failure." key; any other value, including
            // Unknown, uses the generic key.
            switch (reason)
            {
                case PurchaseFailureReason.UserCancelled:
                    description = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("iap.failure.user_cancelled");
                    break;
                case PurchaseFailureReason.PaymentDeclined:
                    description = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("iap.failure.payment_declined");
                    break;
                case PurchaseFailureReason.PurchasingUnavailable:
                    description = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("iap.failure.purchasing_unavailable");
                    break;
                case PurchaseFailureReason.ProductUnavailable:
                    description = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("iap.failure.product_unavailable");
                    break;
                case PurchaseFailureReason.ExistingPurchasePending:
                    description = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("iap.failure.existing_purchase_pending");
                    break;
                case PurchaseFailureReason.DuplicateTransaction:
                    description = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("iap.failure.duplicate_transaction");
                    break;
                case PurchaseFailureReason.SignatureInvalid:
                    description = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("iap.failure.signature_invalid");
                    break;
                default:
                    description = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("iap.failure.unknown");
                    break;
            }
            
            Show(title, description, dismiss, callback);
        }

        /// <summary>
        /// Single-button form: a null or empty dismissText makes Load label the button with the
        /// localised "popup.ok".
        /// </summary>
        public static void Show(string title, string description, string dismissText = null, Action onDismiss = null)
        {
            ViewData viewData = new ViewData();
            viewData.Metadata[KEY_TITLE] = title;
            viewData.Metadata[KEY_MESSAGE] = description;
            viewData.Metadata[KEY_BUTTON_1_TEXT] = dismissText;
            viewData.Metadata[KEY_CALLBACK_1] = onDismiss;
            viewData.Metadata[KEY_IS_LOCALIZED] = false;
            // This is the only helper that allows back to dismiss; the back key then runs
            // onDismiss just as the button would.
            viewData.Metadata[KEY_CAN_DISMISS] = true;

            ViewController.Instance.ShowSoloView<PopupView>(viewData);
        }
        
        /// <summary>
        /// Single-button form that can be updated live and closed only by the caller through
        /// manualClose.
        /// </summary>
        [Obsolete("This needs some refactoring, only for TV")]
        public static void Show(string title, string description, string dismissText, PopupUpdater descriptionUpdater, PopupUpdater dismissUpdater, ManualClose manualClose, Action onDismiss = null)
        {
            ViewData viewData = new ViewData();
            viewData.Metadata[KEY_TITLE] = title;
            viewData.Metadata[KEY_MESSAGE] = description;
            viewData.Metadata[KEY_BUTTON_1_TEXT] = dismissText;
            viewData.Metadata[KEY_CALLBACK_1] = onDismiss;
            viewData.Metadata[KEY_IS_LOCALIZED] = false;
            // Back is blocked here because closing is meant to happen only through
            // manualClose.Close().
            viewData.Metadata[KEY_CAN_DISMISS] = false;
            viewData.Metadata[KEY_MANUAL_CLOSE] = manualClose;
            viewData.Metadata[KEY_UPDATE_DESCRIPTION] = descriptionUpdater;
            viewData.Metadata[KEY_UPDATE_DISMISS] = dismissUpdater;

            ViewController.Instance.ShowSoloView<PopupView>(viewData);
        }

        /// <summary>
        /// Two-button form; because no third label is set, Load shows the horizontal left/right
        /// layout.
        /// </summary>
        public static void Show(string title, string message, string leftButton, Action onLeftButton, string rightButton, Action onRightButton = null)
        {
            ViewData viewData = new ViewData();
            viewData.Metadata[KEY_TITLE] = title;
            viewData.Metadata[KEY_MESSAGE] = message;
            viewData.Metadata[KEY_BUTTON_1_TEXT] = leftButton;
            viewData.Metadata[KEY_CALLBACK_1] = onLeftButton;
            viewData.Metadata[KEY_BUTTON_2_TEXT] = rightButton;
            viewData.Metadata[KEY_CALLBACK_2] = onRightButton;
            viewData.Metadata[KEY_IS_LOCALIZED] = false;
            viewData.Metadata[KEY_CAN_DISMISS] = false;

            ViewController.Instance.ShowSoloView<PopupView>(viewData);
        }
        
        /// <summary>
        /// Three-button form; the third label makes Load switch to the vertical group with first,
        /// second and third buttons.
        /// </summary>
        public static void Show(string title, string message, string firstButton, Action onFirstButton, string secondButton, Action onSecondButton, string thirdButton, Action onThirdButton)
        {
            ViewData viewData = new ViewData();
            viewData.Metadata[KEY_TITLE] = title;
            viewData.Metadata[KEY_MESSAGE] = message;
            viewData.Metadata[KEY_BUTTON_1_TEXT] = firstButton;
            viewData.Metadata[KEY_CALLBACK_1] = onFirstButton;
            viewData.Metadata[KEY_BUTTON_2_TEXT] = secondButton;
            viewData.Metadata[KEY_CALLBACK_2] = onSecondButton;
            viewData.Metadata[KEY_BUTTON_3_TEXT] = thirdButton;
            viewData.Metadata[KEY_CALLBACK_3] = onThirdButton;
            viewData.Metadata[KEY_IS_LOCALIZED] = false;
            viewData.Metadata[KEY_CAN_DISMISS] = false;

            ViewController.Instance.ShowSoloView<PopupView>(viewData);
        }
        
        /// <summary>
        /// Two-button form like the one above, except the right-button callback is stored as
        /// Action&lt;string&gt;.
        /// </summary>
        public static void ShowInputDialog(string title, string description, string leftButton, Action onLeftButton, string rightButton, Action<string> onRightButton)
        {
            ViewData viewData = new ViewData();
            viewData.Metadata[KEY_TITLE] = title;
            viewData.Metadata[KEY_MESSAGE] = description;
            viewData.Metadata[KEY_BUTTON_1_TEXT] = leftButton;
            viewData.Metadata[KEY_CALLBACK_1] = onLeftButton;
            viewData.Metadata[KEY_BUTTON_2_TEXT] = rightButton;
            // This slot is stored with a different delegate type from the other helpers, so Load's
            // read of it as Action depends on how GetMeta handles the mismatch.
            viewData.Metadata[KEY_CALLBACK_2] = onRightButton;
            viewData.Metadata[KEY_IS_LOCALIZED] = false;
            viewData.Metadata[KEY_CAN_DISMISS] = false;

            ViewController.Instance.ShowSoloView<PopupView>(viewData);
        }
        #endregion //Static

        #region PenguinView
        /// <summary>
        /// Wires every button once per instance; the handlers read the callback fields and
        /// autoClose at click time, so values set later by Load apply.
        /// </summary>
        public void Awake()
        {
            base.Awake();
            // Requesting the close before invoking the callback means the popup is already on its
            // way out when caller code runs.
            buttonAnchorLeft.GetPrefabObject().SetOnClick(() =>
            {
                // With autoClose false (manual-close mode) the click only runs the callback and
                // the popup stays open.
                if (autoClose)
                {
                    ClosePopup();
                }

                onLeftOrFirstButton?.Invoke();
            });
            // Mirror of the left handler for the vertical layout, sharing the same callback.
            buttonAnchorFirst.GetPrefabObject().SetOnClick(() =>
            {
                if (autoClose)
                {
                    ClosePopup();
                }

                onLeftOrFirstButton?.Invoke();
            });

            buttonAnchorRight.GetPrefabObject().SetOnClick(() =>
            {
                if (autoClose)
                {
                    ClosePopup();
                }

                onRightOrSecondButton?.Invoke();
            });
            buttonAnchorSecond.GetPrefabObject().SetOnClick(() =>
            {
                if (autoClose)
                {
                    ClosePopup();
                }

                onRightOrSecondButton?.Invoke();
            });

            // The third button exists only in the vertical layout, so it has no horizontal twin.
            buttonAnchorThird.GetPrefabObject().SetOnClick(() =>
            {
                if (autoClose)
                {
                    ClosePopup();
                }

                onThirdButton?.Invoke();
            });
            
            // No helper here supplies a fourth label, so Load keeps this button hidden unless
            // metadata sets one.
            buttonAnchorFourth.GetPrefabObject().SetOnClick(() =>
            {
                if (autoClose)
                {
                    ClosePopup();
                }

                onFourthButton?.Invoke();
            });
        }

        /// <summary>
        /// Back key handling: dismissable popups run the button callbacks and close; others stay
        /// open.
        /// </summary>
        public override void OnBackPressed()
        {
            // Both callbacks are invoked; in the one-button Show only the first is set by Load, so
            // normally just onDismiss runs.
            if (canDismiss)
            {
                onLeftOrFirstButton?.Invoke();
                onRightOrSecondButton?.Invoke();

                ViewController.Instance.CloseSoloView(this);
            }
            else
            {
                // Non-dismissable popups give audible feedback instead of closing.
                AudioManager.Instance.PlayAudio(Sounds.Instance.Error);
            }
        }
        #endregion //PenguinView

        #region UIView
        /// <summary>
        /// Applies the metadata to the UI in one pass and finishes immediately; no frames are
        /// waited.
        /// </summary>
        protected override IEnumerator Load()
        {
            // These four keys are read with the plain indexer rather than GetMeta; every helper
            // above sets all four, even when the value is null.
            string title = (string) ViewData.Metadata[KEY_TITLE];
            string description = (string) ViewData.Metadata[KEY_MESSAGE];
            string leftDismiss = (string) ViewData.Metadata[KEY_BUTTON_1_TEXT];
            // The remaining keys are optional and read through GetMeta with defaults.
            canDismiss = ViewData.GetMeta(KEY_CAN_DISMISS, false);

            onLeftOrFirstButton = (Action)ViewData.Metadata [KEY_CALLBACK_1];

            // Labels are hidden for null or empty strings so an empty title takes no space.
            titleLabel.gameObject.SetActive (!string.IsNullOrEmpty(title));
            descriptionLabel.gameObject.SetActive (!string.IsNullOrEmpty(description));
            titleLabel.text = title;
            descriptionLabel.text = description;
            // Both first-position anchors get the same label, e.g. an empty leftDismiss shows the
            // localised "popup.ok" on each.
            buttonAnchorLeft.GetPrefabObject().Text = string.IsNullOrEmpty (leftDismiss) ? Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("popup.ok") : leftDismiss;
            buttonAnchorFirst.GetPrefabObject().Text = string.IsNullOrEmpty (leftDismiss) ? Platypus.Localisation.LanguageManager.Instance.GetLocalisedString ("popup.ok") : leftDismiss;

            // A second label turns on the right button and sets the second vertical label; with
            // none, the right button is hidden and the second callback is left unchanged.
            string rightDismiss = ViewData.GetMeta(KEY_BUTTON_2_TEXT, (string) null);
            if (rightDismiss != null)
            {
                buttonAnchorRight.gameObject.SetActive (true);
                buttonAnchorRight.GetPrefabObject().Text = rightDismiss;
                onRightOrSecondButton = ViewData.GetMeta (KEY_CALLBACK_2, (Action) null);
                buttonAnchorSecond.GetPrefabObject().Text = rightDismiss;
            }
            else
            {
                buttonAnchorRight.gameObject.SetActive (false);
            }

            // The third label decides the layout: present means vertical group shown and
            // horizontal hidden, absent means the reverse.
            string thirdDismiss = ViewData.GetMeta(KEY_BUTTON_3_TEXT, (string) null);
            if (thirdDismiss != null)
            {
                buttonAnchorThird.GetPrefabObject().Text = thirdDismiss;
                onThirdButton = ViewData.GetMeta (KEY_CALLBACK_3, (Action) null);
                
                verticalButtonGroupContainer.gameObject.SetActive(true);
                horizontalButtonGroupContainer.gameObject.SetActive(false);
            }
            else
            {
                verticalButtonGroupContainer.gameObject.SetActive(false);
                horizontalButtonGroupContainer.gameObject.SetActive(true);
            }
            
            // Without a fourth label its button is deactivated; a present label does not
            // reactivate it here.
            string fourthDismiss = ViewData.GetMeta(KEY_BUTTON_4_TEXT, (string) null);
            if (fourthDismiss != null)
            {
                buttonAnchorFourth.GetPrefabObject().Text = fourthDismiss;
                onFourthButton = ViewData.GetMeta (KEY_CALLBACK_4, (Action) null);
            }
            else
            {
                buttonAnchorFourth.gameObject.SetActive(false);
            }

            // Runs after the description text is assigned so the alignment choice uses the new
            // text.
            UpdateTextMeshes();

            // Lets the caller replace the description while the popup is open by calling
            // UpdateText.
            PopupUpdater descriptionPopupUpdater = ViewData.GetMeta(KEY_UPDATE_DESCRIPTION, (PopupUpdater) null); 
            if(descriptionPopupUpdater != null)
                descriptionPopupUpdater.OnTextUpdate += newDescription => { descriptionLabel.text = newDescription; };
            
            PopupUpdater dismissUpdater = ViewData.GetMeta(KEY_UPDATE_DISMISS, (PopupUpdater) null); 
            if(dismissUpdater != null)
            {
                // Only the horizontal left button is updated; that is the visible one whenever no
                // third button is set, as in the obsolete Show.
                dismissUpdater.OnTextUpdate += newDismiss => { buttonAnchorLeft.GetPrefabObject().Text = newDismiss; };
                dismissUpdater.OnEnableUpdate += active => { buttonAnchorLeft.GetPrefabObject().Button.interactable = active; };
            }
            
            // Manual-close mode disables closing on click and closes only when the caller invokes
            // ManualClose.Close().
            ManualClose manualCloser = ViewData.GetMeta(KEY_MANUAL_CLOSE, (ManualClose) null); 
            if(manualCloser != null)
            {
                // autoClose is set on both branches because the field is not reset elsewhere.
                autoClose = false;
                manualCloser.OnManualClose += ClosePopup;
            }
            else
            {
                autoClose = true;
            }
            
            yield break;
        }
        #endregion //UIView

        #region Private Declaration
        /// <summary>
        /// All closing paths except OnBackPressed go through here.
        /// </summary>
        private void ClosePopup()
        {
            ViewController.Instance.CloseSoloView(this);
        }
        #endregion //Private Declaration

        #region Medium Text Hack
        /// <summary>
        /// Also runnable from the inspector context menu to recheck alignment by hand.
        /// </summary>
        [ContextMenu("update text meshes")]
        private void UpdateTextMeshes()
        {
            // Multi-line text is justified and single-line text centred, e.g. lineCount 3 gives
            // Justified and lineCount 1 gives Center.
            descriptionLabel.alignment = descriptionLabel.textInfo.lineCount > 1 ? TextAlignmentOptions.Justified : TextAlignmentOptions.Center;
        }
        #endregion //Medium Text Hack

        /// <summary>
        /// Caller-held handle for pushing text and interactable changes into a shown popup; Load
        /// subscribes the popup's labels to its events.
        /// </summary>
        public sealed class PopupUpdater
        {
            public event Action<string> OnTextUpdate;
            public event Action<bool> OnEnableUpdate;       
                 
            /// <summary>
            /// Raises OnTextUpdate; if no popup has subscribed yet, the call does nothing.
            /// </summary>
            public void UpdateText(string newText)
            {
                OnTextUpdate?.Invoke(newText);
            }
            
            public void SetEnabled(bool enabled)
            {
                OnEnableUpdate?.Invoke(enabled);
            }
        }

        /// <summary>
        /// Caller-held handle that Load wires to ClosePopup, letting code outside the view close
        /// it.
        /// </summary>
        public sealed class ManualClose
        {
            public event Action OnManualClose;      
                 
            /// <summary>
            /// Closes the subscribed popup; with no subscriber the call does nothing.
            /// </summary>
            public void Close()
            {
                OnManualClose?.Invoke();
            }
        }
    }
}
