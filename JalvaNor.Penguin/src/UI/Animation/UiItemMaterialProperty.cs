/*
 * Animates one shader property on the Image's material, either a float or a color, between a
 * hidden value and a visible value. A timed transition is a DOTween tween from the property's
 * current value, and the completion events are raised from the tween's OnComplete. An instant
 * transition writes the target value directly.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Animation
{
	[RequireComponent(typeof(Image))]
	public class UiItemMaterialProperty : UiItemBase
	{
		#region Variables

		[SerializeField] private bool disableOnHide = true;
		[Header("Config")]
		[SerializeField] private string materialProperty;
		[SerializeField] private Types type;
		[SerializeField, Tooltip("This will only work if only ONE property animation is used. Each one creates its own instance")] 
		private bool createInstance = true;
		[Header("Hide")]
		[SerializeField] private float hiddenFloat;
		[SerializeField] private Color hiddenColor = new Color(1, 1, 1, 0);
		[SerializeField] private UiAnimationDefinition hideConfiguration;
		[Header("Show")]
		[SerializeField] private float visibleFloat = 1;
		[SerializeField] private Color visibleColor = Color.white;
		[SerializeField] private UiAnimationDefinition showConfiguration;
		
		private Material material;
		#endregion
		
		#region Accessors

		private Material Material
		{
			get
			{
				// The material is fetched on first use. With createInstance, a copy is made and
				// assigned back to the Image, so changes apply to this Image rather than to every
				// user of the shared material.
				if (this.material == null)
				{
					Image image = this.GetComponent<Image>();
					this.material = image.material;
					
					if (this.createInstance)
					{
						this.material = new Material(this.material);
						image.material = this.material;
					}
				}

				return this.material;
			}
		}

		#endregion
		
		private void Awake()
		{

		}

		protected override void SetVisibility(bool visibility, bool instant)
		{
			this.Animating = true;
			if (instant)
			{
				// The instant path writes the value matching the configured type.
				if (this.type == Types.Color)
				{
					this.Material.SetColor(this.materialProperty, visibility ? this.visibleColor : this.hiddenColor);
				}
				else
				{
					this.Material.SetFloat(this.materialProperty, visibility ? this.visibleFloat : this.hiddenFloat);
				}
				// The object's active state follows the target, so an instant hide deactivates it
				// even when disableOnHide is off.
				this.gameObject.SetActive(visibility);
				this.Visible = visibility;
				this.Animating = false;
			}
			else
			{
				if (visibility)
				{
					// A show activates the object before tweening so the change can be seen; a
					// hide keeps the object active until the tween completes.
					this.gameObject.SetActive(true);
				}
				
				UiAnimationDefinition definition = visibility ? this.showConfiguration : this.hideConfiguration;
				Tween tween = null;
				// The tween moves from the current property value to the target over
				// definition.Duration. Example: hiding a float from 1 toward hiddenFloat 0 makes
				// FloatSetter write values falling from 1 to 0. A type value outside the enum
				// throws.
				switch (this.type)
				{
					case Types.Float:
						tween = DOTween.To(this.FloatGetter, this.FloatSetter,
							visibility ? this.visibleFloat : this.hiddenFloat, definition.Duration);
						break;
					case Types.Color:
						tween = DOTween.To(this.ColorGetter, this.ColorSetter,
							visibility ? this.visibleColor : this.hiddenColor, definition.Duration);
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

				tween.SetDelay(definition.Delay)
					.SetEase(definition.Ease)
					.OnComplete(() =>
					{
						// Visible and Animating are updated before the events, so handlers already
						// see the new state.
						this.Visible = visibility;
						this.Animating = false;
						if (visibility)
						{
							this.OnShowComplete?.Invoke();
						}
						else
						{
							this.OnHideComplete?.Invoke();
							if (this.disableOnHide)
							{
								this.gameObject.SetActive(false);
							}
						}
					});
			}
		}

		/// <summary>
		/// These accessors go through the Material property, so the first tween step creates the
		/// instance if it does not exist yet.
		/// </summary>
		private float FloatGetter()
		{
			return this.Material.GetFloat(this.materialProperty);
		}

		private void FloatSetter(float value)
		{
			this.Material.SetFloat(this.materialProperty, value);
		}

		private Color ColorGetter()
		{
			return this.Material.GetColor(this.materialProperty);
		}

		private void ColorSetter(Color value)
		{
			this.Material.SetColor(this.materialProperty, value);
		}

		protected override void Reset()
		{
		}

		/// <summary>
		/// Selects which pair of serialized values is used, the float pair or the color pair.
		/// </summary>
		private enum Types
		{
			Float,
			Color
		}
	}
}
