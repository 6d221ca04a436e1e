/*
 * Fades the target's CanvasGroup between hiddenAlpha and visibleAlpha, either by setting the alpha
 * directly or by tweening it with the duration and ease of the matching definition and then
 * running the completion callback.
 */
using JalvaNor.Platypus;
using JalvaNor.Platypus.Util;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace JalvaNor.Penguin.UI.Animation
{
	[CreateAssetMenu(menuName = "UiAnimation/Fade")]
	public class UiFadeAnimation : UiAnimation
	{
		[Header("Hidden")]
		[SerializeField]
		float hiddenAlpha;
		[SerializeField]
		UiAnimationDefinition hideConfiguration;

		[Header("Visible")]
		[SerializeField]
		float visibleAlpha = 1;
		[SerializeField]
		UiAnimationDefinition showConfiguration;

		public override void SetVisible(RectTransform target)
		{
			target.gameObject.GetComponent<CanvasGroup>(true).alpha = this.visibleAlpha;
		}

		public override void SetHidden(RectTransform target)
		{
			target.gameObject.GetComponent<CanvasGroup>(true).GetComponent<CanvasGroup>().alpha = this.hiddenAlpha;
		}

		public override void AnimateToVisible(RectTransform target, Action onComplete)
		{
			// The fade runs from the group's current alpha: starting from 0 with a duration of
			// 0.5, it reaches visibleAlpha half a second later.
			target.gameObject.GetComponent<CanvasGroup>(true).DOFade(visibleAlpha, showConfiguration.Duration).
															SetEase(showConfiguration.Ease).OnComplete(() =>
				{
					onComplete?.Invoke();
				});
		}

		public override void AnimateToHidden(RectTransform target, Action onComplete)
		{
			target.gameObject.GetComponent<CanvasGroup>(true).DOFade(hiddenAlpha, hideConfiguration.Duration).
															SetEase(hideConfiguration.Ease).OnComplete(() =>
				{
					onComplete?.Invoke();
				});
		}

		public override void KillAnimation(RectTransform target)
		{
			// Kills fade tweens on the group without completing them, so the onComplete passed to
			// them is not called.
			target.GetComponent<CanvasGroup>().DOKill(complete: false);
		}
	}
}
