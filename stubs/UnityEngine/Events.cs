// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners and persistent ones (a target's method with no argument, a fixed bool or int, or the event's own arguments), which the editor's UnityEventTools sets on a prefab.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] List<Delegate> m_Calls;
		// Saved with the event, so an instance of a prefab calls its own copy of the target.
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		List<Delegate> Calls => m_Calls ?? (m_Calls = new List<Delegate>());
		internal void Add(Delegate d) { if (d != null) Calls.Add(d); }
		/// <summary>
		/// Each call removes only the last matching entry in this stub, while Unity's
		/// RemoveListener drops every runtime listener with the same target and method.
		/// </summary>
		internal void Remove(Delegate d) { int i = Calls.LastIndexOf(d); if (i >= 0) Calls.RemoveAt(i); }
		internal void AddPersistent(PersistentCall call) => m_PersistentCalls.Add(call);
		internal void Raise(object[] args, Action<Delegate> call)
		{
			// The persistent calls first, as the engine orders them; a destroyed target is skipped.
			foreach (var p in m_PersistentCalls?.ToArray() ?? new PersistentCall[0])
			{
				if (p.m_Target == null) continue;
				var (types, given) = p.m_Mode == PersistentListenerMode.EventDefined ? (EventTypes(), args)
					: p.m_Mode == PersistentListenerMode.Void ? (new Type[0], new object[0])
					: p.m_Mode == PersistentListenerMode.Int ? (new[] { typeof(int) }, new object[] { p.m_IntArgument })
					: (new[] { typeof(bool) }, new object[] { p.m_BoolArgument });
				try { p.m_Target.GetType().GetMethod(p.m_MethodName, types).Invoke(p.m_Target, given); }
				catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
			foreach (var d in Calls.ToArray())
			{
				try { call(d); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
		Type[] EventTypes()
		{
			Type type = GetType();
			while (!type.IsGenericType) type = type.BaseType;
			return type.GetGenericArguments();
		}
		public void RemoveAllListeners() => Calls.Clear();
		public override string ToString() => base.ToString() + " " + GetType().FullName;
	}

	internal enum PersistentListenerMode { EventDefined, Void, Int, Bool }

	[Serializable]
	internal class PersistentCall
	{
		public Object m_Target;
		public string m_MethodName;
		public PersistentListenerMode m_Mode;
		public bool m_BoolArgument;
		public int m_IntArgument;
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() => Raise(new object[0], d => ((UnityAction)d)());
	}
	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) => Raise(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
	}
	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1) => Raise(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
	}
	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Raise(new object[] { arg0, arg1, arg2 }, d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
	}
}

namespace UnityEditor.Events
{
	/// <summary>The editor's tool that sets persistent listeners, as a prefab's author does (a host plays the editor).</summary>
	public static class UnityEventTools
	{
		public static void AddBoolPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<bool> call, bool argument)
		{
			Add(unityEvent, call, UnityEngine.Events.PersistentListenerMode.Bool).m_BoolArgument = argument;
		}

		public static void AddVoidPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction call)
		{
			Add(unityEvent, call, UnityEngine.Events.PersistentListenerMode.Void);
		}

		public static void AddIntPersistentListener(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<int> call, int argument)
		{
			Add(unityEvent, call, UnityEngine.Events.PersistentListenerMode.Int).m_IntArgument = argument;
		}

		/// <summary>A call that takes the event's own argument.</summary>
		public static void AddPersistentListener<T0>(UnityEngine.Events.UnityEvent<T0> unityEvent, UnityEngine.Events.UnityAction<T0> call)
		{
			Add(unityEvent, call, UnityEngine.Events.PersistentListenerMode.EventDefined);
		}

		static UnityEngine.Events.PersistentCall Add(UnityEngine.Events.UnityEventBase unityEvent, Delegate call, UnityEngine.Events.PersistentListenerMode mode)
		{
			var persistent = new UnityEngine.Events.PersistentCall { m_Target = (UnityEngine.Object)call.Target, m_MethodName = call.Method.Name, m_Mode = mode };
			unityEvent.AddPersistent(persistent);
			return persistent;
		}
	}
}
