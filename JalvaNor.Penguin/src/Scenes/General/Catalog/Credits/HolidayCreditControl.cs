/*
 * Fills one holiday credit row: two localised format strings receive the credit count with the
 * holiday name and the expiry date, and the holiday's color tints both labels and the icon.
 */
using System;
using JalvaNor.Penguin.Scenes.General.BackFlip.Holidays;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Credits {
	public class HolidayCreditControl : MonoBehaviour {
		[SerializeField]
		private TextMeshProUGUI creditLabel;
		[SerializeField]
		private TextMeshProUGUI expiryLabel;
		[SerializeField]
		private Image iconImage;

		public void SetData(HolidayData holidayData, int creditCount, DateTime expiryDate) {
			creditLabel.text = string.Format(LanguageManager.Instance.GetLocalisedString("catalog.credits.holiday"), creditCount, holidayData.LocalizedName);
			// ToShortDateString uses the current culture's short date pattern, so the expiry text
			// follows the device locale.
			expiryLabel.text = string.Format(LanguageManager.Instance.GetLocalisedString("catalog.credits.expires"), expiryDate.ToShortDateString());

			creditLabel.color = holidayData.Color;
			expiryLabel.color = holidayData.Color;
			iconImage.color = holidayData.Color;
			iconImage.sprite = holidayData.Icon;
		}
	}
}
