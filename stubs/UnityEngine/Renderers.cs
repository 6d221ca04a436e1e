// Stand-in for Unity's UnityEngine (renderers and drawing): Renderer/SpriteRenderer with real bounds, ParticleSystem timing, Gizmos, ColorUtility; Graphics/GL copy pixels between textures on the CPU.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[NonSerialized] internal bool m_Enabled = true;
		public bool enabled { get => m_Enabled; set => m_Enabled = value; }
		/// <summary>
		/// Only the enabled flag and the active state count in this stub; in Unity it means some
		/// camera currently renders the renderer.
		/// </summary>
		public bool isVisible => m_Enabled && gameObject.activeInHierarchy;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		internal Material m_Material;
		public Material material { get => m_Material ?? (m_Material = new Material(Shader.Find("Sprites/Default"))); set => m_Material = value; }
		internal virtual Rect LocalRect => new Rect(0, 0, 0, 0);
		public Bounds bounds
		{
			get
			{
				var r = LocalRect;
				var b = new Bounds(transform.TransformPoint(new Vector3(r.xMin, r.yMin)), Vector3.zero);
				b.Encapsulate(transform.TransformPoint(new Vector3(r.xMax, r.yMin)));
				b.Encapsulate(transform.TransformPoint(new Vector3(r.xMin, r.yMax)));
				b.Encapsulate(transform.TransformPoint(new Vector3(r.xMax, r.yMax)));
				return b;
			}
		}
	}

	public enum SpriteDrawMode { Simple = 0, Sliced = 1, Tiled = 2 }
	public enum SpriteTileMode { Continuous = 0, Adaptive = 1 }

	public sealed class SpriteRenderer : Renderer
	{
		Sprite m_Sprite; Vector2 m_Size = Vector2.one; bool m_SizeSet;
		public Sprite sprite { get => m_Sprite; set { m_Sprite = value; if (!m_SizeSet || drawMode == SpriteDrawMode.Simple) m_Size = SpriteSize; } }
		Vector2 SpriteSize => m_Sprite == null ? Vector2.zero : new Vector2(m_Sprite.rect.width / m_Sprite.m_PixelsPerUnit, m_Sprite.rect.height / m_Sprite.m_PixelsPerUnit);
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public SpriteDrawMode drawMode { get; set; }
		public SpriteTileMode tileMode { get; set; }
		/// <summary>Size in world units; in Simple mode it follows the sprite.</summary>
		public Vector2 size { get => drawMode == SpriteDrawMode.Simple ? SpriteSize : m_Size; set { m_Size = value; m_SizeSet = true; } }
		internal override Rect LocalRect
		{
			get
			{
				if (m_Sprite == null) return new Rect(0, 0, 0, 0);
				var s = size; var p = new Vector2(m_Sprite.pivot.x / Math.Max(1, m_Sprite.rect.width), m_Sprite.pivot.y / Math.Max(1, m_Sprite.rect.height));
				return new Rect(-p.x * s.x, -p.y * s.y, s.x, s.y);
			}
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		/// <summary>
		/// A plain stored value in this stub; Unity recalculates a mesh's bounds when its vertices
		/// are assigned.
		/// </summary>
		public Bounds bounds { get; set; }
	}
	/// <summary>
	/// The two properties share one field in this stub; Unity's mesh property returns an
	/// instantiated copy of the shared mesh.
	/// </summary>
	public sealed class MeshFilter : Component { public Mesh mesh { get; set; } public Mesh sharedMesh { get => mesh; set => mesh = value; } }
	public sealed class MeshRenderer : Renderer
	{
		internal override Rect LocalRect { get { var m = GetComponent<MeshFilter>()?.mesh; if (m == null) return new Rect(); var b = m.bounds; return Rect.MinMaxRect(b.min.x, b.min.y, b.max.x, b.max.y); } }
	}

	public sealed class ParticleSystemRenderer : Renderer { }

	/// <summary>Emits no visible particles; counts emitted particles and plays for its duration.</summary>
	public sealed class ParticleSystem : Component
	{
		[NonSerialized] bool m_Playing, m_Paused, m_Ticking;
		[NonSerialized] float m_Time;
		[NonSerialized] int m_Count;
		internal float m_Duration = 5f;
		internal bool m_Loop = true, m_PlayOnAwake = true;
		internal float m_SimulationSpeed = 1f;
		public ParticleSystem() { }
		public struct MainModule
		{
			readonly ParticleSystem m_Owner;
			internal MainModule(ParticleSystem owner) { m_Owner = owner; }
			public float duration { get => m_Owner.m_Duration; set => m_Owner.m_Duration = value; }
			public bool loop { get => m_Owner.m_Loop; set => m_Owner.m_Loop = value; }
			public bool playOnAwake { get => m_Owner.m_PlayOnAwake; set => m_Owner.m_PlayOnAwake = value; }
		}
		public struct EmitParams
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public bool applyShapeToPosition { get; set; }
		}
		public MainModule main => new MainModule(this);
		public bool isPlaying => m_Playing && !m_Paused;
		public bool isPaused => m_Paused;
		public float time { get => m_Time; set => m_Time = value; }
		public void Play() => Play(true);
		public void Play(bool withChildren)
		{
			if (!m_Paused) m_Time = 0;
			m_Playing = true; m_Paused = false;
			if (!m_Ticking) { m_Ticking = true; EngineHost.s_Tickers.Add(Tick); }
			if (withChildren) foreach (var c in Children()) c.Play(false);
		}
		public void Pause() => Pause(true);
		public void Pause(bool withChildren) { if (m_Playing) m_Paused = true; if (withChildren) foreach (var c in Children()) c.Pause(false); }
		public void Stop() => Stop(true);
		public void Stop(bool withChildren) { m_Playing = m_Paused = false; if (withChildren) foreach (var c in Children()) c.Stop(false); }
		public void Clear() => Clear(true);
		public void Clear(bool withChildren) { m_Count = 0; if (withChildren) foreach (var c in Children()) c.Clear(false); }
		public void Emit(int count) => m_Count += Math.Max(0, count);
		/// <summary>
		/// The position and velocity in the parameters are ignored; Unity applies them to the
		/// emitted particles.
		/// </summary>
		public void Emit(EmitParams emitParams, int count) => Emit(count);
		IEnumerable<ParticleSystem> Children() => GetComponentsInChildren<ParticleSystem>(true).Where(p => p != this);
		internal override void OnActivated() { if (m_PlayOnAwake && !m_Playing) Play(false); }
		internal override void OnDeactivated() { Stop(false); Clear(false); }
		internal override void OnDestroyed() { if (m_Ticking) { m_Ticking = false; EngineHost.s_Tickers.Remove(Tick); } base.OnDestroyed(); }
		void Tick()
		{
			if (m_Destroyed || !m_Playing || m_Paused) return;
			m_Time += Time.deltaTime * m_SimulationSpeed;
			if (m_Time >= m_Duration) { if (m_Loop) m_Time %= Math.Max(1e-3f, m_Duration); else { m_Playing = false; m_Count = 0; } }
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		/// <summary>
		/// Draws nothing in this stub; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public static class ColorUtility
	{
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0, 0, 0, 1);
			if (string.IsNullOrEmpty(htmlString)) return false;
			var s = htmlString.Trim();
			if (!s.StartsWith("#"))
			{
				// Only these names are recognised; Unity also accepts other names such as orange
				// and purple, which return false here.
				switch (s.ToLowerInvariant())
				{
					case "red": color = Color.red; return true; case "green": color = Color.green; return true; case "blue": color = Color.blue; return true;
					case "white": color = Color.white; return true; case "black": color = Color.black; return true; case "yellow": color = Color.yellow; return true;
					case "cyan": color = new Color(0, 1, 1, 1); return true; case "magenta": color = Color.magenta; return true; case "grey": case "gray": color = Color.gray; return true;
					case "clear": color = Color.clear; return true; default: return false;
				}
			}
			s = s.Substring(1);
			if (s.Length == 3 || s.Length == 4) s = string.Concat(s.Select(c => new string(c, 2)));
			if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
			if (s.Length == 6) v = (v << 8) | 0xFF;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
		public static string ToHtmlStringRGB(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}"; }
	}

	/// <summary>CPU copies between textures: Blit scales a texture into a render texture; ReadPixels reads the active one.</summary>
	public static class Graphics
	{
		internal static void Copy(Texture src, RenderTexture dst, Rect? normRect = null)
		{
			if (dst == null) return;
			var sp = Pixels(src, out int sw, out int sh);
			if (sp == null) return;
			var r = normRect ?? new Rect(0, 0, 1, 1);
			int x0 = (int)(r.xMin * dst.width), y0 = (int)(r.yMin * dst.height), w = Math.Max(1, (int)(r.width * dst.width)), h = Math.Max(1, (int)(r.height * dst.height));
			for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
				{
					int dx = x0 + x, dy = y0 + y; if (dx < 0 || dy < 0 || dx >= dst.width || dy >= dst.height) continue;
					dst.m_Pixels[dy * dst.width + dx] = sp[Math.Min(sh - 1, y * sh / h) * sw + Math.Min(sw - 1, x * sw / w)];
				}
		}
		static Color32[] Pixels(Texture t, out int w, out int h)
		{
			w = t?.width ?? 0; h = t?.height ?? 0;
			if (t is Texture2D t2) return t2.m_Pixels;
			if (t is RenderTexture rt) return rt.m_Pixels;
			return null;
		}
		public static void Blit(Texture source, RenderTexture dest) => Copy(source, dest);
		/// <summary>
		/// The material is ignored, so no shader runs; Unity renders the source through the
		/// material.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat) => Copy(source, dest);
		public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
		/// <summary>
		/// The rectangle is read as fractions of the active render texture, so (0, 0, 1, 1) fills
		/// it; Unity takes the rectangle in pixel coordinates.
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture texture) => Copy(texture, RenderTexture.active, screenRect);
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { var rt = RenderTexture.active; if (rt != null && clearColor) for (int i = 0; i < rt.m_Pixels.Length; i++) rt.m_Pixels[i] = backgroundColor; }
		/// <summary>
		/// Both overloads do nothing; Unity sets up a pixel-space projection matrix.
		/// </summary>
		public static void LoadPixelMatrix() { }
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
	}

	public enum DrivenTransformProperties { None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, SizeDeltaX = 4096, SizeDeltaY = 8192 }

	public struct DrivenRectTransformTracker
	{
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
		public void Clear() { }
	}
}

namespace UnityEngine.Rendering
{
	public sealed class SortingGroup : Behaviour
	{
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}
}
