/*
 * Defines the legacy animation asset contract: put a RectTransform into its visible or hidden end
 * state at once, tween it there with a completion callback, or stop the tween.
 * UiAnimationDefinition carries the delay, duration and ease that tween-based subclasses read, and
 * UiAnimationNull provides immediate, tween-free behaviour.
 */
using JalvaNor.Platypus;
using JalvaNor.Platypus.Util;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace JalvaNor.Penguin.UI.Animation
{
	public abstract class UiAnimation : ScriptableObject
	{
		/// <summary>
		/// Read by UiItem: In animates only showing, Out only hiding, Both animates both; a
		/// direction that isn't covered is applied instantly.
		/// </summary>
		public enum AnimationMode
		{
			In,
			Out,
			Both
		}

		[SerializeField]
		AnimationMode mode = AnimationMode.Both;
		public AnimationMode Mode { get { return mode; } }

		public abstract void SetVisible(RectTransform target);

		public abstract void SetHidden(RectTransform target);

		public abstract void AnimateToVisible(RectTransform target, Action onComplete);

		public abstract void AnimateToHidden(RectTransform target, Action onComplete);

		public abstract void KillAnimation(RectTransform target);
	}

	#region generic animation classes

	[Serializable]
	public class UiAnimationDefinition
	{
		[SerializeField]
		float delay = 0;
		public float Delay { get { return delay; } }

		[SerializeField]
		float duration = 1f;
		public float Duration { get { return duration; } }

		[SerializeField]
		Ease ease = Ease.InOutSine;
		public Ease Ease { get { return ease; } }

		/// <summary>
		/// Builds a new instance on each read with the same values as the field initializers, so
		/// callers never share one object.
		/// </summary>
		public static UiAnimationDefinition Default
		{
			get
			{
				return new UiAnimationDefinition
				{
					delay = 0f,
					duration = 1f,
					ease = Ease.InOutSine
				};
			}
		}
	}

	/// <summary>
	/// Fallback that UiItem creates when no animation is assigned: it switches the target's active
	/// state and calls onComplete synchronously, before returning.
	/// </summary>
	public class UiAnimationNull : UiAnimation
	{
		public override void SetVisible(RectTransform target)
		{
			target.gameObject.SetActive(true);
		}

		public override void SetHidden(RectTransform target)
		{
			target.gameObject.SetActive(false);
		}

		public override void AnimateToVisible(RectTransform target, Action onComplete)
		{
			target.gameObject.SetActive(true);

			if (onComplete != null)
			{
				onComplete();
			}
		}

		public override void AnimateToHidden(RectTransform target, Action onComplete)
		{
			target.gameObject.SetActive(false);

			if (onComplete != null)
			{
				onComplete();
			}
		}

		#region implemented abstract members of UiAnimation

		public override void KillAnimation(RectTransform target)
		{
			//do nothing
		}

		#endregion
	}

	#endregion
}
