/*
 * Applies a single child animation to every direct child of the target. Instant set and kill calls
 * go to each child; animated calls share one MultiCallback, so the caller's onComplete runs once,
 * after every child has reported completion. With no child animation set, each child counts as
 * completed immediately, so onComplete still runs.
 */
using JalvaNor.Platypus;
using JalvaNor.Platypus.Util;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace JalvaNor.Penguin.UI.Animation
{
	[CreateAssetMenu(menuName = "UiAnimation/Animate Children")]
	public class UiChildrenAnimation : UiAnimation
	{
		[SerializeField]
		UiAnimation childAnimation;

		public override void SetVisible(RectTransform target)
		{
			for (int i = 0; i < target.childCount; i++)
			{
				if (childAnimation == null)
				{
					continue; //fail safe if child animation not set
				}

				// The cast gives null for any child that is a plain Transform rather than a
				// RectTransform.
				childAnimation.SetVisible(target.GetChild(i) as RectTransform);
			}
		}

		public override void SetHidden(RectTransform target)
		{
			for (int i = 0; i < target.childCount; i++)
			{
				if (childAnimation == null)
				{
					continue; //fail safe if child animation not set
				}

				childAnimation.SetHidden(target.GetChild(i) as RectTransform);
			}
		}

		public override void AnimateToVisible(RectTransform target, Action onComplete)
		{
			// A MultiCallback for zero children would never receive a Complete call, so onComplete
			// is run directly.
			if (target.childCount <= 0)
			{
				onComplete?.Invoke();
				return;
			}

			// One completion per child: with 3 children, onComplete runs on the third call to
			// Complete, whether those calls arrive synchronously or later.
			MultiCallback multiCallback = new MultiCallback(onComplete, target.childCount);

			for (int i = 0; i < target.childCount; i++)
			{
				// Counts the child as finished so the total still reaches zero.
				if (childAnimation == null)
				{
					//fail safe if child animation not set
					multiCallback.Complete();
					continue;
				}

				childAnimation.AnimateToVisible(target.GetChild(i) as RectTransform, multiCallback.Complete);
			}
		}

		public override void AnimateToHidden(RectTransform target, Action onComplete)
		{
			if (target.childCount <= 0)
			{
				onComplete?.Invoke();
				return;
			}

			MultiCallback multiCallback = new MultiCallback(onComplete, target.childCount);

			for (int i = 0; i < target.childCount; i++)
			{
				if (childAnimation == null)
				{
					multiCallback.Complete();
					continue;
				}

				childAnimation.AnimateToHidden(target.GetChild(i) as RectTransform, multiCallback.Complete);
			}
		}

		#region overrides

		public override void KillAnimation(RectTransform target)
		{
			for (int i = 0; i < target.childCount; i++)
			{
				if (childAnimation == null)
				{
					continue;
				}

				childAnimation.KillAnimation(target.GetChild(i) as RectTransform);
			}
		}

		#endregion
	}
}
