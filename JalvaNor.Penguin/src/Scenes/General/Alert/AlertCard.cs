/*
 * Drives one alert panel: callers set the title and message text, pick one illustration with
 * SetVisual, then choose either a single full-width button or a left/right pair. The setup methods
 * work on the object that each button anchor's GetPrefabObject returns and then show or hide the
 * anchors themselves. Each setup method hides the other layout's buttons, so calling them one
 * after another just switches layouts.
 */
using JalvaNor.Penguin.UI.Controls.Anchors;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Alert
{
	public class AlertCard : MonoBehaviour
	{
		/// <summary>
		/// These strings are the keys SetVisual accepts, and each one selects one of the visual
		/// objects below.
		/// </summary>
		public const string VISUAL_PERMANENTLY_OFFLINE = "permanently_offline";
		public const string VISUAL_TEMPORARILY_UNAVAILABLE = "temporarily_unavailable";
		public const string VISUAL_NO_CONNECTION = "no_connection";
		public const string VISUAL_UNKNOWN_ERROR = "unknown_error";
		public const string VISUAL_PUSH_NOTIFICATIONS = "push_notifications";

		[Header("Controls")]
		[SerializeField] private Image imgVisual;
		[SerializeField] private TextMeshProUGUI lblTitle;
		[SerializeField] private TextMeshProUGUI lblMessage;

		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnFull;
		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnLeft;
		[SerializeField] private UIPenguinTextButtonAnchor anchorBtnRight;

		[Header("Visuals")]
		[SerializeField] private GameObject visualPermanentlyOffline;
		[SerializeField] private GameObject visualTemporarilyUnavailable;
		[SerializeField] private GameObject visualNoConnection;
		[SerializeField] private GameObject visualUnknownError;
		[SerializeField] private GameObject visualPushNotifications;

		/// <summary>
		/// All three buttons start hidden, so a card shows no button until SetupMainButton or
		/// SetupLeftRightButtons runs.
		/// </summary>
		void Awake()
		{
			this.anchorBtnFull.gameObject.SetActive(false);
			this.anchorBtnLeft.gameObject.SetActive(false);
			this.anchorBtnRight.gameObject.SetActive(false);
		}

		public string Title
		{
			set { this.lblTitle.text = value; }
		}

		public string Message
		{
			set { this.lblMessage.text = value; }
		}

		/// <summary>
		/// Every visual is switched off first, so exactly one is active after the call. Any key
		/// that matches no constant, including null, falls through to the permanently offline
		/// visual.
		/// </summary>
		public void SetVisual(string type)
		{
			this.visualPermanentlyOffline.SetActive(false);
			this.visualTemporarilyUnavailable.SetActive(false);
			this.visualNoConnection.SetActive(false);
			this.visualUnknownError.SetActive(false);
			this.visualPushNotifications.SetActive(false);

			switch (type)
			{
				case VISUAL_NO_CONNECTION:
					this.visualNoConnection.SetActive(true);
					return;
				case VISUAL_PERMANENTLY_OFFLINE:
					this.visualPermanentlyOffline.SetActive(true);
					return;
				case VISUAL_TEMPORARILY_UNAVAILABLE:
					this.visualTemporarilyUnavailable.SetActive(true);
					return;
				case VISUAL_UNKNOWN_ERROR:
					this.visualUnknownError.SetActive(true);
					return;
				case VISUAL_PUSH_NOTIFICATIONS:
					this.visualPushNotifications.SetActive(true);
					return;
				default:
					this.visualPermanentlyOffline.SetActive(true);
					return;
			}
		}

		/// <summary>
		/// The side buttons are hidden before the full button is shown, so only this one button is
		/// visible afterwards.
		/// </summary>
		public void SetupMainButton(string text, UnityAction action)
		{
			// Hide the other buttons
			this.anchorBtnLeft.gameObject.SetActive(false);
			this.anchorBtnRight.gameObject.SetActive(false);

			// Set up main one
			this.anchorBtnFull.GetPrefabObject().Text = text;
			this.anchorBtnFull.GetPrefabObject().SetOnClick(action);
			this.anchorBtnFull.gameObject.SetActive(true);
		}

		/// <summary>
		/// The full-width button is hidden, and each side of the pair gets its own text and click
		/// action.
		/// </summary>
		public void SetupLeftRightButtons(string leftButtonText, UnityAction leftButtonAction, string rightButtonText, UnityAction rightButtonAction)
		{
			// Hide the other buttons
			this.anchorBtnFull.gameObject.SetActive(false);

			// Set up main one - LEFT
			this.anchorBtnLeft.GetPrefabObject().Text = leftButtonText;
			this.anchorBtnLeft.GetPrefabObject().SetOnClick(leftButtonAction);
			this.anchorBtnLeft.gameObject.SetActive(true);

			// Set up main one - RIGHT
			this.anchorBtnRight.GetPrefabObject().Text = rightButtonText;
			this.anchorBtnRight.GetPrefabObject().SetOnClick(rightButtonAction);
			this.anchorBtnRight.gameObject.SetActive(true);
		}
	}
}
