// Stand-in for DOTween (DG.Tweening, core): Tween, Tweener and Sequence with real easing, delays, loops (Restart/Yoyo/Incremental), From and callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	/// <summary>
	/// This enum holds only some of DOTween's Ease members, with the same numeric values. Code that
	/// names an unlisted curve, such as InQuad, does not compile against this stub.
	/// </summary>
	public enum Ease { Linear = 1, InSine = 2, OutSine = 3, InOutSine = 4, OutQuad = 6, InCubic = 8, InQuint = 14, OutQuint = 15, InBack = 26, OutBack = 27 }
	public enum LoopType { Restart, Yoyo, Incremental }
	/// <summary>
	/// DOTween's RotateMode also has FastBeyond360, WorldAxisAdd and LocalAxisAdd. This stub offers
	/// only Fast.
	/// </summary>
	public enum RotateMode { Fast }

	public abstract class Tween
	{
		internal object id, target;
		internal float duration, delay, elapsedDelay, fullPosition;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease easeType;
		internal AnimationCurve easeCurve;
		internal TweenCallback onStart, onUpdate, onStepComplete, onComplete;
		/// <summary>
		/// autoKill and isPlaying always start true here. DOTween takes them from
		/// DOTween.defaultAutoKill and DOTween.defaultAutoPlay, which give the same result unless
		/// the app changes those settings.
		/// </summary>
		internal bool active = true, isPlaying = true, autoKill = true, startupDone, playedOnce, isComplete, creationLocked, isSequenced;
		internal Sequence sequenceParent;

		internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;
		internal int LoopsDone(float p) => loops >= 0 && p >= FullDuration ? loops : duration > 0 ? (int)(p / duration) : 0;

		// Loop index and time inside it; the very end counts as the end of the last loop.
		internal void Locate(float p, out int loop, out float local)
		{
			if (duration <= 0 || loops >= 0 && p >= FullDuration) { loop = Math.Max(loops, 1) - 1; local = duration; return; }
			loop = (int)(p / duration);
			local = Math.Min(p - loop * duration, duration);
		}

		internal abstract void Startup();
		internal abstract void Apply(float from, float to, bool natural);

		// Moves to an absolute time (loops included, delay excluded). natural is false for Complete and rewinds:
		// then OnStart, OnStepComplete and sequence callbacks are skipped, as in DOTween.
		internal void Goto(float to, bool natural)
		{
			if (!startupDone) { startupDone = true; Startup(); }
			if (natural && !playedOnce) { playedOnce = true; Call(onStart); if (!active) return; }
			to = Math.Max(0f, Math.Min(to, FullDuration));
			float from = fullPosition;
			int prevLoops = LoopsDone(from), newLoops = LoopsDone(to);
			bool wasComplete = isComplete;
			fullPosition = to;
			isComplete = loops >= 0 && to >= FullDuration;
			Apply(from, to, natural);
			if (!active) return;
			Call(onUpdate);
			if (natural) for (int i = prevLoops; i < newLoops && active; i++) Call(onStepComplete);
			if (isComplete && !wasComplete && active) Call(onComplete);
		}

		// One frame for a root tween: the delay first, then the tween itself.
		internal void Update(float dt)
		{
			if (!isPlaying) return;
			creationLocked = true;
			if (elapsedDelay < delay)
			{
				elapsedDelay += dt;
				if (elapsedDelay < delay) return;
				dt = elapsedDelay - delay;
			}
			Goto(fullPosition + dt, true);
			if (isComplete && active) { isPlaying = false; if (autoKill) Despawn(); }
		}

		// Infinite loops cannot complete (DOTween does nothing then).
		internal void DoComplete()
		{
			if (!active || loops < 0 || isComplete) return;
			creationLocked = true;
			Goto(FullDuration, false);
			isPlaying = false;
			if (autoKill) Despawn();
		}

		internal virtual void Despawn()
		{
			if (!active) return;
			active = isPlaying = false;
			TweenManager.tweens.Remove(this);
		}

		// Safe mode: an exception in a callback is logged as a warning and the tween goes on.
		internal void Call(TweenCallback callback)
		{
			if (callback == null) return;
			try { callback(); }
			catch (Exception e) { Debug.LogWarning("DOTween safe mode captured an error in a tween callback: " + e); }
		}

		internal static float Evaluate(Ease ease, AnimationCurve curve, float t)
		{
			if (curve != null) return curve.Evaluate(t);
			// The Back overshoot is fixed in this stub. DOTween uses the tween's own overshoot,
			// which defaults to this same 1.70158 and can be changed through the SetEase overload
			// that takes an overshoot.
			const float s = 1.70158f;
			switch (ease)
			{
				case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
				case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
				case Ease.OutQuad: return -t * (t - 2f);
				case Ease.InCubic: return t * t * t;
				case Ease.InQuint: return t * t * t * t * t;
				case Ease.OutQuint: t -= 1f; return t * t * t * t * t + 1f;
				case Ease.InBack: return t * t * ((s + 1f) * t - s);
				case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
				default: return t;
			}
		}
	}

	public abstract class Tweener : Tween
	{
		/// <summary>
		/// OutQuad is fixed here for every Tweener. DOTween uses DOTween.defaultEaseType, which is
		/// OutQuad unless the app changes it.
		/// </summary>
		internal Tweener() { easeType = Ease.OutQuad; }

		internal virtual void SetFrom() { }

		// f: raw progress of the current loop (mirrored on yoyo returns); increments: loops to add for Incremental.
		internal abstract void Evaluate(float f, int increments);

		internal float Eased(float f) => f <= 0f ? 0f : f >= 1f ? 1f : Evaluate(easeType, easeCurve, f);

		internal override void Apply(float from, float to, bool natural)
		{
			// Safe mode: a destroyed target stops the tween instead of throwing.
			if (target is UnityEngine.Object o && o == null) { if (!isSequenced) Despawn(); return; }
			Locate(to, out int loop, out float local);
			float f = duration > 0 ? local / duration : 1f;
			if (loopType == LoopType.Yoyo && (loop & 1) == 1) f = 1f - f;
			int increments = loopType == LoopType.Incremental ? loop : 0;
			if (sequenceParent != null && sequenceParent.loopType == LoopType.Incremental)
			{
				sequenceParent.Locate(sequenceParent.fullPosition, out int parentLoop, out _);
				increments += (loopType == LoopType.Incremental ? loops : 1) * parentLoop;
			}
			try { Evaluate(f, increments); }
			catch (Exception e) { Debug.LogWarning("DOTween safe mode captured an error while tweening: " + e.Message); if (!isSequenced) Despawn(); }
		}
	}

	// A getter/setter tween between a start (read when it starts, or set by From) and an end value.
	internal sealed class TweenerCore<T> : Tweener
	{
		readonly Func<T> getter;
		readonly Action<T> setter;
		readonly Func<T, T, float, T> lerp;
		readonly Func<T, T, T> adjustEnd;
		T startValue, endValue;
		bool hasStartValue;

		internal TweenerCore(Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> adjustEnd)
		{
			this.getter = getter; this.setter = setter; this.endValue = endValue; this.duration = duration; this.lerp = lerp; this.adjustEnd = adjustEnd;
		}

		internal override void Startup()
		{
			if (!hasStartValue) startValue = getter();
			if (adjustEnd != null) endValue = adjustEnd(startValue, endValue);
		}

		// From(): the current value becomes the end and the target jumps to the given value at once.
		internal override void SetFrom()
		{
			T current = getter();
			startValue = endValue;
			endValue = current;
			hasStartValue = true;
			setter(startValue);
		}

		internal override void Evaluate(float f, int increments)
		{
			if (increments == 0 && f >= 1f) setter(endValue);
			else if (increments == 0 && f <= 0f) setter(startValue);
			else setter(lerp(startValue, endValue, increments + Eased(f)));
		}
	}

	// Punch and shake: waypoints as offsets from the start value, ending at offset zero; the ease applies per segment.
	internal sealed class PathTweener : Tweener
	{
		readonly Func<Vector3> getter;
		readonly Action<Vector3> setter;
		readonly Vector3[] offsets;
		readonly float[] ends;
		Vector3 start;

		internal PathTweener(Func<Vector3> getter, Action<Vector3> setter, Vector3[] offsets, float[] ends, float duration)
		{
			this.getter = getter; this.setter = setter; this.offsets = offsets; this.ends = ends; this.duration = duration;
		}

		internal override void Startup() => start = getter();

		internal override void Evaluate(float f, int increments)
		{
			if (f >= 1f) { setter(start + offsets[offsets.Length - 1]); return; }
			int i = 0;
			while (i < ends.Length - 1 && f > ends[i]) i++;
			float segStart = i == 0 ? 0f : ends[i - 1];
			Vector3 a = i == 0 ? Vector3.zero : offsets[i - 1];
			setter(start + a + (offsets[i] - a) * Eased((f - segStart) / (ends[i] - segStart)));
		}
	}

	// Jump: a straight (linear) move with numJumps parabolic arcs of height jumpPower on the y axis.
	internal sealed class JumpTweener : Tweener
	{
		readonly Func<Vector3> getter;
		readonly Action<Vector3> setter;
		readonly Vector3 endValue;
		readonly float jumpPower;
		readonly int numJumps;
		Vector3 start;

		internal JumpTweener(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float jumpPower, int numJumps, float duration)
		{
			this.getter = getter; this.setter = setter; this.endValue = endValue; this.jumpPower = jumpPower; this.numJumps = Math.Max(1, numJumps); this.duration = duration;
			easeType = Ease.Linear;
		}

		internal override void Startup() => start = getter();

		internal override void Evaluate(float f, int increments)
		{
			if (f >= 1f) { setter(endValue); return; }
			float e = Eased(f), u = e * numJumps;
			u -= (int)u;
			Vector3 p = start + (endValue - start) * e;
			p.y += jumpPower * 4f * u * (1f - u);
			setter(p);
		}
	}

	public sealed class Sequence : Tween
	{
		internal sealed class Item { internal Tween tween; internal TweenCallback callback; internal float position; }

		internal readonly List<Item> items = new List<Item>();
		internal float lastInsertTime;
		int seqLoop;
		float seqLocal;
		bool begun;

		internal Sequence() { easeType = Ease.Linear; }

		internal Sequence DoInsert(float atPosition, Tween t)
		{
			if (!active || creationLocked || t == null || !t.active || t.isSequenced) return this;
			TweenManager.tweens.Remove(t);
			atPosition += t.delay;
			lastInsertTime = atPosition;
			t.isSequenced = t.creationLocked = true;
			t.sequenceParent = this;
			if (t.loops < 0) t.loops = 1;
			t.autoKill = false;
			t.delay = t.elapsedDelay = 0;
			items.Add(new Item { tween = t, position = atPosition });
			duration = Math.Max(duration, atPosition + t.FullDuration);
			return this;
		}

		internal Sequence DoInsertCallback(float atPosition, TweenCallback callback)
		{
			if (!active || creationLocked) return this;
			lastInsertTime = atPosition;
			items.Add(new Item { callback = callback, position = atPosition });
			duration = Math.Max(duration, atPosition);
			return this;
		}

		internal Sequence DoAppendInterval(float interval)
		{
			if (!active || creationLocked) return this;
			lastInsertTime = duration;
			duration += interval;
			return this;
		}

		// SetDelay on a Sequence prepends an interval, as in DOTween.
		internal void PrependInterval(float interval)
		{
			foreach (var item in items) item.position += interval;
			duration += interval;
			lastInsertTime = 0;
		}

		internal override void Startup()
		{
			var sorted = items.OrderBy(i => i.position).ToList();
			items.Clear();
			items.AddRange(sorted);
		}

		internal override void Despawn()
		{
			if (!active) return;
			base.Despawn();
			foreach (var item in items) item.tween?.Despawn();
		}

		// The sequence's own ease maps its time onto the nested timeline.
		float Timeline(float t) => easeType == Ease.Linear && easeCurve == null || duration <= 0 ? t : Evaluate(easeType, easeCurve, t / duration) * duration;

		internal override void Apply(float from, float to, bool natural)
		{
			if (duration <= 0) { Cycle(0f, 0f, natural, !begun); begun = true; return; }
			Locate(to, out int toLoop, out float toLocal);
			bool yoyo = loopType == LoopType.Yoyo;
			if (to >= from)
			{
				for (int k = seqLoop; k <= toLoop && active; k++)
				{
					float a = k == seqLoop ? seqLocal : 0f, b = k == toLoop ? toLocal : duration;
					if (k > seqLoop && loopType == LoopType.Restart) Cycle(duration, 0f, false, false);
					bool back = yoyo && (k & 1) == 1, inclusive = a == 0f && (k == 0 ? !begun : !yoyo);
					Cycle(Timeline(back ? duration - a : a), Timeline(back ? duration - b : b), natural, inclusive);
					begun = true;
				}
			}
			else
			{
				for (int k = seqLoop; k >= toLoop && active; k--)
				{
					float a = k == seqLoop ? seqLocal : duration, b = k == toLoop ? toLocal : 0f;
					if (k < seqLoop && loopType == LoopType.Restart) Cycle(0f, duration, false, false);
					bool back = yoyo && (k & 1) == 1;
					Cycle(Timeline(back ? duration - a : a), Timeline(back ? duration - b : b), natural, false);
				}
				if (to <= 0f) begun = false;
			}
			seqLoop = toLoop;
			seqLocal = toLocal;
		}

		// Moves the nested timeline from one time to another: nested tweens in order (reverse order going back),
		// callbacks fired when their time is crossed.
		void Cycle(float from, float to, bool natural, bool inclusive)
		{
			if (to >= from)
			{
				for (int i = 0; i < items.Count && active; i++)
				{
					var item = items[i];
					if (item.tween == null)
					{
						if (natural && item.position <= to && (item.position > from || inclusive && item.position == from)) Call(item.callback);
						continue;
					}
					if (to < item.position) continue;
					float p = Math.Min(to - item.position, item.tween.FullDuration);
					if (item.tween.startupDone && item.tween.fullPosition == p) continue;
					item.tween.Goto(p, natural);
				}
			}
			else
			{
				for (int i = items.Count - 1; i >= 0 && active; i--)
				{
					var item = items[i];
					if (item.tween == null)
					{
						if (natural && item.position < from && item.position >= to) Call(item.callback);
						continue;
					}
					if (!item.tween.startupDone) continue;
					float p = Math.Min(Math.Max(to - item.position, 0f), item.tween.FullDuration);
					if (item.tween.fullPosition == p) continue;
					item.tween.Goto(p, natural);
				}
			}
		}
	}
}
