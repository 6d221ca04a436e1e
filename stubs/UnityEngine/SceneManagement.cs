// Stand-in for Unity's UnityEngine.SceneManagement: scenes are registered by the host as build callbacks; loading destroys non-persistent objects and builds the new scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }
		public int handle => m_Handle;
		public string name => SceneManager.Info(m_Handle)?.name;
		public int buildIndex => SceneManager.Info(m_Handle)?.index ?? -1;
		/// <summary>
		/// The same as the name in this stub; Unity gives the scene's asset path.
		/// </summary>
		public string path => name;
		public bool isLoaded => SceneManager.Info(m_Handle) != null && SceneManager.s_Loaded.Contains(m_Handle);
		public bool IsValid() => SceneManager.Info(m_Handle) != null;
		public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
		public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
		public override bool Equals(object o) => o is Scene s && s.m_Handle == m_Handle;
		public override int GetHashCode() => m_Handle;
	}

	public static class SceneManager
	{
		internal sealed class SceneInfo { public int index, handle; public string name; public Action build; }
		static readonly List<SceneInfo> s_Scenes = new List<SceneInfo>();
		internal static readonly HashSet<int> s_Loaded = new HashSet<int>();
		static readonly SceneInfo s_Default = new SceneInfo { index = -1, handle = 1, name = "" };
		internal static Scene s_Active = new Scene(1);
		static int s_NextHandle = 100;
		static readonly List<(SceneInfo info, LoadSceneMode mode, AsyncOperation op)> s_Pending = new List<(SceneInfo, LoadSceneMode, AsyncOperation)>();


		internal static SceneInfo Info(int handle) => handle == s_Default.handle ? s_Default : s_Scenes.FirstOrDefault(s => s.handle == handle);
		internal static void Register(int index, string name, Action build)
		{
			s_Scenes.RemoveAll(s => s.index == index || s.name == name);
			s_Scenes.Add(new SceneInfo { index = index, name = name, build = build, handle = s_NextHandle++ });
		}
		internal static void ResetState() { s_Pending.Clear(); s_Loaded.Clear(); s_Loaded.Add(s_Default.handle); s_Active = new Scene(s_Default.handle); }
		internal static Scene SceneOf(GameObject go) => new Scene(go.transform.root.gameObject.m_SceneHandle);

		public static Scene GetActiveScene() => s_Active;
		public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(s_Scenes.FirstOrDefault(s => s.index == buildIndex)?.handle ?? 0);

		static SceneInfo Find(string name) => s_Scenes.FirstOrDefault(s => s.name == name || s.name != null && name != null && s.name.EndsWith("/" + name) || System.IO.Path.GetFileNameWithoutExtension(s.name ?? "") == name);
		static SceneInfo Get(int index) => s_Scenes.FirstOrDefault(s => s.index == index) ?? throw new ArgumentException($"Scene with build index {index} is not registered (EngineHost.RegisterScene)");
		static SceneInfo Get(string name) => Find(name) ?? throw new ArgumentException($"Scene '{name}' is not registered (EngineHost.RegisterScene)");

		public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => s_Pending.Add((Get(sceneBuildIndex), mode, null));
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => s_Pending.Add((Get(sceneName), mode, null));

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadAsync(Get(sceneBuildIndex), mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadAsync(Get(sceneName), mode);
		static AsyncOperation LoadAsync(SceneInfo info, LoadSceneMode mode)
		{
			var op = new AsyncOperation();
			int frames = 0;
			op.Start(o =>
			{
				if (o.m_Progress < 0.9f) { o.m_Progress = Math.Min(0.9f, ++frames * 0.3f); return false; }
				if (!o.allowSceneActivation) return false;
				Load(info, mode);
				return true;
			});
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => Unload(GetSceneByBuildIndex(sceneBuildIndex));
		/// <summary>
		/// The operation is never started and no objects are destroyed; Unity unloads the scene's
		/// objects.
		/// </summary>
		static AsyncOperation Unload(Scene scene)
		{
			var op = new AsyncOperation();
			return op;
		}

		static void DestroyScene(int handle)
		{
			foreach (var go in EngineHost.AllGameObjects().Where(g => g.transform.parent == null && !g.m_DontDestroy && g.m_SceneHandle == handle)) go.DestroyNow();
		}

		internal static void ProcessPending()
		{
			while (s_Pending.Count > 0)
			{
				var p = s_Pending[0]; s_Pending.RemoveAt(0);
				Load(p.info, p.mode);
			}
		}

		static void Load(SceneInfo info, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (var go in EngineHost.AllGameObjects().Where(g => g.transform.parent == null && !g.m_DontDestroy)) go.DestroyNow();
				var old = s_Loaded.ToList(); s_Loaded.Clear();
			}
			s_Loaded.Add(info.handle);
			var prev = s_Active;
			if (mode == LoadSceneMode.Single) s_Active = new Scene(info.handle);
			var saved = s_Active; s_Active = new Scene(info.handle);
			try { info.build?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { s_Active = saved; }
		}
	}
}
