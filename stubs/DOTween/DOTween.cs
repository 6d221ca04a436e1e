// Stand-in for DOTween (DG.Tweening, entry points): DOTween.To/Sequence/Kill, the per-frame driver and the settings/control extensions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	// Created on first use (kept across scene loads); its Update advances every root tween by Time.deltaTime.
	// Destroyed only when the engine is torn down: every tween is dropped then.
	internal sealed class DOTweenComponent : MonoBehaviour, IDOTweenInit
	{
		/// <summary>
		/// Every root tween advances here by the scaled Time.deltaTime once per frame. DOTween also
		/// has late, fixed, manual and unscaled update types and a global DOTween.timeScale, and
		/// this stub applies none of them.
		/// </summary>
		void Update() => TweenManager.Update(Time.deltaTime);

		void OnDestroy()
		{
			foreach (var t in TweenManager.tweens) t.active = t.isPlaying = false;
			TweenManager.tweens.Clear();
		}
	}

	internal static class TweenManager
	{
		internal static readonly List<Tween> tweens = new List<Tween>();
		static DOTweenComponent runner;

		internal static DOTweenComponent Runner
		{
			get
			{
				if (runner == null)
				{
					var go = new GameObject("[DOTween]");
					UnityEngine.Object.DontDestroyOnLoad(go);
					runner = go.AddComponent<DOTweenComponent>();
				}
				return runner;
			}
		}

		internal static T Add<T>(T t) where T : Tween
		{
			_ = Runner;
			tweens.Add(t);
			return t;
		}

		internal static Tweener Make<T>(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> adjustEnd = null)
			=> Add(new TweenerCore<T>(getter, setter, endValue, duration, lerp, adjustEnd) { target = target });

		internal static void Update(float deltaTime)
		{
			foreach (var t in tweens.ToArray())
				if (t.active && !t.isSequenced) t.Update(deltaTime);
		}

		// Root tweens only: nested tweens are controlled by their Sequence.
		internal static int Kill(Func<Tween, bool> match, bool complete)
		{
			var hits = tweens.Where(t => t.active && !t.isSequenced && match(t)).ToArray();
			if (complete) foreach (var t in hits) t.DoComplete();
			foreach (var t in hits) t.Despawn();
			return hits.Length;
		}

		internal static float Lerp(float a, float b, float t) => a + (b - a) * t;
		internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) => a + (b - a) * t;
		internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
		internal static Color Lerp(Color a, Color b, float t) => a + (b - a) * t;
	}
}

namespace DG.Tweening
{
	/// <summary>
	/// This interface is empty in this stub. DOTween's IDOTweenInit also offers SetCapacity, which
	/// can be chained after Init.
	/// </summary>
	public interface IDOTweenInit { }

	public static class DOTween
	{
		/// <summary>
		/// Init takes no arguments here and only makes sure the driver object exists. DOTween.Init
		/// accepts optional recycling, safe mode and log behaviour settings.
		/// </summary>
		public static IDOTweenInit Init() => TweenManager.Runner;

		public static Sequence Sequence() => TweenManager.Add(new Sequence());

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
			=> TweenManager.Make(null, () => getter(), x => setter(x), endValue, duration, TweenManager.Lerp);

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
			=> TweenManager.Make(null, () => getter(), x => setter(x), endValue, duration, TweenManager.Lerp);

		// Matches tweens whose id equals targetOrId or whose target is it.
		public static int Kill(object targetOrId, bool complete = false)
			=> targetOrId == null ? 0 : TweenManager.Kill(t => Equals(t.id, targetOrId) || Equals(t.target, targetOrId), complete);

		public static int KillAll(bool complete = false) => TweenManager.Kill(t => true, complete);
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			if (t != null && t.active) { t.easeType = ease; t.easeCurve = null; }
			return t;
		}

		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
		{
			if (t != null && t.active) t.easeCurve = animCurve;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (t == null || !t.active || t.creationLocked) return t;
			if (t is Sequence s) s.PrependInterval(delay);
			else t.delay = delay;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			if (t == null || !t.active || t.creationLocked) return t;
			t.loops = loops == 0 ? 1 : Math.Max(loops, -1);
			t.loopType = loopType;
			return t;
		}

		public static T SetId<T>(this T t, object objectId) where T : Tween
		{
			if (t != null && t.active) t.id = objectId;
			return t;
		}

		public static T From<T>(this T t) where T : Tweener
		{
			if (t != null && t.active && !t.creationLocked) t.SetFrom();
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStart = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onUpdate = action; return t; }
		public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onStepComplete = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null && t.active) t.onComplete = action; return t; }

		public static Sequence Append(this Sequence s, Tween t) => s.DoInsert(s.duration, t);
		public static Sequence Join(this Sequence s, Tween t) => s.DoInsert(s.lastInsertTime, t);
		public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s.DoInsert(atPosition, t);
		public static Sequence AppendInterval(this Sequence s, float interval) => s.DoAppendInterval(interval);
		public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.DoInsertCallback(s.duration, callback);
		public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) => s.DoInsertCallback(atPosition, callback);
	}

	public static class TweenExtensions
	{
		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.active || t.isSequenced) return;
			if (complete) t.DoComplete();
			t.Despawn();
		}

		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active && !t.isSequenced) t.isPlaying = true;
			return t;
		}

		public static float Duration(this Tween t, bool includeLoops = true) => t == null ? 0f : includeLoops ? t.FullDuration : t.duration;

		public static float Elapsed(this Tween t, bool includeLoops = true)
		{
			if (t == null) return 0f;
			if (includeLoops) return t.fullPosition;
			t.Locate(t.fullPosition, out _, out float local);
			return local;
		}

		public static float Delay(this Tween t) => t == null ? 0f : t.delay;

		// A coroutine started on the driver that ends when the tween is complete or killed.
		public static YieldInstruction WaitForCompletion(this Tween t)
		{
			if (t == null || !t.active) return null;
			return TweenManager.Runner.StartCoroutine(WaitRoutine(t));
		}

		static IEnumerator WaitRoutine(Tween t)
		{
			while (t.active && !t.isComplete) yield return null;
		}
	}
}
