// Stand-in for Unity's UnityEngine (images and materials): Texture2D with a real pixel buffer and PNG encode/decode, Sprite, Material, Shader, RenderTexture — nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, ETC_RGB4 = 34, ETC2_RGBA8 = 47 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public sealed class Texture2D : Texture
	{
		internal Color32[] m_Pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			m_Width = Math.Max(1, width); m_Height = Math.Max(1, height); format = textureFormat;
			m_Pixels = new Color32[m_Width * m_Height];
			var blank = new Color32(205, 205, 205, 255);
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = blank;
		}
		public override int width { get => m_Width; set => throw new NotSupportedException("Texture2D.width is read-only"); }
		public override int height { get => m_Height; set => throw new NotSupportedException("Texture2D.height is read-only"); }

		int Index(int x, int y) => Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1);
		void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
		public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
		public void SetPixels(Color[] colors) { for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i]; }
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		public void SetPixels32(Color32[] colors) { for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i]; }
		/// <summary>
		/// Does nothing here: Unity uploads the pending pixel changes to the GPU on Apply, but in
		/// this stub SetPixels, SetPixels32 and LoadImage already change the only copy of the
		/// pixels, so no change waits for Apply.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		/// <summary>
		/// makeNoLongerReadable is ignored; in Unity passing true drops the CPU copy so later pixel
		/// reads fail, while here GetPixels32 keeps working.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public bool Reinitialize(int width, int height) => Resize(width, height);
		public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) => Resize(width, height, format, hasMipMap);
		/// <summary>
		/// The new buffer is all transparent black (the default Color32) and the old pixels are
		/// dropped without scaling; Unity leaves the contents undefined after a resize.
		/// </summary>
		public bool Resize(int width, int height) { m_Width = Math.Max(1, width); m_Height = Math.Max(1, height); m_Pixels = new Color32[m_Width * m_Height]; return true; }
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }
		public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			// With no active render texture this returns without copying anything, whereas Unity
			// then reads from the screen.
			var rt = RenderTexture.active; if (rt == null) return;
			for (int y = 0; y < (int)source.height; y++) for (int x = 0; x < (int)source.width; x++)
				{
					int sx = (int)source.x + x, sy = (int)source.y + y;
					if (sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height) SetPixel(destX + x, destY + y, rt.m_Pixels[sy * rt.width + sx]);
				}
		}

		internal void Fill(Color32 c) { for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = c; }

		// ---- image files: PNG really encoded/decoded; JPEG only measured (a blank image of its size) ----
		public bool LoadImage(byte[] data) => LoadImage(data, false);
		/// <summary>
		/// Only 8-bit, non-interlaced PNGs are really decoded; a JPEG only gives its size and comes
		/// out uniform grey, unlike Unity, which decodes it, and markNonReadable is ignored. Data
		/// under 8 bytes returns false and leaves the texture as it was; anything else undecodable,
		/// such as a 16-bit PNG, becomes a plain magenta 8×8 texture, where Unity shows an 8×8
		/// question-mark image.
		/// </summary>
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length < 8) return false;
			if (Png.TryDecode(data, out int w, out int h, out var px)) { m_Width = w; m_Height = h; m_Pixels = px; return true; }
			if (Png.TryJpegSize(data, out w, out h)) { Resize(w, h); Fill(new Color32(205, 205, 205, 255)); return true; }
			Resize(8, 8); Fill(new Color32(255, 0, 255, 255));
			return false;
		}
		public byte[] EncodeToPNG() => Png.Encode(m_Width, m_Height, m_Pixels);
		/// <summary>Returns PNG bytes (the stand-in has no JPEG encoder; LoadImage reads them back).</summary>
		public byte[] EncodeToJPG() => EncodeToPNG();
		public byte[] EncodeToJPG(int quality) => EncodeToPNG();
		/// <summary>A blank placeholder texture for an art asset the stand-in cannot decode.</summary>
		internal static Texture2D Placeholder(string name, int w = 64, int h = 64) => new Texture2D(w, h) { name = name };
	}

	internal static class Png
	{
		static readonly byte[] Sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] s_Crc;
		static uint Crc(byte[] buf, int off, int len, uint c = 0xffffffff)
		{
			if (s_Crc == null) { s_Crc = new uint[256]; for (uint n = 0; n < 256; n++) { uint k = n; for (int i = 0; i < 8; i++) k = (k & 1) != 0 ? 0xedb88320 ^ (k >> 1) : k >> 1; s_Crc[n] = k; } }
			for (int i = off; i < off + len; i++) c = s_Crc[(c ^ buf[i]) & 0xff] ^ (c >> 8);
			return c;
		}
		static void BE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
		static void Chunk(Stream s, string type, byte[] data)
		{
			BE(s, (uint)data.Length);
			var td = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
			Buffer.BlockCopy(data, 0, td, 4, data.Length);
			s.Write(td, 0, td.Length);
			BE(s, Crc(td, 0, td.Length) ^ 0xffffffff);
		}
		// Unity textures are bottom-up; PNG rows are top-down.
		public static byte[] Encode(int w, int h, Color32[] px)
		{
			var raw = new byte[(w * 4 + 1) * h];
			for (int y = 0; y < h; y++)
			{
				int o = y * (w * 4 + 1); raw[o++] = 0;
				for (int x = 0; x < w; x++) { var c = px[(h - 1 - y) * w + x]; raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a; }
			}
			var z = new MemoryStream();
			z.WriteByte(0x78); z.WriteByte(0x9c);
			using (var d = new DeflateStream(z, CompressionLevel.Optimal, true)) d.Write(raw, 0, raw.Length);
			uint a = 1, b = 0; foreach (var v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
			BE(z, (b << 16) | a);
			var ms = new MemoryStream();
			ms.Write(Sig, 0, 8);
			var ihdr = new MemoryStream(); BE(ihdr, (uint)w); BE(ihdr, (uint)h); ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			Chunk(ms, "IHDR", ihdr.ToArray());
			Chunk(ms, "IDAT", z.ToArray());
			Chunk(ms, "IEND", new byte[0]);
			return ms.ToArray();
		}
		static int BE32(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
		public static bool TryDecode(byte[] data, out int w, out int h, out Color32[] px)
		{
			w = h = 0; px = null;
			for (int i = 0; i < 8; i++) if (data[i] != Sig[i]) return false;
			int pos = 8, depth = 0, ctype = 0, interlace = 0; byte[] palette = null, trns = null; var idat = new MemoryStream();
			while (pos + 8 <= data.Length)
			{
				int len = BE32(data, pos); string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4); int d = pos + 8;
				if (d + len > data.Length) return false;
				if (type == "IHDR") { w = BE32(data, d); h = BE32(data, d + 4); depth = data[d + 8]; ctype = data[d + 9]; interlace = data[d + 12]; }
				else if (type == "PLTE") { palette = new byte[len]; Buffer.BlockCopy(data, d, palette, 0, len); }
				else if (type == "tRNS") { trns = new byte[len]; Buffer.BlockCopy(data, d, trns, 0, len); }
				else if (type == "IDAT") idat.Write(data, d, len);
				else if (type == "IEND") break;
				pos = d + len + 4;
			}
			if (w <= 0 || h <= 0 || depth != 8 || interlace != 0) return false;
			int ch = ctype == 0 ? 1 : ctype == 2 ? 3 : ctype == 3 ? 1 : ctype == 4 ? 2 : ctype == 6 ? 4 : 0;
			if (ch == 0) return false;
			var zs = idat.ToArray(); if (zs.Length < 2) return false;
			var raw = new MemoryStream();
			using (var inf = new DeflateStream(new MemoryStream(zs, 2, zs.Length - 2), CompressionMode.Decompress)) inf.CopyTo(raw);
			var r = raw.ToArray(); int stride = w * ch; if (r.Length < (stride + 1) * h) return false;
			var prev = new byte[stride]; var cur = new byte[stride];
			px = new Color32[w * h];
			for (int y = 0; y < h; y++)
			{
				int o = y * (stride + 1); byte f = r[o];
				for (int i = 0; i < stride; i++)
				{
					int x = r[o + 1 + i], a = i >= ch ? cur[i - ch] : 0, b = prev[i], c = i >= ch ? prev[i - ch] : 0;
					switch (f)
					{
						case 1: x += a; break;
						case 2: x += b; break;
						case 3: x += (a + b) / 2; break;
						case 4: { int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c); x += pa <= pb && pa <= pc ? a : pb <= pc ? b : c; break; }
					}
					cur[i] = (byte)x;
				}
				for (int x = 0; x < w; x++)
				{
					int k = x * ch; Color32 col;
					switch (ctype)
					{
						case 0: col = new Color32(cur[k], cur[k], cur[k], 255); break;
						case 2: col = new Color32(cur[k], cur[k + 1], cur[k + 2], 255); break;
						case 3: { int pi = cur[k] * 3; col = palette != null && pi + 2 < palette.Length ? new Color32(palette[pi], palette[pi + 1], palette[pi + 2], trns != null && cur[k] < trns.Length ? trns[cur[k]] : (byte)255) : new Color32(0, 0, 0, 255); break; }
						case 4: col = new Color32(cur[k], cur[k], cur[k], cur[k + 1]); break;
						default: col = new Color32(cur[k], cur[k + 1], cur[k + 2], cur[k + 3]); break;
					}
					px[(h - 1 - y) * w + x] = col;
				}
				var t = prev; prev = cur; cur = t;
			}
			return true;
		}
		public static bool TryJpegSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
			int p = 2;
			while (p + 9 < d.Length)
			{
				if (d[p] != 0xFF) { p++; continue; }
				int m = d[p + 1], len = (d[p + 2] << 8) | d[p + 3];
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = (d[p + 5] << 8) | d[p + 6]; w = (d[p + 7] << 8) | d[p + 8]; return w > 0 && h > 0; }
				p += 2 + len;
			}
			return false;
		}
	}

	public enum SpriteMeshType { FullRect = 0, Tight = 1 }

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		internal float m_PixelsPerUnit = 100f;
		public Vector4 border { get; private set; }
		public Bounds bounds => new Bounds(new Vector3((rect.width / 2 - pivot.x) / m_PixelsPerUnit, (rect.height / 2 - pivot.y) / m_PixelsPerUnit), new Vector3(rect.width / m_PixelsPerUnit, rect.height / m_PixelsPerUnit, 0.2f));
		Sprite() { }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
		/// <summary>
		/// extrude and meshType are ignored; Unity uses them to build the sprite's mesh, which this
		/// stub never makes.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
		{
			if (texture == null) throw new ArgumentNullException(nameof(texture));
			// Unity takes the pivot normalised and stores it in pixels
			return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), m_PixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
		}
		internal static Sprite Placeholder(string name, int w = 64, int h = 64) { var s = Create(Texture2D.Placeholder(name, w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f)); s.name = name; return s; }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		Shader() { }
		/// <summary>
		/// Always returns a new Shader, even for a name that matches no shader; Unity returns null
		/// then.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
		public static int PropertyToID(string name) { lock (s_Ids) { if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1; return id; } }
		internal static string NameOf(int id) { lock (s_Ids) return s_Ids.FirstOrDefault(p => p.Value == id).Key ?? "#" + id; }
	}

	/// <summary>Holds shader properties by name; nothing is rendered.</summary>
	public class Material : Object
	{
		internal Dictionary<string, object> m_Props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
		public Material(Material source) { shader = source.shader; m_Props = new Dictionary<string, object>(source.m_Props); name = source.name; }
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		T Get<T>(string n, T d) => m_Props.TryGetValue(n, out var v) && v is T t ? t : d;
		public void SetFloat(string name, float value) => m_Props[name] = value;
		public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOf(nameID), value);
		public float GetFloat(string name) => Get(name, 0f);
		public float GetFloat(int nameID) => GetFloat(Shader.NameOf(nameID));
		public void SetInt(string name, int value) => m_Props[name] = (float)value;
		public void SetInt(int nameID, int value) => SetInt(Shader.NameOf(nameID), value);
		public int GetInt(string name) => (int)GetFloat(name);
		public void SetColor(string name, Color value) => m_Props[name] = value;
		public void SetColor(int nameID, Color value) => SetColor(Shader.NameOf(nameID), value);
		public Color GetColor(string name) => Get(name, Color.white);
		public Color GetColor(int nameID) => GetColor(Shader.NameOf(nameID));
		public Vector4 GetVector(string name) => Get(name, Vector4.zero);
		public Vector4 GetVector(int nameID) => GetVector(Shader.NameOf(nameID));
		public void SetTexture(string name, Texture value) => m_Props[name] = value;
		public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOf(nameID), value);
		public Texture GetTexture(string name) => Get<Texture>(name, null);
		public Texture GetTexture(int nameID) => GetTexture(Shader.NameOf(nameID));
	}

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, R8 = 16 }

	/// <summary>Holds a pixel buffer that Graphics.Blit/DrawTexture write and Texture2D.ReadPixels reads.</summary>
	public class RenderTexture : Texture
	{
		internal Color32[] m_Pixels;
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = Math.Max(1, width); m_Height = Math.Max(1, height); this.depth = depth; this.format = format; m_Pixels = new Color32[m_Width * m_Height]; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public static RenderTexture active { get; set; }
		public bool Create() => true;
		public void Release() { }
		/// <summary>
		/// Each call allocates a fresh render texture; Unity hands back pooled ones, while
		/// ReleaseTemporary here frees nothing.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
		public static void ReleaseTemporary(RenderTexture temp) { }
	}
}
