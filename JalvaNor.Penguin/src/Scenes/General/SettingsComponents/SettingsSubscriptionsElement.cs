/*
 * Row in the subscriptions list showing either an active subscription or an offer to activate one,
 * for the picture or the avi type. SetData fills icon, title color, description and end date from
 * an activation and shows the activated icon. SetPictureAvailable and SetAviAvailable show the
 * activation button instead, and that button opens the subscription activation popup.
 */
using System;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
	public class SettingsSubscriptionsElement : MonoBehaviour
	{
		
		// -------------------------------------------
		// Editor Vars
		// -------------------------------------------

		[Header("Controls")]
		[SerializeField] private Image imgIcon;
		[SerializeField] private TextMeshProUGUI lblTitle;
		[SerializeField] private TextMeshProUGUI lblDescription;
		[SerializeField] private TextMeshProUGUI lblValidUntil;
		[SerializeField] private RectTransform iconActivated;
		[SerializeField] private PenguinButton btnActivatable;
		
		[Header("Images")]
		[SerializeField] private Sprite spritePicture;
		[SerializeField] private Sprite spriteAvi;

		[Header("Colors")]
		[SerializeField] private ColorReference colorPicture;
		[SerializeField] private ColorReference colorAvi;

		private void Awake()
		{
			// Registered once in Awake for the element's whole lifetime.
			btnActivatable.onClick.AddListener(() =>
			{
				ViewController.Instance.OpenView<SubscriptionActivationPopupView>();
			});
		}
		
		// -------------------------------------------
		// Public Util
		// -------------------------------------------

		public void SetData(WapitiActivation activation)
		{
			// The type selects the icon, localized title and title color; the rest of SetData is
			// shared between both types.
			if (activation.Product.SubscriptionType == WapitiProduct.WapitiProductSubscriptionType.Picture)
			{
				imgIcon.sprite = spritePicture;
				lblTitle.text = LanguageManager.Instance.GetLocalisedString("settings.subscriptions.element.title.picture");
				lblTitle.color = colorPicture;	
			}
			else if (activation.Product.SubscriptionType == WapitiProduct.WapitiProductSubscriptionType.Avi)
			{
				imgIcon.sprite = spriteAvi;
				lblTitle.text = LanguageManager.Instance.GetLocalisedString("settings.subscriptions.element.title.avi");
				lblTitle.color = colorAvi;	
			}
			else
			{
				// Any other type hides the row and returns early, leaving the description, date
				// and icons untouched.
				gameObject.SetActive(false);
				PLog.Error($"[{nameof(SettingsSubscriptionsElement)}] SetData - Invalid subscription type '{activation.Product.SubscriptionType}'");
				return;
			}
			
			// With no license, the null-conditional yields null and the description label ends up
			// empty.
			lblDescription.text = activation.License?.GetSubscriptionDescription();
			
			// End Date
			var validUntilDate = activation.GetEffectiveEndDate();
			// DateTime.MaxValue stands for no end date, and the row then shows the localized
			// unlimited text instead of a date.
			if (validUntilDate != DateTime.MaxValue)
			{
				// The presentable date is inserted into the localized valid-until pattern through
				// string.Format.
				lblValidUntil.text = string.Format(LanguageManager.Instance.GetLocalisedString("settings.subscriptions.element.valid_until"), FormatUtil.ParseToPresentableDate(validUntilDate));
			}
			else
			{
				lblValidUntil.text = LanguageManager.Instance.GetLocalisedString("settings.content.subscription.unlimited");
			}
			
			// The activated icon and the activation button are mutually exclusive in all three
			// setters.
			iconActivated.gameObject.SetActive(true);
			btnActivatable.gameObject.SetActive(false);
		}

		
		/// <summary>
		/// Used when no valid picture activation exists but activatable licenses do; the row shows
		/// no end date.
		/// </summary>
		public void SetPictureAvailable()
		{
			imgIcon.sprite = spritePicture;
			lblTitle.text = LanguageManager.Instance.GetLocalisedString("settings.subscriptions.element.title.picture");
			lblDescription.text = LanguageManager.Instance.GetLocalisedString("settings.subscriptions.element.subscription_picture_available");
			// Cleared because an available offer has no validity period yet.
			lblValidUntil.text = "";
			
			iconActivated.gameObject.SetActive(false);
			btnActivatable.gameObject.SetActive(true);
		}

		
		/// <summary>
		/// The avi counterpart of SetPictureAvailable, using the avi sprite and texts.
		/// </summary>
		public void SetAviAvailable()
		{
			imgIcon.sprite = spriteAvi;
			lblTitle.text = LanguageManager.Instance.GetLocalisedString("settings.subscriptions.element.title.avi");
			lblDescription.text = LanguageManager.Instance.GetLocalisedString("settings.subscriptions.element.subscription_avi_available");
			lblValidUntil.text = "";
			
			iconActivated.gameObject.SetActive(false);
			btnActivatable.gameObject.SetActive(true);
		}
		
	}
}
