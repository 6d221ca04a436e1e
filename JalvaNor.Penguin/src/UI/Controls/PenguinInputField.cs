/*
 * Wraps a TextMeshPro input field and paints its background, outline, text, placeholder and
 * password icons from an InputFieldStyle asset. The style is applied in Start and from OnValidate
 * in the editor. SetStyle stores the style that the IsEnabled and IsValid setters read later.
 * Setting ContentType to Password shows the password toggle icons, narrows the text viewport and
 * wires the two icon buttons to switch between masked and plain text.
 */
using JalvaNor.Penguin.UI.Controls.Styles;
using static JalvaNor.Penguin.UI.Scripts.KeyboardUtil;
using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Controls
{
	[ExecuteInEditMode]
	public class PenguinInputField : MonoBehaviour
	{
		[SerializeField] private TMP_InputField  inputField;
		[SerializeField] private Image           background;
		[SerializeField] private Image           outline;
		[SerializeField] private Image           passwordVisible;
		[SerializeField] private Image           passwordHidden;
		[SerializeField] private InputFieldStyle inputFieldStyle;
		[SerializeField] private bool            doLift;
		[SerializeField] private RectTransform   liftContainer;
		
		private KeyboardLift keyboardLift;

		private void Start()
		{
			// ExecuteInEditMode makes Start run in the editor too, so the style is visible while
			// editing.
			SetStyle(inputFieldStyle);
		}

		private void OnValidate()
		{
			// Skip during startup
			if (inputFieldStyle == null || inputField == null || background == null)
			{
				return;
			}
			SetStyle(inputFieldStyle);
		}

		public void SetStyle(InputFieldStyle style)
		{
			inputFieldStyle = style;

			// A null style is still stored, but nothing is painted; the IsEnabled and IsValid
			// setters would then throw on the null style.
			if (style == null) return;

			if (background != null)
			{
				background.sprite = inputFieldStyle.BackgroundSprite;
				background.color = inputFieldStyle.BackgroundNormal;
				background.type = Image.Type.Sliced;
				background.fillCenter = true;
			}

			if (outline != null)
			{
				outline.sprite = inputFieldStyle.OutlineSprite;
				outline.color = inputFieldStyle.OutlineNormal;
				outline.type = Image.Type.Sliced;
				outline.fillCenter = true;
			}

			// Unlike background and outline, the text component is not null-checked and must
			// exist.
			inputField.textComponent.font = inputFieldStyle.FontAsset;
			inputField.textComponent.color = inputFieldStyle.TextColor;

			// GetPlaceholder casts with "as", so a placeholder that is not a TextMeshProUGUI
			// yields null and this line throws.
			GetPlaceholder().font = inputFieldStyle.FontAsset;
			GetPlaceholder().color = inputFieldStyle.PlaceholderColor;

			// Both password icons take the normal outline colour.
			if (passwordVisible != null)
				passwordVisible.color = inputFieldStyle.OutlineNormal;
			if (passwordHidden != null)
				passwordHidden.color = inputFieldStyle.OutlineNormal;
		}

		private TextMeshProUGUI GetPlaceholder()
		{
			return inputField.placeholder as TextMeshProUGUI;
		}

		public bool IsEnabled
		{
			get { return inputField.enabled; }
			set
			{
				// Disables this component as well as the input field. Passing true restores normal
				// colours and clears any invalid colouring.
				enabled = value;
				inputField.enabled = value;
				background.color = value ? inputFieldStyle.BackgroundNormal : inputFieldStyle.BackgroundDisabled;
				if (outline != null)
				{
					outline.color = value ? inputFieldStyle.OutlineNormal : inputFieldStyle.OutlineDisabled;
				}
			}
		}

		public bool IsValid
		{
			set
			{
				// Unlike the dropdown field, validity also recolours the typed text; true restores
				// all normal colours.
				inputField.textComponent.color = value ? inputFieldStyle.TextColor : inputFieldStyle.TextColorInvalid;
				background.color = value ? inputFieldStyle.BackgroundNormal : inputFieldStyle.BackgroundInvalid;
				if (outline != null)
				{
					outline.color = value ? inputFieldStyle.OutlineNormal : inputFieldStyle.OutlineInvalid;
				}
			}
		}

		public string Text
		{
			get { return inputField.text; }
			set { inputField.text = value; }
		}

		public string PlaceholderText
		{
			get { return GetPlaceholder().text ; }
			set { GetPlaceholder().text = value; }
		}

		public RectTransform LiftContainer
		{
			get{ return liftContainer; }
			set{ liftContainer = value; }
		}

		public int CharacterLimit
		{
			set { inputField.characterLimit = value; }
			get { return inputField.characterLimit; }
		}

		public bool DoLift
		{
			get { return doLift; }
			set { doLift = value; }
		}

		public TMP_InputField.ContentType ContentType
		{
			get { return inputField.contentType; }
			set 
			{
				inputField.contentType = value;

				// Reads back through the getter, so the check sees the input field's current
				// content type.
				if(ContentType == TMP_InputField.ContentType.Password)
				{
					// The hidden icon shows first because the text starts masked, and clicking it
					// reveals the text.
					passwordHidden.gameObject.SetActive(true);
					var offsetMax =  inputField.textViewport.offsetMax;
					// Moves the viewport's right edge 58 units inward to leave room for the icon,
					// so an offsetMax of (-10, 0) becomes (-68, 0).
					offsetMax = new Vector2(offsetMax.x - 58, offsetMax.y);
					inputField.textViewport.offsetMax = offsetMax;
					// The visible icon masks the text again and the hidden icon reveals it.
					passwordVisible.GetComponent<Button>().onClick.AddListener(()=>TogglePasswordVisibility(false));
					passwordHidden.GetComponent<Button>().onClick.AddListener(()=>TogglePasswordVisibility(true));
				}
			}
		}

		public void SetOnValueChanged(UnityAction<string> action)
		{
			inputField.onValueChanged.RemoveAllListeners();
			inputField.onValueChanged.AddListener(action);
		}

        private void TogglePasswordVisibility(bool visible)
        {
            // ForceLabelUpdate redraws the text at once, so the switch between masked and plain
            // text shows without waiting for new input.
            inputField.contentType = visible ? TMP_InputField.ContentType.Standard : TMP_InputField.ContentType.Password;
            passwordVisible.gameObject.SetActive(visible);
            passwordHidden.gameObject.SetActive(!visible);
            inputField.ForceLabelUpdate();
        }
	}
}
