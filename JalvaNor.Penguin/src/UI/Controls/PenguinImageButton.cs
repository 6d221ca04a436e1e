/*
 * Applies a shared colour block to a PenguinButton and mirrors the button's state events onto a
 * set of tinted images and this object's scale. Handlers are attached in OnEnable and detached in
 * OnDisable, so a disabled object ignores state changes. A pressed button shrinks to 95 percent,
 * and every other state resets the scale to 1.
 */
using JalvaNor.Platypus.Util;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Controls
{
	public class PenguinImageButton : MonoBehaviour
	{
		[SerializeField] private Image              image;
		[SerializeField] private Image[]            tintedImages;
		[SerializeField] private PenguinButton      penguinButton;
		[SerializeField] private ColorBlockReference transitionColors;

		private void Awake()
		{
			// Assigns the referenced colour block as the button's transition colours, so the
			// button and the tinted images take their tints from the same source.
			penguinButton.colors = transitionColors;
		}

		private void OnEnable()
		{
			penguinButton.OnStateNormal      += PenguinButtonOnStateNormal;
			penguinButton.OnStateHighlighted += PenguinButtonOnStateHighlighted;
			penguinButton.OnStatePressed     += PenguinButtonOnStatePressed;
			penguinButton.OnStateDisabled    += PenguinButtonOnStateDisabled;
		}

		private void OnDisable()
		{
			penguinButton.OnStateNormal      -= PenguinButtonOnStateNormal;
			penguinButton.OnStateHighlighted -= PenguinButtonOnStateHighlighted;
			penguinButton.OnStatePressed     -= PenguinButtonOnStatePressed;
			penguinButton.OnStateDisabled    -= PenguinButtonOnStateDisabled;
		}

		private void OnValidate()
		{
			// Skip during startup
			if (penguinButton != null && transitionColors != null)
			{
				penguinButton.colors = transitionColors;
			}

			if (tintedImages != null && transitionColors != null)
			{
				// Previews the normal tint in the editor whenever inspector values change.
				PenguinButtonOnStateNormal();
			}
		}

		public void SetImage(Sprite sprite)
		{
			image.sprite = sprite;
		}

		public void SetOnClick(UnityAction action)
		{
			// Replaces any earlier click handlers, so only one action runs per click.
			penguinButton.onClick.RemoveAllListeners();
			penguinButton.onClick.AddListener(action);
		}

		private void PenguinButtonOnStateDisabled()
		{
			foreach(var image in tintedImages)
			{
				image.color = transitionColors.Value.disabledColor;
			}
			transform.localScale = Vector3.one;
		}
		
		private void PenguinButtonOnStatePressed()
		{
			foreach(var image in tintedImages)
			{
				image.color = transitionColors.Value.pressedColor;
			}
			// For example, a scale of 1 becomes 0.95 on every axis while the button is pressed.
			transform.localScale = Vector3.one * 0.95f;
		}
		
		private void PenguinButtonOnStateHighlighted()
		{
			foreach(var image in tintedImages)
			{
				image.color = transitionColors.Value.highlightedColor;
			}
			transform.localScale = Vector3.one;
		}
		
		private void PenguinButtonOnStateNormal()
		{
			foreach(var image in tintedImages)
			{
				image.color = transitionColors.Value.normalColor;
			}
			transform.localScale = Vector3.one;
		}
	}
}
