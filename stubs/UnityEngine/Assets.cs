// Stand-in for Unity's UnityEngine (asset loading): TextAsset, Resources from a folder on disk, AssetBundle read as a zip archive; art comes back as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine.Video;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes ?? new byte[0]; this.name = name; }
		public byte[] bytes => (byte[])m_Bytes.Clone();
		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}
		public long dataSize => m_Bytes.Length;
		public override string ToString() => text;
	}

	/// <summary>Turns a file's bytes into an asset of the requested type (placeholders for art the stand-in does not decode).</summary>
	internal static class AssetFactory
	{
		static readonly string[] Images = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif", ".tif", ".tiff", ".exr" };
		static readonly string[] Sounds = { ".wav", ".mp3", ".ogg", ".aif", ".aiff", ".m4a" };
		static readonly string[] Videos = { ".mp4", ".mov", ".webm", ".m4v", ".avi", ".ogv" };
		public static bool IsImage(string path) => Images.Contains(Path.GetExtension(path).ToLowerInvariant());
		public static bool IsSound(string path) => Sounds.Contains(Path.GetExtension(path).ToLowerInvariant());
		public static bool IsVideo(string path) => Videos.Contains(Path.GetExtension(path).ToLowerInvariant());

		/// <summary>The type an asset file loads as when no type is asked for.</summary>
		public static Type NaturalType(string path)
		{
			var ext = Path.GetExtension(path).ToLowerInvariant();
			if (IsImage(path)) return typeof(Texture2D);
			if (IsSound(path)) return typeof(AudioClip);
			if (IsVideo(path)) return typeof(VideoClip);
			if (ext == ".prefab") return typeof(GameObject);
			if (ext == ".mat") return typeof(Material);
			if (ext == ".asset") return typeof(ScriptableObject);
			return typeof(TextAsset);
		}
		public static bool Fits(string path, Type type)
		{
			if (type == typeof(Object) || type == typeof(TextAsset)) return true;
			var nat = NaturalType(path);
			if (type == typeof(Sprite) || type == typeof(Texture) || type == typeof(Texture2D)) return nat == typeof(Texture2D);
			if (typeof(ScriptableObject).IsAssignableFrom(type)) return nat == typeof(ScriptableObject);
			return type.IsAssignableFrom(nat);
		}
		/// <summary>
		/// Art is not decoded as Unity decodes it. An image that LoadImage rejects becomes a
		/// placeholder texture. A sound becomes a silent clip whose length is only estimated. A
		/// prefab file gives an empty GameObject without the components or children saved in it.
		/// </summary>
		public static Object Make(string path, Type type, Func<byte[]> read)
		{
			string name = Path.GetFileNameWithoutExtension(path);
			if (type == typeof(Object)) type = NaturalType(path);
			if (!Fits(path, type)) return null;
			if (type == typeof(TextAsset)) return new TextAsset(read(), name);
			if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
			{
				var tex = new Texture2D(2, 2) { name = name };
				if (!tex.LoadImage(read())) { tex = Texture2D.Placeholder(name); }
				if (type != typeof(Sprite)) return tex;
				var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)); s.name = name; return s;
			}
			if (type == typeof(AudioClip)) return AudioClip.Placeholder(name, SoundLength(read()));
			if (type == typeof(VideoClip)) return new VideoClip(name, path, VideoLength(read()));
			if (type == typeof(GameObject)) return new GameObject(name, false, false);
			// This material always gets the Standard shader and none of the file's saved
			// properties. Below, a ScriptableObject comes from CreateInstance with default field
			// values. Unity restores what the asset file stores in both cases.
			if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
			if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) { var so = ScriptableObject.CreateInstance(type); so.name = name; return so; }
			return null;
		}
		/// <summary>Seconds of sound: read from a WAV header, estimated at 128 kbit/s for compressed formats.</summary>
		static float SoundLength(byte[] d)
		{
			if (d.Length > 44 && Encoding.ASCII.GetString(d, 0, 4) == "RIFF" && Encoding.ASCII.GetString(d, 8, 4) == "WAVE")
			{
				int byteRate = BitConverter.ToInt32(d, 28), p = 12;
				while (p + 8 <= d.Length)
				{
					string id = Encoding.ASCII.GetString(d, p, 4); int len = BitConverter.ToInt32(d, p + 4);
					if (id == "data" && byteRate > 0) return (float)Math.Min(len, d.Length - p - 8) / byteRate;
					p += 8 + len + (len & 1);
				}
			}
			// Compressed audio gets a guessed length of 16000 bytes per second, whatever its real
			// bitrate. A 1,600,000-byte MP3 reports 100 seconds, while Unity gives the clip's
			// decoded length.
			return Math.Max(0.1f, d.Length / 16000f);
		}
		/// <summary>Seconds of video: read from an MP4 'mvhd' box, else 1 second.</summary>
		static double VideoLength(byte[] d)
		{
			for (int i = 4; i + 28 < d.Length; i++)
			{
				if (d[i] != 'm' || d[i + 1] != 'v' || d[i + 2] != 'h' || d[i + 3] != 'd') continue;
				int v = d[i + 4], o = i + 8 + (v == 1 ? 16 : 8);
				uint scale = BE(d, o); double dur = v == 1 ? ((ulong)BE(d, o + 4) << 32 | BE(d, o + 8)) : BE(d, o + 4);
				if (scale > 0) return dur / scale;
			}
			return 1.0;
		}
		static uint BE(byte[] d, int o) => (uint)(d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]);
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset => m_Asset;
	}

	/// <summary>Loads from EngineHost's Resources folder (dataFolder/Resources); a path names a file without its extension.</summary>
	public static class Resources
	{
		static Resources() { EngineHost.EnsureInit(); }
		internal static string s_Folder;
		internal static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		static IEnumerable<string> Files(string path)
		{
			path = (path ?? "").Replace('\\', '/').Trim('/');
			string dir = Path.Combine(s_Folder, Path.GetDirectoryName(path) ?? ""), file = Path.GetFileName(path);
			if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
			// A path that includes its extension also matches here. Unity's Resources.Load expects
			// the extension left off and finds nothing when it is given.
			return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta") && (string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileName(f), file, StringComparison.OrdinalIgnoreCase))).OrderBy(f => f);
		}
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (s_Registered.TryGetValue((path ?? "").Trim('/'), out var reg) && systemTypeInstance.IsInstanceOfType(reg)) return reg;
			foreach (var f in Files(path))
			{
				var a = AssetFactory.Make(f, systemTypeInstance, () => File.ReadAllBytes(f));
				if (a != null) return a;
			}
			return null;
		}
		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var list = new List<Object>();
			path = (path ?? "").Replace('\\', '/').Trim('/');
			list.AddRange(s_Registered.Where(p => (path.Length == 0 || p.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)) && systemTypeInstance.IsInstanceOfType(p.Value)).Select(p => p.Value));
			var dir = Path.Combine(s_Folder, path);
			if (Directory.Exists(dir))
				foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f))
				{
					var a = AssetFactory.Make(f, systemTypeInstance, () => File.ReadAllBytes(f));
					if (a != null) list.Add(a);
				}
			return list.ToArray();
		}
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest();
			r.Start(o => { r.m_Asset = Load(path, type); return true; });
			return r;
		}
		/// <summary>
		/// Frees nothing, and the returned operation just completes. Unity unloads assets that are
		/// no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Start(o => true); return op; }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_Bundle;
		public AssetBundle assetBundle => m_Bundle;
	}

	public class AssetBundleRequest : ResourceRequest
	{
		internal Object[] m_All = new Object[0];
		public new Object asset => m_Asset;
	}

	/// <summary>A bundle is a zip archive whose entries are its assets, named by path.</summary>
	public class AssetBundle : Object
	{
		static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
		readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> m_Cache = new Dictionary<string, Object>();
		string m_Source;
		AssetBundle() { }

		static AssetBundle Open(Func<Stream> open, string source, string label)
		{
			if (source != null && s_Loaded.Any(b => b.m_Source == source))
			{
				Debug.LogError($"The AssetBundle '{label}' can't be loaded because another AssetBundle with the same files is already loaded.");
				return null;
			}
			try
			{
				var b = new AssetBundle { m_Source = source, name = Path.GetFileName(label ?? "") };
				using (var s = open())
				using (var zip = new ZipArchive(s, ZipArchiveMode.Read))
					foreach (var e in zip.Entries)
					{
						if (e.FullName.EndsWith("/")) continue;
						using (var es = e.Open()) { var ms = new MemoryStream(); es.CopyTo(ms); b.m_Entries[e.FullName.Replace('\\', '/')] = ms.ToArray(); }
					}
				s_Loaded.Add(b);
				return b;
			}
			catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
			{
				Debug.LogError($"Unable to open archive file: {label} ({ex.Message})");
				return null;
			}
		}
		public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
		public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0);
		/// <summary>
		/// The crc and offset are ignored here, and the file is read as a zip archive. Unity checks
		/// the CRC when it is non-zero and starts reading the file at offset.
		/// </summary>
		public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
			var full = Path.GetFullPath(path);
			return Open(() => File.OpenRead(full), full, path);
		}
		public static AssetBundleCreateRequest LoadFromFileAsync(string path) => LoadFromFileAsync(path, 0, 0);
		public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => LoadFromFileAsync(path, crc, 0);
		public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
		{
			var r = new AssetBundleCreateRequest();
			r.Start(o => { r.m_Bundle = LoadFromFile(path, crc, offset); return true; });
			return r;
		}
		public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromMemory(binary, 0);
		/// <summary>
		/// The crc is ignored here, unlike Unity, which checks a non-zero CRC against the bundle's
		/// data.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] binary, uint crc) => binary == null ? null : Open(() => new MemoryStream(binary), null, "memory");
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc)
		{
			var r = new AssetBundleCreateRequest();
			r.Start(o => { r.m_Bundle = LoadFromMemory(binary, crc); return true; });
			return r;
		}
		public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in s_Loaded.ToList()) b.Unload(unloadAllObjects); }

		/// <summary>Entry matched case-insensitively: full path, path suffix, file name, or file name without extension.</summary>
		string Resolve(string name, Type type)
		{
			if (string.IsNullOrEmpty(name)) return null;
			name = name.Replace('\\', '/').Trim('/');
			if (m_Entries.ContainsKey(name)) return m_Entries.Keys.First(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
			var keys = m_Entries.Keys.OrderBy(k => k.Length).ToList();
			return keys.FirstOrDefault(k => k.EndsWith("/" + name, StringComparison.OrdinalIgnoreCase) && AssetFactory.Fits(k, type))
				?? keys.FirstOrDefault(k => string.Equals(Path.GetFileName(k), name, StringComparison.OrdinalIgnoreCase) && AssetFactory.Fits(k, type))
				?? keys.FirstOrDefault(k => (string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase) || string.Equals(StripExt(k), name, StringComparison.OrdinalIgnoreCase)) && AssetFactory.Fits(k, type));
		}
		static string StripExt(string p) { var e = Path.GetExtension(p); return e.Length > 0 ? p.Substring(0, p.Length - e.Length) : p; }
		Object Get(string key, Type type)
		{
			string ck = key + "|" + type.FullName;
			if (m_Cache.TryGetValue(ck, out var o) && o) return o;
			o = AssetFactory.Make(key, type, () => m_Entries[key]);
			if (o != null) m_Cache[ck] = o;
			return o;
		}
		void CheckLoaded() { if (m_Destroyed) throw new InvalidOperationException("AssetBundle was unloaded"); }

		public bool Contains(string name) { CheckLoaded(); return Resolve(name, typeof(Object)) != null; }
		public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
		public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
		public Object LoadAsset(string name, Type type) { CheckLoaded(); var k = Resolve(name, type); return k == null ? null : Get(k, type); }
		public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();
		public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
		public Object[] LoadAllAssets(Type type) { CheckLoaded(); return m_Entries.Keys.OrderBy(k => k).Where(k => AssetFactory.Fits(k, type)).Select(k => Get(k, type)).Where(o => o != null && type.IsInstanceOfType(o)).ToArray(); }
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
		public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			CheckLoaded();
			var r = new AssetBundleRequest();
			r.Start(o => { if (!m_Destroyed) { r.m_Asset = LoadAsset(name, type); r.m_All = r.m_Asset != null ? new[] { r.m_Asset } : new Object[0]; } return true; });
			return r;
		}
		public AssetBundleRequest LoadAllAssetsAsync<T>() => LoadAllAssetsAsync(typeof(T));
		public AssetBundleRequest LoadAllAssetsAsync(Type type)
		{
			var r = new AssetBundleRequest();
			r.Start(o => { if (!m_Destroyed) { r.m_All = LoadAllAssets(type); r.m_Asset = r.m_All.FirstOrDefault(); } return true; });
			return r;
		}
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (var o in m_Cache.Values) if (o) o.DestroyNow();
			m_Cache.Clear();
			s_Loaded.Remove(this);
			m_Destroyed = true;
		}
		internal override void DestroyNow() => Unload(false);
	}
}
