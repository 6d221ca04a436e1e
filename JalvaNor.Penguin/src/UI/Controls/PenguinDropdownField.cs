/*
 * Wraps a TextMeshPro dropdown and its images, paints them from a DropdownFieldStyle asset, and
 * exposes enabled and valid states, options, the selected value and a change callback. The style
 * is applied in Awake and again from OnValidate in the editor. SetStyle also stores the style, and
 * IsEnabled and IsValid read their colours from it later, so a style must be set before those
 * setters run. SetOptions keeps the caller's raw option list for GetOptions and gives the dropdown
 * localised copies.
 */
using System.Collections.Generic;

using JalvaNor.Penguin.UI.Controls.Styles;

using JalvaNor.Platypus.Localisation;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Controls
{
	/// <summary>
	/// With ExecuteInEditMode, Awake also runs in the editor, so the style shows while editing the
	/// scene.
	/// </summary>
	[ExecuteInEditMode]
	public class PenguinDropdownField : MonoBehaviour
	{
		[SerializeField] private TMP_Dropdown dropdownField;

		[SerializeField] private Image chevron;

		[SerializeField] private Image background;

		[SerializeField] private Image outline;

		[SerializeField] private DropdownFieldStyle dropdownFieldStyle;

		[SerializeField] private Image dropdownOutline;

		[SerializeField] private Image dropdownBackground;

		[SerializeField] private Image itemBackground;

		[SerializeField] private Image checkmark;

		/// <summary>
		/// Raw, unlocalised options as last passed to SetOptions; null until SetOptions is called.
		/// </summary>
		private List<TMP_Dropdown.OptionData> options;

		protected void Awake()
		{
			// SetStyle dereferences chevron, background, dropdownField, itemBackground and
			// checkmark without checks, so a missing reference here throws at startup.
			SetStyle(dropdownFieldStyle);
		}

		/// <summary>
		/// ContextMenu lets OnValidate be run from the component's inspector menu.
		/// </summary>
		[ContextMenu("Validate")]
		private void OnValidate()
		{
			// Skip during startup
			if (dropdownFieldStyle == null || dropdownField == null || background == null)
			{
				return;
			}
			SetStyle(dropdownFieldStyle);
		}

		public void SetStyle(DropdownFieldStyle style)
		{
			dropdownFieldStyle = style;

			chevron.sprite = dropdownFieldStyle.ChevronSprite;
			// Sizes the chevron to the sprite's own rect, so a 24x16 sprite gives a 24x16
			// sizeDelta.
			chevron.GetComponent<RectTransform>().sizeDelta = dropdownFieldStyle.ChevronSprite.rect.size;
			chevron.color = dropdownFieldStyle.ChevronColor;

			background.sprite = dropdownFieldStyle.BackgroundSprite;
			background.color = dropdownFieldStyle.BackgroundNormal;
			// Sliced keeps the sprite's nine-slice borders fixed while the centre stretches to the
			// field's size.
			background.type = Image.Type.Sliced;
			background.fillCenter = true;

			// The outline image is optional; a null outline is skipped here and in the state
			// setters.
			if (outline != null)
			{
				outline.sprite = dropdownFieldStyle.OutlineSprite;
				outline.color = dropdownFieldStyle.OutlineNormal;
				outline.type = Image.Type.Sliced;
				outline.fillCenter = true;
			}

			// The caption and the item template share one font and colour, so the closed field and
			// the open list match.
			dropdownField.captionText.font = dropdownFieldStyle.FontAsset;
			dropdownField.itemText.font = dropdownFieldStyle.FontAsset;
			dropdownField.captionText.color = dropdownFieldStyle.TextColor;
			dropdownField.itemText.color = dropdownFieldStyle.TextColor;

			if (dropdownOutline != null)
			{
				dropdownOutline.sprite = dropdownFieldStyle.DropdownOutlineSprite;
				// The list outline uses the field's normal outline colour, not a colour of its
				// own.
				dropdownOutline.color = dropdownFieldStyle.OutlineNormal;
				dropdownOutline.type = Image.Type.Sliced;
				dropdownOutline.fillCenter = true;
			}

			itemBackground.sprite = dropdownFieldStyle.ItemSprite;
			itemBackground.color = dropdownFieldStyle.ItemNormal;

			checkmark.sprite = dropdownFieldStyle.CheckmarkSprite;
			checkmark.GetComponent<RectTransform>().sizeDelta = dropdownFieldStyle.CheckmarkSprite.rect.size;
			checkmark.color = dropdownFieldStyle.CheckmarkNormal;
		}

		/// <summary>
		/// The getter reads the dropdown's enabled flag. The setter also toggles this component,
		/// and restores normal colours on true, which overwrites any invalid colouring.
		/// </summary>
		public bool IsEnabled
		{
			get { return dropdownField.enabled; }
			set
			{
				enabled                = value;
				dropdownField.enabled  = value;
				background.color       = value ? dropdownFieldStyle.BackgroundNormal : dropdownFieldStyle.BackgroundDisabled;
				if( outline != null)
					outline.color      = value ? dropdownFieldStyle.OutlineNormal    : dropdownFieldStyle.OutlineDisabled;
			}
		}

		/// <summary>
		/// Write-only. True restores normal colours, and false applies the invalid colours even to
		/// a disabled field.
		/// </summary>
		public bool IsValid
		{
			set
			{
				background.color  = value ? dropdownFieldStyle.BackgroundNormal : dropdownFieldStyle.BackgroundInvalid;
				if(outline != null)
					outline.color = value ? dropdownFieldStyle.OutlineNormal    : dropdownFieldStyle.OutlineInvalid;
			}
		}

		public List<TMP_Dropdown.OptionData> GetOptions()
		{
			return options;
		}

		/// <summary>
		/// The raw list is stored as given. A null list clears the stored options but leaves the
		/// dropdown showing its previous options.
		/// </summary>
		public void SetOptions(List<TMP_Dropdown.OptionData> options)
		{
			this.options = options;
			// Localise options before Setting to Dropdown
			if(this.options != null)
			{
				var localisedOptions = new List<TMP_Dropdown.OptionData>(this.options.Capacity);
				foreach(var option in options)
				{
					// Each option's text is used as the localisation key; the image is carried
					// over unchanged.
					localisedOptions.Add(new TMP_Dropdown.OptionData(LanguageManager.Instance.GetLocalisedString(option.text), option.image));
				}
				dropdownField.options = localisedOptions;
			}
		}

		public int Value
		{
			get { return dropdownField.value; }
			set { dropdownField.value = value; }
		}

		/// <summary>
		/// All previous listeners are removed, so only the latest action receives the selected
		/// index.
		/// </summary>
		public void SetOnValueChanged(UnityAction<int> action)
		{
			dropdownField.onValueChanged.RemoveAllListeners();
			dropdownField.onValueChanged.AddListener(action);
		}
	}
}
