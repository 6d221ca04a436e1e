/*
 * Keeps a text button's background, label and Button in step with a TextButtonStyle asset and with
 * the button's interaction state. SetStyle copies the sprite, font and color block from the style.
 * While the component is enabled, the PenguinButton state events recolor the label from the
 * style's text colors and scale the button while it is pressed. Awake and OnValidate reapply the
 * serialized style, so inspector edits show in edit mode too.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.UI.Animation;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Controls.Styles;

namespace JalvaNor.Penguin.UI.Controls
{
	/// <summary>
	/// A simple PenguinButton with text (and some styling)
	/// </summary>
	[ExecuteInEditMode]
	public class PenguinTextButton : MonoBehaviour
	{
		[SerializeField] private Image background;
		[SerializeField] private TextMeshProUGUI label;
		[SerializeField] private PenguinButton penguinButton;
		[SerializeField] private TextButtonStyle buttonStyle;

		public string Text
		{
			get { return label.text; }
			// The label stores upper-cased text, so reading Text back returns that form: setting
			// "Play" reads back as "PLAY".
			set { label.text = value.ToUpper(); }
		}

		public Button Button
		{
			get { return penguinButton; }
		}

		public RectTransform Background
		{
			get { return background.transform as RectTransform; }
		}

		public RectTransform Visual
		{
			get { return label.transform as RectTransform; }
		}

		public RectTransform Icon { get; private set; }

		public bool IsEnabled
		{
			get { return penguinButton.interactable; }
			set { penguinButton.interactable = value; }
		}

		private const float ICON_OFFSET = 30;

		private static readonly Vector2 DefaultTextSizeDelta = new Vector2(-80, 0);

		protected void Awake()
		{
			SetStyle(buttonStyle);	
		}

		private void OnValidate()
		{
			SetStyle(buttonStyle);	
		}

		#region State Changes

		private void PenguinButtonOnStateDisabled()
		{
			if(label != null)
			{
				// The state handlers read the text colors of whichever buttonStyle is current, and
				// skip the label when it is missing.
				label.color = buttonStyle.InteractableColorsText.Value.disabledColor;
			}
			transform.localScale = Vector3.one;
		}

		private void PenguinButtonOnStatePressed()
		{
			if(label != null)
			{
				label.color = buttonStyle.InteractableColorsText.Value.pressedColor;
			}

			// Pressed shrinks the button to 95% of its size, and every other state restores a
			// scale of one.
			transform.localScale = Vector3.one * 0.95f;
		}
		
		private void PenguinButtonOnStateHighlighted()
		{
			if(label != null)
			{
				label.color = buttonStyle.InteractableColorsText.Value.highlightedColor;
			}

			transform.localScale = Vector3.one;
		}

		private void PenguinButtonOnStateNormal()
		{
			if(label != null)
			{
				label.color = buttonStyle.InteractableColorsText.Value.normalColor;
			}

			transform.localScale = Vector3.one;
		}

		private void OnEnable()
		{
			// The same handlers are removed in OnDisable, so each enable leaves exactly one
			// subscription and handlers do not pile up across enable and disable cycles.
			penguinButton.OnStateNormal += PenguinButtonOnStateNormal;
			penguinButton.OnStateHighlighted += PenguinButtonOnStateHighlighted;
			penguinButton.OnStatePressed += PenguinButtonOnStatePressed;
			penguinButton.OnStateDisabled += PenguinButtonOnStateDisabled;
		}

		private void OnDisable()
		{
			penguinButton.OnStateNormal -= PenguinButtonOnStateNormal;
			penguinButton.OnStateHighlighted -= PenguinButtonOnStateHighlighted;
			penguinButton.OnStatePressed -= PenguinButtonOnStatePressed;
			penguinButton.OnStateDisabled -= PenguinButtonOnStateDisabled;
		}

		#endregion


		/// <summary>
		/// Changes the button's style.
		/// </summary>
		/// <param name="style"></param>
		public void SetStyle(TextButtonStyle style)
		{
			buttonStyle = style;

			// The field is assigned before the null check, so passing null clears the stored style
			// but leaves the visuals as they were.
			if (buttonStyle == null)
			{
				return;
			}

			if (background != null)
			{
				background.sprite = buttonStyle.backgroundSprite;
				background.type = Image.Type.Sliced;
				background.fillCenter = true;
			}

			penguinButton.colors = buttonStyle.InteractableColorsBackground.Value;

			if (label != null)
			{
				label.font = buttonStyle.fontAsset;
				label.color = buttonStyle.InteractableColorsText.Value.normalColor;
			}

			penguinButton.InstantUpdate();
		}

		public void OverrideAnimation(UiAnimation overrideAnimation)
		{
			var uiItem = penguinButton.GetComponent<UiItem>();

			if (uiItem != null)
			{
				uiItem.UiAnimation = overrideAnimation;
			}
		}

		public void AddIcon(RectTransform iconTransformPrefab)
		{
			if (Icon != null)
			{
				Destroy(Icon.gameObject);
			}

			Icon = Instantiate(iconTransformPrefab, transform, false);
			Icon.anchorMin = new Vector2(0, 0.5f);
			Icon.anchorMax = new Vector2(0, 0.5f);
			Icon.anchoredPosition = Vector2.right * ICON_OFFSET * 2;

			var labelRectTransform = label.transform as RectTransform;

			if(labelRectTransform != null)
			{
				// These values come from constants, not from the current label rect, so calling
				// AddIcon again gives the same layout: a width offset of −80 − 60 = −140 and a
				// 30-unit shift to the right.
				labelRectTransform.sizeDelta = DefaultTextSizeDelta + Vector2.left * 2 * ICON_OFFSET;
				labelRectTransform.anchoredPosition = Vector2.right * ICON_OFFSET;
			}
		}

		public void SetOnClick(UnityAction action)
		{
			// RemoveAllListeners drops only listeners added from script, not persistent ones set
			// in the inspector, so the given action replaces any action from an earlier SetOnClick
			// call.
			penguinButton.onClick.RemoveAllListeners();
			penguinButton.onClick.AddListener(action);
		}
	}
}
