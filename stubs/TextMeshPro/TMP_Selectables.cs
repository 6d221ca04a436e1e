// Stand-in for TextMeshPro (TMPro, input field and dropdown): TMP_InputField and TMP_Dropdown keep their value, fire their events and update their labels; no keyboard and no popup list.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected RectTransform m_TextViewport;
		[SerializeField] protected TMP_Text m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] private ContentType m_ContentType = ContentType.Standard;
		[SerializeField] private int m_CharacterLimit;
		/// <summary>
		/// onEndEdit is never fired here, since there is no typing or deselect handling; Unity's
		/// field fires it when editing ends.
		/// </summary>
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		[SerializeField] protected string m_Text = string.Empty;

		public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }
		public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }
		public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
		/// <summary>
		/// Setting contentType only stores it for the label masking to read; the keyboard type,
		/// line type and character validation TextMeshPro sets from it stay unchanged.
		/// </summary>
		public ContentType contentType { get => m_ContentType; set => m_ContentType = value; }
		public int characterLimit { get => m_CharacterLimit; set { m_CharacterLimit = Math.Max(0, value); UpdateLabel(); } }
		public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
		public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		/// <summary>Setting it (null becomes empty, cut to characterLimit) updates the label and fires onValueChanged when it changed.</summary>
		public string text
		{
			get => m_Text;
			set
			{
				value = (value ?? string.Empty).Replace("\0", string.Empty);
				if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
				if (m_Text == value) return;
				m_Text = value;
				UpdateLabel();
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		/// <summary>Focuses the field: it becomes the EventSystem's selection (no on-screen keyboard).</summary>
		public void ActivateInputField()
		{
			var system = EventSystem.current;
			if (system != null && system.currentSelectedGameObject != gameObject) system.SetSelectedGameObject(gameObject);
		}

		public void ForceLabelUpdate() => UpdateLabel();

		// The label shows the text (masked for Password and Pin); the placeholder shows while it is empty.
		void UpdateLabel()
		{
			if (m_TextComponent != null)
				m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
			if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
		}
	}

	public class TMP_Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] private string m_Text;
			[SerializeField] private Sprite m_Image;

			public OptionData() { }
			public OptionData(string text) { m_Text = text; }
			public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }

			public string text { get => m_Text; set => m_Text = value; }
			public Sprite image { get => m_Image; set => m_Image = value; }
		}

		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] private TMP_Text m_CaptionText;
		[SerializeField] private TMP_Text m_ItemText;
		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private int m_Value;
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
		public TMP_Text itemText { get => m_ItemText; set => m_ItemText = value; }
		public List<OptionData> options { get => m_Options; set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

		/// <summary>Clamped to the options; a change refreshes the caption and fires onValueChanged.</summary>
		public int value
		{
			get => m_Value;
			set
			{
				if (value == m_Value || m_Options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		void RefreshShownValue()
		{
			var data = m_Options.Count > 0 && m_Value >= 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
			if (m_CaptionText != null) m_CaptionText.text = data?.text ?? string.Empty;
		}
	}
}
