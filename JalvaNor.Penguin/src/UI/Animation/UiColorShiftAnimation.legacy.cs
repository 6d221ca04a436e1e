/*
 * Tints the MaskableGraphic on the target between a visible and a hidden color. Instant calls
 * assign the color directly, while animated calls tween it with DOTween using the delay, duration
 * and ease from the matching direction's definition, and then run the completion callback.
 */
using JalvaNor.Platypus;
using JalvaNor.Platypus.Util;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace JalvaNor.Penguin.UI.Animation
{
	[CreateAssetMenu(menuName = "UiAnimation/ColorShift")]
	public class UiColorShiftAnimation : UiAnimation
	{
		[Header("Visible")]
		[SerializeField]
		ColorReference visibleColor;
		[SerializeField]
		UiAnimationDefinition showConfiguration;

		[Header("Hidden")]
		[SerializeField]
		ColorReference hiddenColor;
		[SerializeField]
		UiAnimationDefinition hideConfiguration;

		public override void SetVisible(RectTransform target)
		{
			// The ColorReference is assigned to a Color here, so it must convert implicitly; the
			// tweens read its Value.
			GetTargetGraphic(target).color = visibleColor;
		}

		public override void SetHidden(RectTransform target)
		{
			GetTargetGraphic(target).color = hiddenColor;
		}

		public override void AnimateToVisible(RectTransform target, Action onComplete = null)
		{
			// The tween starts from the graphic's current color: with delay 0.2 and duration 1,
			// visibleColor is reached 1.2 seconds after the call.
			GetTargetGraphic(target).DOColor(visibleColor.Value, showConfiguration.Duration).
										SetDelay(showConfiguration.Delay).
										SetEase(showConfiguration.Ease).OnComplete(() =>
				{
					onComplete?.Invoke();
				});
		}

		public override void AnimateToHidden(RectTransform target, Action onComplete = null)
		{
			GetTargetGraphic(target).DOColor(hiddenColor.Value, hideConfiguration.Duration).
										SetDelay(hideConfiguration.Delay).
										SetEase(hideConfiguration.Ease).OnComplete(() =>
				{
					onComplete?.Invoke();
				});
		}

		public override void KillAnimation(RectTransform target)
		{
			// Stops tweens on the graphic where they are; without completing them, their
			// OnComplete callbacks never run.
			GetTargetGraphic(target).DOKill(complete: false);
		}

		MaskableGraphic GetTargetGraphic(RectTransform target)
		{
			return target.GetComponent<MaskableGraphic>();
		}
	}
}
