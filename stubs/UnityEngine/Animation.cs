// Stand-in for Unity's UnityEngine (animation): AnimationCurve/Keyframe with hermite evaluation, Gradient, legacy Animation playing AnimationClip curves and events on the engine clock, Animator holding parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

	[Serializable]
	public struct Keyframe
	{
		float m_Time, m_Value, m_InTangent, m_OutTangent;
		public Keyframe(float time, float value) : this(time, value, 0, 0) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value, inTangent, outTangent, 1f / 3f, 1f / 3f) { }
		/// <summary>
		/// inWeight and outWeight are dropped, so weighted tangents never apply; Unity's Keyframe
		/// keeps them, along with weightedMode.
		/// </summary>
		public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
		{ m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }
		public float time { get => m_Time; set => m_Time = value; }
		public float value { get => m_Value; set => m_Value = value; }
		public float inTangent { get => m_InTangent; set => m_InTangent = value; }
		public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
	}

	[Serializable]
	public class AnimationCurve : IEquatable<AnimationCurve>
	{
		[SerializeField] List<Keyframe> m_Keys = new List<Keyframe>();
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { if (keys != null) m_Keys.AddRange(keys.OrderBy(k => k.time)); }
		public Keyframe[] keys { get => m_Keys.ToArray(); set { m_Keys = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToList(); } }
		public Keyframe this[int index] => m_Keys[index];
		public int length => m_Keys.Count;

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			float t = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, t), new Keyframe(timeEnd, valueEnd, t, 0));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));
		}

		public int AddKey(float time, float value)
		{
			if (m_Keys.Any(k => k.time == time)) return -1;
			int i = AddKey(new Keyframe(time, value));
			// smooth (auto) tangents for this key and its neighbours
			for (int j = Math.Max(0, i - 1); j <= Math.Min(m_Keys.Count - 1, i + 1); j++) SmoothTangents(j, 0);
			return i;
		}
		public int AddKey(Keyframe key)
		{
			if (m_Keys.Any(k => k.time == key.time)) return -1;
			int i = m_Keys.FindIndex(k => k.time > key.time); if (i < 0) i = m_Keys.Count;
			m_Keys.Insert(i, key);
			return i;
		}
		/// <summary>
		/// weight is ignored here, whereas Unity applies it as the smoothing weight for the key's
		/// tangents.
		/// </summary>
		public void SmoothTangents(int index, float weight)
		{
			var k = m_Keys[index]; float t;
			if (m_Keys.Count < 2) t = 0;
			else if (index == 0) t = Slope(m_Keys[0], m_Keys[1]);
			else if (index == m_Keys.Count - 1) t = Slope(m_Keys[index - 1], k);
			else t = Slope(m_Keys[index - 1], m_Keys[index + 1]);
			k.inTangent = k.outTangent = t; m_Keys[index] = k;
		}
		static float Slope(Keyframe a, Keyframe b) => b.time == a.time ? 0 : (b.value - a.value) / (b.time - a.time);

		public float Evaluate(float time)
		{
			int n = m_Keys.Count;
			if (n == 0) return 0;
			if (n == 1) return m_Keys[0].value;
			float t0 = m_Keys[0].time, t1 = m_Keys[n - 1].time, len = t1 - t0;
			// Times outside the keys always clamp to the end values; Unity follows preWrapMode and
			// postWrapMode, which this curve lacks.
			if (time <= t0) return m_Keys[0].value;
			if (time >= t1) return m_Keys[n - 1].value;
			int i = 0; while (i < n - 2 && m_Keys[i + 1].time < time) i++;
			var a = m_Keys[i]; var b = m_Keys[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent) || float.IsNaN(a.outTangent) || float.IsNaN(b.inTangent)) return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * m0 + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * m1;
		}
		public bool Equals(AnimationCurve other) => other != null && m_Keys.SequenceEqual(other.m_Keys);
		public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
		public override int GetHashCode() => m_Keys.Count;
	}

	[Serializable] public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
	[Serializable] public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

	[Serializable]
	public class Gradient
	{
		/// <summary>
		/// With no colorKeys, alphaKeys or SetKeys here, a Gradient built in code keeps these
		/// default keys and evaluates to opaque white; Unity lets the keys be set.
		/// </summary>
		[SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
		[SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
		public Color Evaluate(float time)
		{
			var c = Sample(m_ColorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
			var a = Sample(m_AlphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0, 0, 0))).ToArray(), time);
			return new Color(c.x, c.y, c.z, a.x);
		}
		Vector4 Sample((float t, Vector4 v)[] keys, float time)
		{
			if (keys.Length == 0) return Vector4.one;
			if (time <= keys[0].t) return keys[0].v;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].t)
				{
					float s = (time - keys[i - 1].t) / Math.Max(1e-6f, keys[i].t - keys[i - 1].t);
					var a = keys[i - 1].v; var b = keys[i].v;
					return new Vector4(a.x + (b.x - a.x) * s, a.y + (b.y - a.y) * s, a.z + (b.z - a.z) * s, a.w + (b.w - a.w) * s);
				}
			return keys[keys.Length - 1].v;
		}
	}

	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public string stringParameter { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
	}

	public sealed class AnimationClip : Object
	{
		internal sealed class Binding { public string path; public Type type; public string property; public AnimationCurve curve; }
		internal readonly List<Binding> m_Bindings = new List<Binding>();
		readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
		public bool legacy { get; set; }
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
		public bool empty => m_Bindings.Count == 0;
		public float length
		{
			get
			{
				float l = 0;
				foreach (var b in m_Bindings) if (b.curve.length > 0) l = Math.Max(l, b.curve[b.curve.length - 1].time);
				return l;
			}
		}
		public AnimationEvent[] events { get => m_Events.ToArray(); set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); } }
		public void AddEvent(AnimationEvent evt) { if (evt != null) m_Events.Add(evt); }
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			m_Bindings.RemoveAll(b => b.path == relativePath && b.type == type && b.property == propertyName);
			if (curve != null) m_Bindings.Add(new Binding { path = relativePath, type = type, property = propertyName, curve = curve });
		}
	}

	public sealed class AnimationState
	{
		internal AnimationClip m_Clip;
		internal bool m_Enabled;
		public AnimationClip clip => m_Clip;
		public string name { get; set; }
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length => m_Clip != null ? m_Clip.length : 0;
		public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
	}

	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	/// <summary>Legacy animation: enabled states advance each frame; their curves are written to the bound transforms and events are sent.</summary>
	public sealed class Animation : Behaviour, IEnumerable
	{
		[NonSerialized] readonly List<AnimationState> m_States = new List<AnimationState>();
		[NonSerialized] bool m_Ticking;
		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }
		public bool isPlaying => m_States.Any(s => s.m_Enabled);
		public AnimationState this[string name] => m_States.FirstOrDefault(s => s.name == name);
		public int GetClipCount() => m_States.Count;
		public IEnumerator GetEnumerator() => m_States.ToList().GetEnumerator();

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) return;
			m_States.RemoveAll(s => s.name == newName);
			m_States.Add(new AnimationState { m_Clip = clip, name = newName, wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : wrapMode });
		}
		public void RemoveClip(string clipName) => m_States.RemoveAll(s => s.name == clipName);
		public void RemoveClip(AnimationClip clip) => m_States.RemoveAll(s => s.m_Clip == clip);
		public AnimationClip GetClip(string name) => this[name]?.m_Clip;
		public bool IsPlaying(string name) => this[name]?.m_Enabled == true;

		public bool Play() => clip != null ? Play(clip.name) : Play(m_States.FirstOrDefault()?.name);
		public bool Play(PlayMode mode) => Play();
		public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
		public bool Play(string animation, PlayMode mode)
		{
			if (animation != null && this[animation] == null && clip != null && clip.name == animation) AddClip(clip, animation);
			var st = animation == null ? null : this[animation];
			if (st == null) return false;
			foreach (var s in m_States) if (s != st && (mode == PlayMode.StopAll || s.layer == st.layer)) { s.m_Enabled = false; s.time = 0; }
			// A state already playing (a paused one too, at speed 0) plays on from its time; Unity rewinds only a stopped one.
			if (!st.m_Enabled) st.time = 0;
			st.m_Enabled = true;
			if (!m_Ticking) { m_Ticking = true; EngineHost.s_Tickers.Add(Tick); }
			return true;
		}
		public void Stop() { foreach (var s in m_States) { s.m_Enabled = false; s.time = 0; } }
		public void Stop(string name) { var s = this[name]; if (s != null) { s.m_Enabled = false; s.time = 0; } }

		internal override void OnActivated() { if (clip != null && enabled && !isPlaying) Play(); }
		internal override void OnDestroyed() { if (m_Ticking) { m_Ticking = false; EngineHost.s_Tickers.Remove(Tick); } base.OnDestroyed(); }

		/// <summary>
		/// Each enabled state writes its values in turn, so where bindings overlap the last state
		/// in the list wins; Unity blends states by weight and layer.
		/// </summary>
		void Tick()
		{
			if (m_Destroyed) return;
			if (!isActiveAndEnabled) return;
			foreach (var s in m_States.Where(s => s.m_Enabled).ToList())
			{
				float len = s.length, prev = s.time;
				s.time += Time.deltaTime * s.speed;
				if (s.speed > 0) FireEvents(s.m_Clip, prev, Math.Min(s.time, len), prev == 0);
				if (len <= 0 || s.time < len) { Apply(s.m_Clip, transform, s.time); continue; }
				switch (s.wrapMode)
				{
					case WrapMode.Loop: s.time %= len; Apply(s.m_Clip, transform, s.time); break;
					case WrapMode.PingPong: Apply(s.m_Clip, transform, Mathf.PingPong(s.time, len)); break;
					case WrapMode.ClampForever: Apply(s.m_Clip, transform, len); break;
					default: Apply(s.m_Clip, transform, len); s.m_Enabled = false; s.time = 0; break;
				}
			}
		}

		void FireEvents(AnimationClip c, float from, float to, bool includeStart)
		{
			foreach (var e in c.events.OrderBy(e => e.time))
				if ((e.time > from || includeStart && e.time == from) && e.time <= to)
					foreach (var mb in gameObject.GetComponents<MonoBehaviour>())
					{
						var m = Messages.Find(mb.GetType(), e.functionName);
						if (m == null) continue;
						var ps = m.GetParameters();
						object arg = null;
						if (ps.Length == 1)
						{
							var pt = ps[0].ParameterType;
							arg = pt == typeof(float) ? e.floatParameter : pt == typeof(int) ? e.intParameter : pt == typeof(string) ? e.stringParameter : pt == typeof(AnimationEvent) ? e : (object)e.objectReferenceParameter;
						}
						Messages.Call(mb, e.functionName, arg);
					}
		}

		/// <summary>
		/// Only transform position, rotation, scale and Euler bindings, a GameObject's m_IsActive
		/// and a Behaviour's m_Enabled are written; other bindings are skipped, while Unity
		/// animates any float property a binding names.
		/// </summary>
		internal static void Apply(AnimationClip c, Transform root, float time)
		{
			foreach (var b in c.m_Bindings)
			{
				var t = string.IsNullOrEmpty(b.path) ? root : root.Find(b.path);
				if (t == null) continue;
				float v = b.curve.Evaluate(time);
				if (b.type == typeof(GameObject) && b.property == "m_IsActive") { t.gameObject.SetActive(v > 0.5f); continue; }
				if (typeof(Transform).IsAssignableFrom(b.type))
				{
					var parts = b.property.Split('.');
					if (parts.Length != 2) continue;
					int i = "xyzw".IndexOf(parts[1]);
					switch (parts[0])
					{
						case "localPosition": case "m_LocalPosition": { var p = t.localPosition; p[i] = v; t.localPosition = p; break; }
						case "localScale": case "m_LocalScale": { var p = t.localScale; p[i] = v; t.localScale = p; break; }
						case "localRotation": case "m_LocalRotation":
							{
								var q = t.m_LocalRotation;
								if (i == 0) q.x = v; else if (i == 1) q.y = v; else if (i == 2) q.z = v; else q.w = v;
								t.m_LocalRotation = q; break;
							}
						case "localEulerAngles": case "localEulerAnglesRaw": { var e = t.localEulerAngles; e[i] = v; t.localEulerAngles = e; break; }
					}
					continue;
				}
				if (b.property == "m_Enabled" && t.GetComponent(b.type) is Behaviour bh) bh.enabled = v > 0.5f;
			}
		}
	}

	/// <summary>Holds parameters and the state asked for; no state machine runs.</summary>
	public class Animator : Behaviour
	{
		static readonly Dictionary<string, int> s_Hashes = new Dictionary<string, int>();
		[NonSerialized] readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
		/// <summary>
		/// Ids come from string.GetHashCode, so they differ from Unity's fixed hash values and can
		/// change between runs on runtimes that randomize string hashing.
		/// </summary>
		public static int StringToHash(string name) { lock (s_Hashes) { if (!s_Hashes.TryGetValue(name, out int h)) s_Hashes[name] = h = name.GetHashCode(); return h; } }
		public float speed { get; set; } = 1f;
		public bool isInitialized => m_GameObject != null && m_GameObject.activeInHierarchy;
		public string CurrentState { get; private set; }
		T Get<T>(int id) => m_Params.TryGetValue(id, out var v) && v is T t ? t : default(T);
		public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
		public void SetBool(int id, bool value) => m_Params[id] = value;
		public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
		public void SetFloat(int id, float value) => m_Params[id] = value;
		public float GetFloat(string name) => GetFloat(StringToHash(name));
		public float GetFloat(int id) => Get<float>(id);
		public void Play(string stateName) => Play(stateName, -1, 0);
		public void Play(string stateName, int layer) => Play(stateName, layer, 0);
		/// <summary>
		/// layer and normalizedTime are ignored; only the state name is kept.
		/// </summary>
		public void Play(string stateName, int layer, float normalizedTime) => CurrentState = stateName;
		/// <summary>
		/// Does nothing; Unity's Update advances the animator by deltaTime.
		/// </summary>
		public void Update(float deltaTime) { }
	}
}
