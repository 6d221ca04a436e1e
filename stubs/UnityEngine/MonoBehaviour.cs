// Stand-in for Unity's UnityEngine (scripts and coroutines): MonoBehaviour lifecycle by reflection, coroutines run frame by frame, yield instructions, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool m_Awoken, m_Started, m_OnEnableCalled;

		internal override void OnActivated()
		{
			if (!m_Awoken)
			{
				m_Awoken = true;
				EngineHost.s_Behaviours.Add(this);
				Messages.Call(this, "Awake");
				if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
			}
			if (enabled && !m_OnEnableCalled) { m_OnEnableCalled = true; Messages.Call(this, "OnEnable"); }
		}
		internal override void OnDeactivated()
		{
			Coroutines.StopAll(this);
			if (m_OnEnableCalled) { m_OnEnableCalled = false; Messages.Call(this, "OnDisable"); }
		}
		internal override void OnEnabledChanged(bool value)
		{
			if (value && !m_OnEnableCalled) { m_OnEnableCalled = true; Messages.Call(this, "OnEnable"); }
			else if (!value && m_OnEnableCalled) { m_OnEnableCalled = false; Messages.Call(this, "OnDisable"); }
		}
		internal override void OnDestroyed()
		{
			Coroutines.StopAll(this);
			CancelInvoke();
			if (m_Awoken) Messages.Call(this, "OnDestroy");
			EngineHost.s_Behaviours.Remove(this);
			base.OnDestroyed();
		}
		internal void RunStart()
		{
			m_Started = true;
			if (Messages.Call(this, "Start") is IEnumerator e) StartCoroutine(e);
		}

		public static void print(object message) => Debug.Log(message);

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!isActiveAndEnabled && !(m_GameObject != null && m_GameObject.activeInHierarchy))
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Messages.Find(GetType(), methodName);
			if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
			var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
			var c = StartCoroutine(e);
			if (c != null) c.m_MethodName = methodName;
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(routine); }
		public void StopCoroutine(IEnumerator routine) { if (routine != null) Coroutines.Stop(this, c => c.m_Routine == routine); }
		public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.m_MethodName == methodName);
		public void StopAllCoroutines() => Coroutines.StopAll(this);

		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			IEnumerator Run()
			{
				yield return new WaitForSeconds(time);
				while (true)
				{
					// While the behaviour is disabled, the timer keeps running but the call is
					// skipped; Unity keeps calling invoked methods on a disabled MonoBehaviour.
					if (isActiveAndEnabled) Messages.Call(this, methodName);
					if (repeatRate <= 0) yield break;
					yield return new WaitForSeconds(repeatRate);
				}
			}
			var c = Coroutines.Start(this, Run(), null);
			c.m_InvokeName = methodName;
		}
		public void CancelInvoke() => Coroutines.Stop(this, c => c.m_InvokeName != null);
		public void CancelInvoke(string methodName) => Coroutines.Stop(this, c => c.m_InvokeName == methodName);
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator m_Routine;
		internal MonoBehaviour m_Owner;
		internal string m_MethodName, m_InvokeName;
		internal bool m_Done;
		internal Coroutine m_Parent;
		internal object m_Wait;
		internal int m_YieldFrame;
		internal float m_ResumeAt;
		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntilTime = -1;
		readonly float m_WaitTime;
		public WaitForSecondsRealtime(float time) { m_WaitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntilTime < 0) m_WaitUntilTime = Time.realtimeSinceStartup + m_WaitTime;
				bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
				if (!wait) m_WaitUntilTime = -1;
				return wait;
			}
		}
		public override void Reset() { m_WaitUntilTime = -1; }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}

	/// <summary>An operation that finishes over following frames; the engine polls it once a frame.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		internal Func<AsyncOperation, bool> m_Poll;
		Action<AsyncOperation> m_Completed;
		public bool isDone => m_IsDone;
		public float progress => m_IsDone ? 1f : m_Progress;
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed
		{
			add { if (m_IsDone) value?.Invoke(this); else m_Completed += value; }
			remove { m_Completed -= value; }
		}
		internal AsyncOperation() { }
		internal AsyncOperation(Func<AsyncOperation, bool> poll) { m_Poll = poll; EngineHost.s_Operations.Add(this); }
		internal void Start(Func<AsyncOperation, bool> poll) { m_Poll = poll; EngineHost.s_Operations.Add(this); }
		/// <summary>Returns true when finished (then completion has been signalled).</summary>
		internal bool Poll()
		{
			if (m_IsDone) return true;
			bool done;
			try { done = m_Poll == null || m_Poll(this); }
			catch (Exception e) { Debug.LogException(e); done = true; }
			if (done) Complete();
			return done;
		}
		internal void Complete()
		{
			if (m_IsDone) return;
			m_IsDone = true; m_Progress = 1f;
			var c = m_Completed; m_Completed = null;
			try { c?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
		}
	}

	/// <summary>The coroutine scheduler: the first step runs inside StartCoroutine, later steps in the frame loop.</summary>
	internal static class Coroutines
	{
		internal static readonly List<Coroutine> s_All = new List<Coroutine>();

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, Coroutine parent)
		{
			var c = new Coroutine { m_Routine = routine, m_Owner = owner, m_Parent = parent };
			s_All.Add(c);
			Advance(c);
			return c;
		}
		public static void Stop(Coroutine c) { c.m_Done = true; s_All.Remove(c); }
		public static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which) { foreach (var c in s_All.Where(c => c.m_Owner == (object)owner && which(c)).ToList()) Stop(c); }
		public static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);
		public static bool Any(MonoBehaviour owner, Func<Coroutine, bool> which) => s_All.Any(c => c.m_Owner == (object)owner && !c.m_Done && which(c));
		public static void Clear() { foreach (var c in s_All) c.m_Done = true; s_All.Clear(); }

		static void Advance(Coroutine c)
		{
			while (!c.m_Done)
			{
				bool more;
				try { more = c.m_Routine.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, c.m_Owner); more = false; }
				if (c.m_Done) return;
				if (!more) { Finish(c); return; }
				var y = c.m_Routine.Current;
				c.m_Wait = y; c.m_YieldFrame = Time.frameCount;
				switch (y)
				{
					case WaitForSeconds w: c.m_ResumeAt = Time.time + w.m_Seconds; return;
					case Coroutine child: if (child.m_Done) continue; return;
					case CustomYieldInstruction cy: return;
					case IEnumerator e:
						var sub = Start(c.m_Owner, e, c);
						c.m_Wait = sub;
						if (sub.m_Done) continue;
						return;
					default: return;
				}
			}
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			s_All.Remove(c);
			// a parent waiting on this coroutine resumes right away
			foreach (var p in s_All.Where(p => !p.m_Done && p.m_Wait == c).ToList()) if (Valid(p)) Advance(p);
		}

		static bool Valid(Coroutine c) => c.m_Owner != null && !c.m_Owner.m_Destroyed && c.m_Owner.gameObject != null && c.m_Owner.gameObject.activeInHierarchy;

		/// <summary>One pass over all running coroutines; endOfFrame selects WaitForEndOfFrame waiters.</summary>
		internal static void Tick(bool endOfFrame)
		{
			foreach (var c in s_All.ToList())
			{
				if (c.m_Done) continue;
				if (!Valid(c)) { Stop(c); continue; }
				bool resume;
				switch (c.m_Wait)
				{
					case WaitForEndOfFrame _: resume = endOfFrame; break;
					case WaitForSeconds _: resume = !endOfFrame && Time.time >= c.m_ResumeAt; break;
					case Coroutine child: resume = false; if (child.m_Done && !endOfFrame) resume = true; break;
					case CustomYieldInstruction cy:
						if (endOfFrame || c.m_YieldFrame >= Time.frameCount) { resume = false; break; }
						try { resume = !cy.keepWaiting; } catch (Exception e) { Debug.LogException(e); resume = true; }
						break;
					case AsyncOperation op: resume = !endOfFrame && op.isDone && c.m_YieldFrame < Time.frameCount; break;
					default: resume = !endOfFrame && c.m_YieldFrame < Time.frameCount; break;
				}
				if (resume) Advance(c);
			}
		}
	}
}
