/*
 * Shows and hides a target RectTransform through a UiAnimation, keeping Visible and Animating up
 * to date. It raises the base class callbacks and the inspector UnityEvents, manages the object's
 * active state, and can block interaction while hiding. SetVisibility first stops any running
 * animation. When the call isn't instant and the animation's Mode covers that direction, it tweens
 * toward the new state; otherwise it applies the end state at once and finishes immediately. Both
 * paths clear Animating in their completion handlers.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.UI.Animation
{
	[RequireComponent(typeof(RectTransform))]
	public class UiItem : UiItemBase
	{
		[UnityEngine.Serialization.FormerlySerializedAs("DeactivateOnHide")]
		[SerializeField]
		bool deactivateOnHide = true;
		public bool DeactivateOnHide
		{
			get { return deactivateOnHide; }
			set { deactivateOnHide = value; }
		}

		[UnityEngine.Serialization.FormerlySerializedAs("BlockInteractable")]
		[SerializeField]
		bool blockInteractable;
		public bool BlockInteractable
		{
			get { return blockInteractable; }
			set { blockInteractable = value; }
		}

		[SerializeField]
		RectTransform target;

		[SerializeField]
		UiAnimation uiAnimation;
		public UiAnimation UiAnimation
		{
			get
			{
				// With nothing assigned, a UiAnimationNull is created and kept, so showing and
				// hiding only toggle the active state.
				if (uiAnimation == null)
				{
					uiAnimation = ScriptableObject.CreateInstance<UiAnimationNull>();
				}

				return uiAnimation;
			}
			set { uiAnimation = value; }
		}

		public RectTransform Target
		{
			get { return target; }
			set { target = value; }
		}

		[SerializeField]
		UnityEvent showEvent = new UnityEvent();

		[SerializeField]
		UnityEvent showCompleteEvent = new UnityEvent();

		[SerializeField]
		UnityEvent hideEvent = new UnityEvent();

		[SerializeField]
		UnityEvent hideCompleteEvent = new UnityEvent();

		protected override void SetVisibility(bool visibility, bool instant)
		{
			// Every path below either calls ShowComplete or HideComplete directly or passes one of
			// them as the animation's callback, and both of those clear this flag.
			Animating = true;

			// Showing an item that is already visible only replays completion; hiding an item that
			// is already hidden runs the whole hide again.
			if (this.Visible == visibility)
			{
				if (visibility == true)
				{
					ShowComplete();
					return;
				}
			}

			if (visibility == true)
			{
				gameObject.SetActive(true);
			}
			else
			{
				// Interaction is switched off as hiding begins; ShowComplete switches it back on.
				SetInteractable(false);
			}

			// The tween animations kill without completing, so the earlier call's completion
			// handler is dropped and only this call's handler runs.
			UiAnimation.KillAnimation(target); //make sure previous animation stops

			if (visibility == true)
			{
				gameObject.SetActive(true);

				if (instant == false &&
					(this.UiAnimation.Mode == UiAnimation.AnimationMode.In ||
					 this.UiAnimation.Mode == UiAnimation.AnimationMode.Both))
				{
					// Snaps to the hidden state first, so a show always animates from hidden, even
					// after a hide was interrupted.
					UiAnimation.SetHidden(target);
					UiAnimation.AnimateToVisible(target, ShowComplete);

					// OnShow and showEvent are raised after the animation starts; with
					// UiAnimationNull, ShowComplete has already run by this point.
					if (OnShow != null)
					{
						OnShow();
					}

					showEvent.Invoke();
				}
				else
				{
					UiAnimation.SetVisible(target);
					ShowComplete();
				}
			}
			else
			{
				if (instant == false &&
					(this.UiAnimation.Mode == UiAnimation.AnimationMode.Out ||
					 this.UiAnimation.Mode == UiAnimation.AnimationMode.Both))
				{
					UiAnimation.AnimateToHidden(target, HideComplete);

					if (OnHide != null)
					{
						OnHide();
					}

					hideEvent.Invoke();
				}
				else
				{
					UiAnimation.SetHidden(target);
					HideComplete();
				}
			}

			// Set last, so completion handlers that run synchronously above still see the previous
			// Visible value.
			this.Visible = visibility;
		}

		void ShowComplete()
		{
			if (OnShowComplete != null)
			{
				OnShowComplete();
			}

			showCompleteEvent.Invoke();

			SetInteractable(true);

			Animating = false;
		}

		void HideComplete()
		{
			if (deactivateOnHide == true)
			{
				gameObject.SetActive(false);
			}

			if (OnHideComplete != null)
			{
				OnHideComplete();
			}

			hideCompleteEvent?.Invoke();

			Animating = false;
		}

		protected override void Reset()
		{
			if (target == null)
			{
				// An editor reset targets this object's own RectTransform.
				target = GetComponent<RectTransform>();
			}
		}

		protected override void SetInteractable(bool interactable)
		{
			// Interactability is changed only when blockInteractable is set; otherwise it is left
			// untouched.
			if (blockInteractable == false)
			{
				return;
			}

			base.SetInteractable(interactable);
		}
	}
}
