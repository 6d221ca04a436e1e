/*
 * Drives the UiItem on this object with whatever UiAnimation is passed to PlayAnimation, and
 * reports both show and hide completion through one event carrying this skeleton. The content
 * transform holds children that can be cleared at once.
 */
using JalvaNor.Penguin.Util;

using System;

using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	public class UiAnimationSkeleton : MonoBehaviour
	{
		[SerializeField]
		RectTransform content;
		public RectTransform Content
		{
			get { return content; }
		}

		public event Action<UiAnimationSkeleton> OnAnimationComplete;

		UiItem animator;

		void Awake()
		{
			SetupAnimator();
		}

		void SetupAnimator()
		{
			animator = GetComponent<UiItem>();

			if (animator == null)
			{
				PLog.Error("No UiItem on skeleton!");
				return;
			}

			// Plain assignment replaces any handler already set on these UiItem callbacks.
			animator.OnHideComplete = () =>
			{
				if (OnAnimationComplete != null)
				{
					OnAnimationComplete(this);
				}
			};

			animator.OnShowComplete = () =>
			{
				if (OnAnimationComplete != null)
				{
					OnAnimationComplete(this);
				}
			};
		}

		public void PlayAnimation(UiAnimation anim, bool show)
		{
			// Covers calls that arrive before Awake has run.
			if (animator == null)
			{
				SetupAnimator();
			}

			animator.UiAnimation = anim;
			animator.SetVisibility(show);
		}

		public void RemoveContent()
		{
			while (content.transform.childCount > 0)
			{
				// DestroyImmediate removes the child at once, so childCount drops and index 0 is
				// always the next child; a deferred Destroy would leave the count unchanged and
				// the loop would never end.
				DestroyImmediate(content.transform.GetChild(0).gameObject);
			}
		}
	}
}
