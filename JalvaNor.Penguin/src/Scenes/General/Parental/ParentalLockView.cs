/*
 * Provides a code entry screen that sets a parental lock code when no lock is set and checks the
 * code when one is. Start picks the title, description and icon from ParentalLock.IsLocked. A
 * single text input fills four digit labels, and once the input is exactly four characters long,
 * an animation for the current mode appears. The set and unlock buttons pass the input to
 * ParentalLock. Success leaves the view through OnBackPressed, and failure clears the input and
 * shakes the digits. If ViewData carries an access callback, unlocking checks the code with
 * AccessGranted and invokes the callback instead of calling Unlock.
 */
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Localisation;
using DG.Tweening;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Parental
{
    public class ParentalLockView : SimpleView
    {
        private const string TITLE_SET = "parental.title.set";
        private const string TITLE_UNLOCK = "parental.title.unlock";
        private const string DESC_SET = "parental.description.set";
        private const string DESC_UNLOCK = "parental.description.unlock";

        /// <summary>
        /// This metadata key holds an Action to run after a correct code. The key's presence alone
        /// switches UnlockCode to the AccessGranted path, even if the stored action is null.
        /// </summary>
        public const string ARG_ON_ACCESS_GRANTED = "parentallockview.accessgranted";

        [Header("Text"), SerializeField]
        private LocalisableTextMeshProUGUI title;
        [SerializeField]
        private LocalisableTextMeshProUGUI desc;
        [SerializeField]
        private RectTransform numbersContainer;
        [SerializeField]
        private TextMeshProUGUI firstDigit;
        [SerializeField]
        private TextMeshProUGUI secondDigit;
        [SerializeField]
        private TextMeshProUGUI thirdDigit;
        [SerializeField]
        private TextMeshProUGUI fourthDigit;
        [Header("Icon"), SerializeField]
        private Image icon;
        [SerializeField]
        private Sprite lockedSprite;
        [SerializeField]
        private Sprite unlockedSprite;
        [Header("Controls"), SerializeField]
        private UIPenguinTextButtonAnchor btnCancelAnchor;
        [SerializeField]
        private UIPenguinTextButtonAnchor btnSetAnchor;
        [SerializeField]
        private UIPenguinTextButtonAnchor btnUnlockAnchor;
        [SerializeField]
        private UiItemBase setAnimation;
        [SerializeField]
        private UiItemBase unlockAnimation;
        [Header("Input"), SerializeField]
        private TMP_InputField codeInput;

        private PenguinButton btnCancel;
        private PenguinButton btnSet;
        private PenguinButton btnUnlock;

        /// <summary>
        /// The buttons are resolved from their anchors in Awake, which Unity runs before OnEnable
        /// adds listeners to them.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            btnCancel = btnCancelAnchor.GetPrefabObject<PenguinButton>();
            btnSet = btnSetAnchor.GetPrefabObject<PenguinButton>();
            btnUnlock = btnUnlockAnchor.GetPrefabObject<PenguinButton>();
        }

        /// <summary>
        /// The texts and icon are chosen once here. CodeInputValueChanged, by contrast, reads
        /// IsLocked on every change.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            setAnimation.SetInstantVisibility(false);
            unlockAnimation.SetInstantVisibility(false);
            if (ParentalLock.IsLocked)
            {
                title.SetKey(TITLE_UNLOCK);
                desc.SetKey(DESC_UNLOCK);
                icon.sprite = unlockedSprite;
            }
            else
            {
                title.SetKey(TITLE_SET);
                desc.SetKey(DESC_SET);
                icon.sprite = lockedSprite;
            }
        }

        /// <summary>
        /// Each listener added here is removed in OnDisable, so disabling and re-enabling the view
        /// does not register handlers twice.
        /// </summary>
        private void OnEnable()
        {
            codeInput.onValueChanged.AddListener(CodeInputValueChanged);
            codeInput.onEndEdit.AddListener(CodeInputFinished);
            btnCancel.onClick.AddListener(Cancel);
            btnSet.onClick.AddListener(SetCode);
            btnUnlock.onClick.AddListener(UnlockCode);
        }

        private void OnDisable()
        {
            codeInput.onValueChanged.RemoveListener(CodeInputValueChanged);
            codeInput.onEndEdit.RemoveListener(CodeInputFinished);
            btnCancel.onClick.RemoveListener(Cancel);
            btnSet.onClick.RemoveListener(SetCode);
            btnUnlock.onClick.RemoveListener(UnlockCode);
        }

        /// <summary>
        /// The input field gets focus one second after the show completes, so typing goes into it.
        /// </summary>
        protected override void ShowComplete()
        {
            base.ShowComplete();
            StartCoroutine(ActivateLater(1f));
        }

        private IEnumerator ActivateLater(float delay)
        {
            yield return new WaitForSeconds(delay);
            codeInput.ActivateInputField();
        }

        /// <summary>
        /// Each label shows the character at its position or stays empty. For example, "73" fills
        /// the first two labels and clears the last two. A null input leaves all four empty,
        /// because null?.Length &gt; 0 is false. Only the first four characters are displayed, and
        /// the mode's animation shows only at exactly four.
        /// </summary>
        private void CodeInputValueChanged(string input)
        {
            firstDigit.text = input?.Length > 0 ? input[0].ToString() : "";
            secondDigit.text = input?.Length > 1 ? input[1].ToString() : "";
            thirdDigit.text = input?.Length > 2 ? input[2].ToString() : "";
            fourthDigit.text = input?.Length > 3 ? input[3].ToString() : "";
            if (ParentalLock.IsLocked)
            {
                unlockAnimation.SetVisibility(input?.Length == 4);
            }
            else
            {
                setAnimation.SetVisibility(input?.Length == 4);
            }
        }

        private void CodeInputFinished(string input)
        {
        }

        private void Cancel()
        {
            OnBackPressed();
        }

        /// <summary>
        /// Whether ParentalLock.Lock accepts the code decides between closing and the error shake.
        /// </summary>
        private void SetCode()
        {
            if (ParentalLock.Lock(codeInput.text))
            {
                Success();
            }
            else
            {
                Error();
            }
        }

        private void UnlockCode()
        {
            if (ViewData != null && ViewData.Metadata.Contains(ARG_ON_ACCESS_GRANTED))
            {
                if (ParentalLock.AccessGranted(codeInput.text))
                {
                    // The callback runs before Success closes the view.
                    var action = ViewData.GetMeta<Action>(ARG_ON_ACCESS_GRANTED);
                    action?.Invoke();
                    Success();
                }
                else
                {
                    Error();
                }
            }
            else
            {
                if (ParentalLock.Unlock(codeInput.text))
                {
                    Success();
                }
                else
                {
                    Error();
                }
            }
        }

        /// <summary>
        /// Clearing the text resets the input for another attempt. The digit row then shakes
        /// horizontally for 0.5 seconds, with strength 100 and 10 vibrations, on a linear ease.
        /// </summary>
        private void Error()
        {
            codeInput.text = "";
            numbersContainer.DOShakeAnchorPos(.5f, Vector2.right * 100, 10).SetEase(Ease.Linear);
        }

        /// <summary>
        /// Success and Cancel both leave through OnBackPressed, so a correct code closes the view
        /// the same way the cancel button does.
        /// </summary>
        private void Success()
        {
            OnBackPressed();
        }
    }
}
