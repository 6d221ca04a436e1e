/*
 * An asset holding one holiday's display data (icon prefab, sprite, button style, colour and
 * localisation key), exposed read-only.
 */
using JalvaNor.Penguin.UI.Controls.Styles;
using JalvaNor.Platypus.Localisation;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.BackFlip.Holidays
{
	[CreateAssetMenu(fileName = "HolidayData", menuName = "Holidays/Data", order = 1)]
	public class HolidayData : ScriptableObject
	{
		[SerializeField] private Holiday holiday;
		[SerializeField] private RectTransform iconPrefab;
		[SerializeField] private TextButtonStyle style;
		[SerializeField] private Sprite icon;
		[SerializeField] private ColorReference color;
		[SerializeField] private string localisationKey;

		public Holiday Holiday { get { return this.holiday; } }

		public RectTransform IconPrefab { get { return this.iconPrefab; } }

		public TextButtonStyle Style { get { return this.style; } }

		public Sprite Icon { get { return this.icon; } }

		/// <summary>
		/// The colour and the localised name are looked up again on each read, so they follow the
		/// current ColorReference value and the current LanguageManager language.
		/// </summary>
		public Color Color { get { return this.color.Value; } }

		public string LocalizedName { get { return LanguageManager.Instance.GetLocalisedString(this.localisationKey); } }
	}
}
