// Stand-in for DOTween (DG.Tweening, shortcuts and UI/Sprite modules): the DO… extension methods the app calls on engine and UI objects.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
			=> TweenManager.Make(target, () => target.position, x => target.position = x, endValue, duration, TweenManager.Lerp);

		public static Tweener DOMoveX(this Transform target, float endValue, float duration)
			=> TweenManager.Make(target, () => target.position.x, x => { var p = target.position; p.x = x; target.position = p; }, endValue, duration, TweenManager.Lerp);

		public static Tweener DOMoveY(this Transform target, float endValue, float duration)
			=> TweenManager.Make(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue, duration, TweenManager.Lerp);

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
			=> TweenManager.Make(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, TweenManager.Lerp);

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
			=> TweenManager.Make(target, () => target.localScale, x => target.localScale = x, endValue, duration, TweenManager.Lerp);

		public static Tweener DOScale(this Transform target, float endValue, float duration)
			=> target.DOScale(new Vector3(endValue, endValue, endValue), duration);

		// Fast: each Euler angle takes the shortest way round.
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
			=> TweenManager.Make(target, () => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), endValue, duration, TweenManager.Lerp,
				(start, end) => start + new Vector3(Shortest(end.x - start.x), Shortest(end.y - start.y), Shortest(end.z - start.z)));

		public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
			=> Punch(target, () => target.localPosition, x => target.localPosition = x, punch, duration, vibrato, elasticity);

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
			=> Punch(target, () => target.localScale, x => target.localScale = x, punch, duration, vibrato, elasticity);

		public static Tweener DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
			=> Punch(target, () => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), punch, duration, vibrato, elasticity);

		public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
			=> Jump(target, () => target.position, x => target.position = x, endValue, jumpPower, numJumps, duration, snapping);

		public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
			=> Jump(target, () => target.localPosition, x => target.localPosition = x, endValue, jumpPower, numJumps, duration, snapping);

		public static Tweener DOColor(this Material target, Color endValue, float duration)
			=> TweenManager.Make(target, () => target.color, x => target.color = x, endValue, duration, TweenManager.Lerp);

		/// <summary>
		/// This stub tweens whether or not the material has the property. DOTween first checks
		/// HasProperty, and when the property is missing it returns null without creating a tween.
		/// </summary>
		public static Tweener DOFloat(this Material target, float endValue, int propertyID, float duration)
			=> TweenManager.Make(target, () => target.GetFloat(propertyID), x => target.SetFloat(propertyID, x), endValue, duration, TweenManager.Lerp);

		public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

		static float Shortest(float delta)
		{
			delta %= 360f;
			return delta > 180f ? delta - 360f : delta < -180f ? delta + 360f : delta;
		}

		internal static Vector3 ClampMagnitude(Vector3 v, float max) => v.magnitude > max ? v.normalized * max : v;

		// Cumulative end fractions of n segments: lengths growing 1, 2, 3… when the motion decays, equal otherwise.
		internal static float[] SegmentEnds(int n, bool growing)
		{
			var ends = new float[n];
			float sum = growing ? n * (n + 1) / 2f : n, acc = 0f;
			for (int i = 0; i < n; i++) ends[i] = (acc += growing ? i + 1 : 1) / sum;
			ends[n - 1] = 1f;
			return ends;
		}

		// Out to punch, back past the start (scaled by elasticity) with decreasing strength, and home.
		static Tweener Punch(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity)
		{
			elasticity = Mathf.Clamp01(elasticity);
			float strength = punch.magnitude;
			int n = Math.Max(2, (int)(vibrato * duration));
			float decay = strength / n;
			var offsets = new Vector3[n];
			for (int i = 0; i < n - 1; i++)
			{
				offsets[i] = i == 0 ? punch : i % 2 != 0 ? -ClampMagnitude(punch, strength * elasticity) : ClampMagnitude(punch, strength);
				strength -= decay;
			}
			return TweenManager.Add(new PathTweener(getter, setter, offsets, SegmentEnds(n, true), duration) { target = target });
		}

		static Sequence Jump(Transform target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping)
		{
			Action<Vector3> set = snapping ? x => setter(new Vector3(Mathf.Round(x.x), Mathf.Round(x.y), Mathf.Round(x.z))) : setter;
			var s = DOTween.Sequence();
			s.target = target;
			s.easeType = Ease.OutQuad;
			return s.DoInsert(0f, new JumpTweener(getter, set, endValue, jumpPower, numJumps, duration) { target = target });
		}
	}

	public static class DOTweenModuleUI
	{
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
			=> TweenManager.Make(target, () => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, TweenManager.Lerp);

		public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
			=> TweenManager.Make(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, TweenManager.Lerp);

		public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration)
			=> TweenManager.Make(target, () => target.anchorMin, x => target.anchorMin = x, endValue, duration, TweenManager.Lerp);

		public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration)
			=> TweenManager.Make(target, () => target.anchorMax, x => target.anchorMax = x, endValue, duration, TweenManager.Lerp);

		public static Tweener DOPivot(this RectTransform target, Vector2 endValue, float duration)
			=> TweenManager.Make(target, () => target.pivot, x => target.pivot = x, endValue, duration, TweenManager.Lerp);

		// Random directions, each roughly opposite the previous one, within strength; fading out when asked; ends where it began.
		public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
		{
			int n = Math.Max(2, (int)(vibrato * duration));
			var offsets = new Vector3[n];
			float angle = UnityEngine.Random.Range(0f, 360f);
			for (int i = 0; i < n - 1; i++)
			{
				if (i > 0) angle = angle - 180f + UnityEngine.Random.Range(-randomness, randomness);
				float k = fadeOut ? 1f - i / (float)(n - 1) : 1f, rad = angle * Mathf.Deg2Rad;
				offsets[i] = new Vector3((float)Math.Cos(rad) * strength.x * k, (float)Math.Sin(rad) * strength.y * k, 0f);
			}
			Action<Vector3> set = x => target.anchoredPosition = snapping ? new Vector2(Mathf.Round(x.x), Mathf.Round(x.y)) : new Vector2(x.x, x.y);
			return TweenManager.Add(new PathTweener(() => target.anchoredPosition, set, offsets, ShortcutExtensions.SegmentEnds(n, fadeOut), duration) { target = target });
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
			=> TweenManager.Make(target, () => target.color, x => target.color = x, endValue, duration, TweenManager.Lerp);

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
			=> TweenManager.Make(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, TweenManager.Lerp);

		public static Tweener DOFillAmount(this Image target, float endValue, float duration)
			=> TweenManager.Make(target, () => target.fillAmount, x => target.fillAmount = x, Mathf.Clamp01(endValue), duration, TweenManager.Lerp);

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
			=> TweenManager.Make(target, () => target.alpha, x => target.alpha = x, endValue, duration, TweenManager.Lerp);

		public static Tweener DOMinSize(this LayoutElement target, Vector2 endValue, float duration)
			=> TweenManager.Make(target, () => new Vector2(target.minWidth, target.minHeight), x => { target.minWidth = x.x; target.minHeight = x.y; }, endValue, duration, TweenManager.Lerp);

		public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration)
			=> TweenManager.Make(target, () => new Vector2(target.preferredWidth, target.preferredHeight), x => { target.preferredWidth = x.x; target.preferredHeight = x.y; }, endValue, duration, TweenManager.Lerp);

		public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration)
			=> TweenManager.Make(target, () => target.horizontalNormalizedPosition, x => target.horizontalNormalizedPosition = x, endValue, duration, TweenManager.Lerp);
	}

	public static class DOTweenModuleSprite
	{
		public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
			=> TweenManager.Make(target, () => target.color, x => target.color = x, endValue, duration, TweenManager.Lerp);

		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
			=> TweenManager.Make(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration, TweenManager.Lerp);
	}
}
