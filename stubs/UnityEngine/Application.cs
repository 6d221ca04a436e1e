// Stand-in for Unity's UnityEngine (application and logging): Application paths and facts, Debug to the console, PlayerPrefs persisted to a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage { Danish = 7, Dutch = 8, English = 10, French = 14, German = 15, Norwegian = 27, Swedish = 35, Unknown = 42 }
	public enum UserAuthorization { WebCam = 1, Microphone = 2 }
	internal enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		static Application() { EngineHost.EnsureInit(); }
		public static string persistentDataPath { get; private set; }
		public static string temporaryCachePath { get; private set; }
		public static string dataPath { get; private set; }
		public static string streamingAssetsPath { get; private set; }
		public static string version { get; set; } = "1.0.0";
		public static string identifier { get; set; } = "com.example.penguin";
		public static string unityVersion => "2020.3.0f1";
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static bool genuine => true;
		public static bool genuineCheckAvailable => false;
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		/// <summary>URLs passed to OpenURL, in order (nothing is opened).</summary>
		public static readonly List<string> OpenedUrls = new List<string>();
		/// <summary>True once Quit was called.</summary>
		public static bool QuitRequested { get; private set; }

		public static event Action quitting;

		internal static void Configure(string dataFolder)
		{
			persistentDataPath = Path.Combine(dataFolder, "persistent");
			temporaryCachePath = Path.Combine(dataFolder, "cache");
			dataPath = Path.Combine(dataFolder, "Data");
			streamingAssetsPath = Path.Combine(dataFolder, "StreamingAssets");
			foreach (var d in new[] { persistentDataPath, temporaryCachePath }) Directory.CreateDirectory(d);
			OpenedUrls.Clear(); QuitRequested = false;
		}

		public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("Application.OpenURL " + url); }
		public static void Quit() => Quit(0);
		/// <summary>
		/// Runs OnApplicationQuit and quitting, but the process keeps running and exitCode is
		/// ignored; Unity ends the player.
		/// </summary>
		public static void Quit(int exitCode)
		{
			if (QuitRequested) return;
			QuitRequested = true;
			foreach (var b in EngineHost.s_Behaviours.ToList()) Messages.Call(b, "OnApplicationQuit");
			try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
		}
		/// <summary>
		/// Completes at once with no prompt; Unity asks the user on platforms that need permission.
		/// </summary>
		public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { var op = new AsyncOperation(); op.Complete(); return op; }
	}

	public static class Debug
	{
		static void Write(LogType type, object message, Object context)
		{
			string text = message?.ToString() ?? "Null";
			(type == LogType.Log ? Console.Out : Console.Error).WriteLine((type == LogType.Log ? "" : type + ": ") + text);
		}
		public static void Log(object message) => Write(LogType.Log, message, null);
		public static void Log(object message, Object context) => Write(LogType.Log, message, context);
		public static void LogWarning(object message) => Write(LogType.Warning, message, null);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
		public static void LogError(object message) => Write(LogType.Error, message, null);
		public static void LogError(object message, Object context) => Write(LogType.Error, message, context);
		public static void LogException(Exception exception) => LogException(exception, null);
		public static void LogException(Exception exception, Object context)
		{
			lock (EngineHost.Exceptions) EngineHost.Exceptions.Add(exception);
			Console.Error.WriteLine("Exception: " + exception);
		}
		/// <summary>
		/// Draws nothing; Unity draws these lines in the editor's Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	/// <summary>Key/value preferences kept in memory and written to persistentDataPath/PlayerPrefs.xml on Save (and on every Set).</summary>
	public static class PlayerPrefs
	{
		static PlayerPrefs() { EngineHost.EnsureInit(); }
		static readonly object s_Lock = new object();
		static Dictionary<string, object> s_Values = new Dictionary<string, object>();
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml");

		internal static void Reload()
		{
			lock (s_Lock)
			{
				s_Values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return;
				try
				{
					foreach (var e in XDocument.Load(FilePath).Root.Elements("pref"))
					{
						string k = (string)e.Attribute("key"), t = (string)e.Attribute("type"), v = e.Value;
						s_Values[k] = t == "int" ? int.Parse(v) : t == "float" ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : (object)v;
					}
				}
				catch (Exception ex) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + ex.Message); }
			}
		}
		public static void Save()
		{
			lock (s_Lock)
			{
				var root = new XElement("prefs", s_Values.Select(p => new XElement("pref", new XAttribute("key", p.Key),
					new XAttribute("type", p.Value is int ? "int" : p.Value is float ? "float" : "string"),
					p.Value is float f ? f.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : p.Value.ToString())));
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				string tmp = FilePath + ".tmp";
				new XDocument(root).Save(tmp);
				if (File.Exists(FilePath)) File.Delete(FilePath);
				File.Move(tmp, FilePath);
			}
		}
		static void Set(string key, object value) { lock (s_Lock) s_Values[key] = value; Save(); }
		static T Get<T>(string key, T defaultValue) { lock (s_Lock) return s_Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }
		public static void SetInt(string key, int value) => Set(key, value);
		public static int GetInt(string key) => Get(key, 0);
		public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static float GetFloat(string key) => Get(key, 0f);
		public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static string GetString(string key) => Get(key, "");
		public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
		public static bool HasKey(string key) { lock (s_Lock) return s_Values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (s_Lock) s_Values.Remove(key); Save(); }
		public static void DeleteAll() { lock (s_Lock) s_Values.Clear(); Save(); }
	}
}

