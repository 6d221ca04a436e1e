// Stand-in for Unity's UnityEngine (object model): Object with Unity's null semantics, Destroy, Instantiate (reflection deep copy), Find; ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model: instance IDs, Unity's null semantics through the equality
	/// operators and bool conversion, scheduled or immediate destruction, and searches over live
	/// objects. Instantiate first builds a blank copy of each object in a GameObject tree, then
	/// copies serialized fields by reflection, remapping references inside the tree to their
	/// copies.
	/// </summary>
	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object
	{
		static int s_NextId;
		[NonSerialized] int m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] string m_Name = "";

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string value) => m_Name = value ?? "";
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => m_InstanceID;
		internal void NewInstanceId() => m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);

		static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;
		public static implicit operator bool(Object exists) => Alive(exists);
		public static bool operator ==(Object x, Object y)
		{
			bool xa = Alive(x), ya = Alive(y);
			if (!xa && !ya) return true;
			if (!xa || !ya) return false;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
		public override int GetHashCode() => m_InstanceID;
		public override string ToString() => Alive(this) ? $"{name} ({GetType().FullName})" : "null";

		// ---- destruction ----
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!Alive(obj)) return;
			EngineHost.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		/// <summary>
		/// allowDestroyingAssets is ignored, so any live object is destroyed at once, unlike Unity,
		/// which refuses with an error to destroy an asset unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (!Alive(obj)) return;
			obj.DestroyNow();
		}
		internal virtual void DestroyNow() { m_Destroyed = true; }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (!Alive(go)) return;
			go.transform.root.gameObject.m_DontDestroy = true;
		}

		// ---- finding ----
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (var go in EngineHost.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) list.Add(go);
				foreach (var c in go.m_Components) if (type.IsInstanceOfType(c) && Alive(c) && (!(c is Behaviour b) || b.enabled)) list.Add(c);
			}
			foreach (var so in EngineHost.s_ScriptableObjects) if (type.IsInstanceOfType(so) && Alive(so)) list.Add(so);
			return list.ToArray();
		}

		// ---- instantiation ----
		public static Object Instantiate(Object original) => Clone(original, null, false, null);
		public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, (position, rotation));
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, (position, rotation));
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, (position, rotation));
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, (position, rotation));

		static Object Clone(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? place)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				var map0 = new Dictionary<object, object>(RefEq.Instance);
				var copy = (Object)CreateBlank(original.GetType());
				map0[original] = copy;
				CopyFields(original, copy, map0);
				copy.m_Name = original.m_Name + "(Clone)";
				if (copy is ScriptableObject so) so.Created();
				return copy;
			}
			var map = new Dictionary<object, object>(RefEq.Instance);
			var cloneGo = CloneTree(srcGo, map);
			// copy fields after every object of the tree exists, so references inside the tree are remapped
			foreach (var pair in map.ToList())
				if (pair.Key is Component sc) CopyFields(sc, pair.Value, map);
			cloneGo.SetName(srcGo.name + "(Clone)");
			var t = cloneGo.transform;
			if (parent != null) t.AttachRaw(parent);
			if (place.HasValue) { t.position = place.Value.Item1; t.rotation = place.Value.Item2; }
			else if (parent != null && worldStays) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
			cloneGo.RegisterTree();
			if (cloneGo.activeInHierarchy) cloneGo.ActivateTree(true);
			return original is GameObject ? cloneGo : (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name, src.transform is RectTransform, false);
			map[src] = go;
			go.m_Tag = src.m_Tag; go.layer = src.layer; go.m_ActiveSelf = src.m_ActiveSelf; go.hideFlags = src.hideFlags;
			map[src.transform] = go.transform;
			foreach (var c in src.m_Components)
			{
				if (c is Transform || !Alive(c)) continue;
				var nc = (Component)CreateBlank(c.GetType());
				nc.AttachTo(go);
				if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
				if (c is Renderer r) ((Renderer)nc).m_Enabled = r.m_Enabled;
				map[c] = nc;
			}
			foreach (Transform child in src.transform.m_Children.ToList())
			{
				var cgo = CloneTree(child.gameObject, map);
				cgo.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(cgo.transform);
			}
			return go;
		}

		internal static object CreateBlank(Type type)
		{
			var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			try { if (ctor != null) return ctor.Invoke(null); } catch (TargetInvocationException) { }
			return FormatterServices.GetUninitializedObject(type);
		}

		static bool IsEngineType(Type t) { var ns = t.Namespace ?? ""; return ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro") || ns.StartsWith("DG."); }

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
			if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			if (IsEngineType(f.DeclaringType)) return true;
			if (f.IsDefined(typeof(CompilerGeneratedAttribute), false)) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, IsEngineType(t)));
		}

		static object CopyValue(object v, Type declared, Dictionary<object, object> map, bool engineOwner)
		{
			if (v == null) return null;
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
			if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
			// Through this map, references shared between fields stay shared in the copy, unlike
			// Unity's serializer, which without SerializeReference gives each field of a plain
			// serializable class its own separate copy.
			if (map.TryGetValue(v, out var done)) return done;
			if (t.IsValueType) return v;
			if (v is Array arr)
			{
				var na = Array.CreateInstance(t.GetElementType(), arr.Length);
				map[v] = na;
				for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), t.GetElementType(), map, engineOwner), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				foreach (var item in (IList)v) nl.Add(CopyValue(item, t.GetGenericArguments()[0], map, engineOwner));
				return nl;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !t.Namespace?.StartsWith("System") == true || IsEngineType(t) && !(v is IEnumerable))
			{
				var nv = CreateBlank(t);
				map[v] = nv;
				CopyFields(v, nv, map);
				return nv;
			}
			// Other reference types, such as a Dictionary in a public field, are shared with the
			// original here, unlike Unity, whose serializer skips them and leaves the clone's
			// field at its initial value.
			return v;
		}

		sealed class RefEq : IEqualityComparer<object>
		{
			public static readonly RefEq Instance = new RefEq();
			public new bool Equals(object a, object b) => ReferenceEquals(a, b);
			public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
		}
	}

	public class ScriptableObject : Object
	{
		[NonSerialized] bool m_Created;
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)CreateBlank(type);
			so.Created();
			return so;
		}
		internal void Created()
		{
			if (m_Created) return;
			m_Created = true;
			EngineHost.s_ScriptableObjects.Add(this);
			Messages.Call(this, "Awake");
			Messages.Call(this, "OnEnable");
		}
		internal override void DestroyNow()
		{
			if (m_Destroyed) return;
			Messages.Call(this, "OnDisable");
			Messages.Call(this, "OnDestroy");
			EngineHost.s_ScriptableObjects.Remove(this);
			base.DestroyNow();
		}
	}

	/// <summary>Finds and calls the engine's message methods (Awake, Start, Update, ...) by reflection, caching per type.</summary>
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();
		public static MethodInfo Find(Type type, string name)
		{
			lock (cache)
			{
				if (cache.TryGetValue((type, name), out var m)) return m;
				for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
				{
					var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition);
					m = ms.OrderBy(x => x.GetParameters().Length).FirstOrDefault();
					if (m != null) break;
				}
				cache[(type, name)] = m;
				return m;
			}
		}
		public static bool Has(object target, string name) => Find(target.GetType(), name) != null;
		public static object Call(object target, string name, object arg = null)
		{
			var m = Find(target.GetType(), name);
			if (m == null) return null;
			try { return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
			catch (Exception e) { Debug.LogException(e, target as Object); }
			return null;
		}
	}
}
