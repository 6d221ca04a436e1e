/*
 * Button for one settings category that reports its category and component panel through
 * OnCategoryActivated when clicked. Clicking the already selected button does nothing. When the
 * button is parentally locked, it opens the parental lock view, and the activation is passed in as
 * the access-granted action. Selection, arrow and lock are set from outside and redrawn together
 * by UpdateState.
 */
using System;
using JalvaNor.Penguin.Scenes.General.Parental;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
	public class SettingsMainButton : MonoBehaviour
	{
		
		// -------------------------------------------
		// Editor Vars
		// -------------------------------------------

        [SerializeField] private SettingsCategory category;
        [SerializeField] private SettingsComponentsBase componentsBase;
        /// <summary>
        /// Exposed through Lockable; the lock itself is applied separately through SetParentalLock.
        /// </summary>
        [SerializeField] private bool lockable;

        [Header("Controls")]
        [SerializeField] private Image icon;
        [SerializeField] private TextMeshProUGUI label;
        [SerializeField] private Image background;
        [SerializeField] private Image activeIcon;
        [SerializeField] private Image arrow;
        [SerializeField] private Image parentalLock;

        [Header("Colors")]
        [SerializeField] private ColorReference textColor;
        [SerializeField] private ColorReference activeColor;

        // -------------------------------------------
		// Vars
		// -------------------------------------------

		private bool locked;
		/// <summary>
		/// Set only through SetSelected, which redraws the state.
		/// </summary>
		private bool isSelected;
		private bool arrowEnabled;
		
		// -------------------------------------------
		// Callbacks
		// -------------------------------------------

        public Action<SettingsCategory, SettingsComponentsBase> OnCategoryActivated;

		// -------------------------------------------
		// Monobehaviours
		// -------------------------------------------

		private void OnEnable()
		{
			// The listener is added on enable and removed on disable, so the handler is never
			// registered twice.
			GetComponent<Button>().onClick.AddListener(HandleClick);
			UpdateState();
		}


		private void OnDisable()
		{
			GetComponent<Button>().onClick.RemoveListener(HandleClick);
		}


		private void HandleClick()
		{
			// Prevents re-activating the category that is already shown.
			if (isSelected) return;

			if (locked)
			{
				// The access-granted action travels in the view data under the
				// "parentallockview.accessgranted" meta key, and ParentalLockView is expected to
				// invoke it after a successful unlock.
				var menuViewData = new ViewData();
				Action accessGrantedAction = () =>
				{
					OnCategoryActivated?.Invoke(category, componentsBase);
				};
				menuViewData.SetMeta("parentallockview.accessgranted", accessGrantedAction);
				ViewController.Instance.OpenView<ParentalLockView>(menuViewData);
			}
			else
			{
				OnCategoryActivated?.Invoke(category, componentsBase);
			}
		}
		

		private void UpdateState()
		{
			activeIcon.gameObject.SetActive(isSelected);

			label.color = isSelected ? activeColor.Value : textColor.Value;

			// The lock icon replaces the arrow. Example: arrowEnabled = true with locked = true
			// hides the arrow and shows the lock.
			arrow.gameObject.SetActive(arrowEnabled && !locked);
			parentalLock.gameObject.SetActive(locked);
		}
		

		// -------------------------------------------
		// Public Util
		// -------------------------------------------

		public void SetSelected(bool selected)
		{
			isSelected = selected;
			UpdateState();
		}


		public void SetArrowEnabled(bool enabled)
		{
			arrowEnabled = enabled;
			UpdateState();
		}

		
		public void SetParentalLock(bool enabled)
		{
			locked = enabled;
			UpdateState();
		}
		

		// -------------------------------------------
		// Content
		// -------------------------------------------

		public SettingsCategory Category => category;
		public SettingsComponentsBase ComponentsBase => componentsBase;
		public bool Lockable => lockable;
	}
}
