// Stand-in for Unity's UnityEngine (the player loop): EngineHost is the host API that drives frames; Time holds the clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// The engine's frame loop, driven by a host (an example program or a test). Not part of Unity's API.
	/// Frame order: Time advances, pending scene load, async operations polled, engine components ticked,
	/// Start for new behaviours, Update, coroutines, LateUpdate, end-of-frame coroutines, pending destroys.
	/// </summary>
	public static class EngineHost
	{
		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
		internal static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
		internal static readonly List<Action> s_Tickers = new List<Action>();
		static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_LastStep = -1;

		/// <summary>When > 0, every Step advances Time by this many seconds instead of the real elapsed time.</summary>
		public static float FixedDeltaTime { get; set; }
		/// <summary>The thread that last called Reset (or the first Step).</summary>
		public static int MainThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;
		/// <summary>Folder holding persistent, cache and Resources folders (set by Reset).</summary>
		public static string DataFolder { get; private set; }
		/// <summary>True while a Step is running.</summary>
		public static bool InFrame { get; private set; }
		/// <summary>Exceptions thrown by scripts (messages, coroutines, callbacks) and logged, oldest first.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		static EngineHost() { Reset(Path.Combine(Path.GetTempPath(), "unity-standin")); }
		/// <summary>Runs the static constructor (default data folder) before engine state is first read.</summary>
		internal static void EnsureInit() { }

		internal static double RealTime => s_Clock.Elapsed.TotalSeconds;

		/// <summary>Destroys every scene object, stops coroutines and operations, unloads asset bundles, clears Input, resets Time, points the data paths at dataFolder and reloads PlayerPrefs from there. Registered scenes, prefabs and resources are kept.</summary>
		public static void Reset(string dataFolder)
		{
			foreach (var go in s_GameObjects.Where(g => g.transform.parent == null).ToList()) SafeDestroy(go);
			foreach (var so in s_ScriptableObjects.ToList()) SafeDestroy(so);
			s_GameObjects.Clear(); s_Behaviours.Clear(); s_ScriptableObjects.Clear(); s_Operations.Clear(); s_Tickers.Clear(); s_Destroys.Clear();
			Coroutines.Clear();
			Exceptions.Clear();
			MainThreadId = Thread.CurrentThread.ManagedThreadId;
			SynchronizationContext.SetSynchronizationContext(s_Context);
			DataFolder = Path.GetFullPath(dataFolder);
			Application.Configure(DataFolder);
			PlayerPrefs.Reload();
			Resources.s_Folder = Path.Combine(DataFolder, "Resources");
			AssetBundle.UnloadAllAssetBundles(false);
			Input.KeysHeld.Clear(); Input.KeysDown.Clear(); Input.KeysUp.Clear(); Input.Touches.Clear();
			Time.ResetClock();
			s_LastStep = -1;
			SceneManager.ResetState();
		}
		static void SafeDestroy(Object o) { try { o.DestroyNow(); } catch (Exception e) { Console.Error.WriteLine("EngineHost.Reset: " + e); } }

		/// <summary>Registers a scene: loading it (by index or name) destroys all objects not marked DontDestroyOnLoad and calls build.</summary>
		public static void RegisterScene(int buildIndex, string name, Action build) => SceneManager.Register(buildIndex, name, build);

		/// <summary>
		/// Creates a prefab: a GameObject outside every scene (no Awake/Update, not found by Find); its components and
		/// children (SetParent under it, or further CreatePrefab objects) are copied by Object.Instantiate.
		/// </summary>
		public static GameObject CreatePrefab(string name, params Type[] components)
		{
			var go = new GameObject(name ?? "New Game Object", components.Contains(typeof(RectTransform)), false);
			foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) go.AddComponent(t);
			return go;
		}

		/// <summary>Creates an asset as the engine loads one from its file: fill sets its fields before Awake and OnEnable run.</summary>
		public static ScriptableObject CreateAsset(Type type, Action<ScriptableObject> fill)
		{
			var asset = (ScriptableObject)Object.CreateBlank(type);
			fill?.Invoke(asset);
			asset.Created();
			return asset;
		}

		/// <summary>Makes Resources.Load(path) return asset (checked before the Resources folder).</summary>
		public static void AddResource(string path, Object asset) => Resources.s_Registered[(path ?? "").Replace('\\', '/').Trim('/')] = asset;

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			if (InFrame) throw new InvalidOperationException("EngineHost.Step called from inside a frame");
			InFrame = true;
			try
			{
				double now = RealTime;
				float dt = FixedDeltaTime > 0 ? FixedDeltaTime : (float)Math.Max(0.001, s_LastStep < 0 ? 0.001 : now - s_LastStep);
				s_LastStep = now;
				Time.Advance(dt);

				SceneManager.ProcessPending();
				s_Context.RunPosted();
				foreach (var op in s_Operations.ToList()) if (op.Poll()) s_Operations.Remove(op);
				foreach (var t in s_Tickers.ToList()) Guard(t);

				foreach (var b in s_Behaviours.ToList())
					if (!b.m_Started && !b.m_Destroyed && b.isActiveAndEnabled) b.RunStart();
				foreach (var b in s_Behaviours.ToList())
					if (b.m_Started && !b.m_Destroyed && b.isActiveAndEnabled) Messages.Call(b, "Update");
				Coroutines.Tick(false);
				foreach (var b in s_Behaviours.ToList())
					if (b.m_Started && !b.m_Destroyed && b.isActiveAndEnabled) Messages.Call(b, "LateUpdate");
				Coroutines.Tick(true);
				ProcessDestroys();
				Input.KeysDown.Clear(); Input.KeysUp.Clear();
			}
			finally { InFrame = false; }
		}

		static readonly MainThreadContext s_Context = new MainThreadContext();

		/// <summary>The main thread's context, as Unity's: an await on the main thread resumes there, in a later frame.</summary>
		sealed class MainThreadContext : SynchronizationContext
		{
			readonly Queue<(SendOrPostCallback d, object state)> posted = new Queue<(SendOrPostCallback, object)>();
			public override void Post(SendOrPostCallback d, object state) { lock (posted) posted.Enqueue((d, state)); }
			public override void Send(SendOrPostCallback d, object state) { if (Thread.CurrentThread.ManagedThreadId == MainThreadId) d(state); else Post(d, state); }
			public void RunPosted()
			{
				while (true)
				{
					(SendOrPostCallback d, object state) next;
					lock (posted) { if (posted.Count == 0) return; next = posted.Dequeue(); }
					Guard(() => next.d(next.state));
				}
			}
		}

		static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

		/// <summary>Steps frames until condition is true (checked before each frame) or timeoutSeconds of real time pass; sleeps ~2 ms between frames.</summary>
		public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
		{
			double end = RealTime + timeoutSeconds;
			while (true)
			{
				if (condition()) return true;
				if (RealTime > end) return false;
				Step();
				Thread.Sleep(2);
			}
		}

		/// <summary>Steps n frames (no sleeping).</summary>
		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Step(); }

		/// <summary>Sends OnApplicationPause(paused) to every active behaviour that has it.</summary>
		public static void SendApplicationPause(bool paused)
		{
			foreach (var b in s_Behaviours.ToList()) if (b.isActiveAndEnabled) Messages.Call(b, "OnApplicationPause", paused);
		}

		internal static IEnumerable<GameObject> AllGameObjects() => s_GameObjects.Where(g => !g.m_Destroyed).ToList();

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (s_Destroys.Any(d => ReferenceEquals(d.obj, obj) && d.at <= Time.time + t)) return;
			s_Destroys.Add((obj, Time.time + t));
		}
		static void ProcessDestroys()
		{
			var due = s_Destroys.Where(d => d.at <= Time.time).ToList();
			foreach (var d in due) { s_Destroys.Remove(d); if (d.obj) Guard(() => d.obj.DestroyNow()); }
		}
	}

	public static class Time
	{
		static double s_StartReal;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup => (float)(EngineHost.RealTime - s_StartReal);
		public static int frameCount { get; private set; }
		internal static void ResetClock() { s_StartReal = EngineHost.RealTime; time = deltaTime = unscaledTime = unscaledDeltaTime = 0; timeScale = 1; frameCount = 0; }
		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt; unscaledTime += dt;
			deltaTime = dt * timeScale; time += deltaTime;
			frameCount++;
		}
	}
}
