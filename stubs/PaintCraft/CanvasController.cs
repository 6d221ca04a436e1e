// Stand-in for PaintCraft (PaintCraft.Controllers, the canvas): a page's painting as a real pixel buffer in a Texture2D; lines are painted into it, undone, cleared, exported with the outline over it, and saved through the page config.
using System;
using System.Collections.Generic;
using PaintCraft.Canvas.Configs;
using PaintCraft.Core;
using PaintCraft.Tools;
using UnityEngine;

namespace PaintCraft.Controllers
{
	/// <summary>
	/// The canvas lies centred on this object, one world unit per canvas pixel. Its size is the
	/// page's Size, else the outline's, else the saved painting's.
	/// </summary>
	public class CanvasController : MonoBehaviour
	{
		const int DefaultSize = 2048;

		sealed class Stroke
		{
			public LinePainter Painter;
			public Vector2 Last;
		}

		readonly Dictionary<int, Stroke> m_Strokes = new Dictionary<int, Stroke>();
		Texture2D m_Paint;
		Color32[] m_Pixels;
		Color32[] m_Regions;
		int m_RegionWidth, m_RegionHeight;
		bool m_Dirty;
		int m_SaveAfterFrame = -1;
		UndoManager m_UndoManager;

		public event Action<IPageConfig> OnPageChange;

		public IPageConfig PageConfig { get; private set; }

		public BackLayerController backLayerController { get; } = new BackLayerController();

		public UndoManager UndoManager => m_UndoManager ?? (m_UndoManager = new UndoManager(this));

		int Width => m_Paint != null ? m_Paint.width : 0;
		int Height => m_Paint != null ? m_Paint.height : 0;

		void Start()
		{
			if (PageConfig == null && PaintCraft.Canvas.AppData.SelectedPageConfig != null)
			{
				SetActivePageConfig(PaintCraft.Canvas.AppData.SelectedPageConfig);
			}
		}

		void Update()
		{
			if (m_SaveAfterFrame >= 0 && Time.frameCount > m_SaveAfterFrame)
			{
				SaveChanges();
			}
		}

		void OnDestroy()
		{
			if (m_SaveAfterFrame >= 0)
			{
				SaveChanges();
			}
		}

		/// <summary>Saves what is pending for the old page, then loads the new page's saved painting (white when there is none).</summary>
		public void SetActivePageConfig(IPageConfig pageConfig)
		{
			if (m_SaveAfterFrame >= 0)
			{
				SaveChanges();
			}
			m_Strokes.Clear();
			UndoManager.Clear();
			PageConfig = pageConfig;

			var saved = (pageConfig as ISaveUserChanges)?.LoadUserChanges() as Texture2D;
			var outline = (pageConfig as IOutlineTexture)?.OutlineTexture;
			var size = pageConfig.Size;
			if (size.x <= 0 || size.y <= 0)
			{
				size = outline != null ? new Vector2Int(outline.width, outline.height)
					: saved != null ? new Vector2Int(saved.width, saved.height)
					: new Vector2Int(DefaultSize, DefaultSize);
			}

			m_Paint = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false) { name = "PaintCraftCanvas" };
			m_Pixels = saved != null ? Resample(saved, size.x, size.y) : Filled(size.x * size.y, new Color32(255, 255, 255, 255));
			m_Paint.SetPixels32(m_Pixels);
			m_Paint.Apply();
			m_Dirty = false;

			var regions = (pageConfig as IRegionTexture)?.RegionTexture;
			m_Regions = regions != null ? regions.GetPixels32() : null;
			m_RegionWidth = regions != null ? regions.width : 0;
			m_RegionHeight = regions != null ? regions.height : 0;

			backLayerController.Resize(size.x, size.y);
			OnPageChange?.Invoke(pageConfig);
		}

		public bool IsWithinInputRect(Vector3 worldPosition)
		{
			if (m_Paint == null)
			{
				return false;
			}
			var p = ToCanvas(worldPosition);
			return p.x >= 0 && p.y >= 0 && p.x < Width && p.y < Height;
		}

		/// <summary>Clears the painting to white; one undo step.</summary>
		public void ClearCanvas()
		{
			if (m_Pixels == null)
			{
				return;
			}
			UndoManager.Record(m_Pixels);
			for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(255, 255, 255, 255);
			m_Dirty = true;
			SaveChangesToDiskOnNextFrame();
		}

		public void SaveChangesToDiskOnNextFrame()
		{
			m_SaveAfterFrame = Time.frameCount;
		}

		/// <summary>The painting with the page's outline drawn over it, as a new texture.</summary>
		public Texture2D ExportResultImage()
		{
			var pixels = (Color32[])m_Pixels.Clone();
			if ((PageConfig as IOutlineTexture)?.OutlineTexture is Texture2D outline)
			{
				var lines = Resample(outline, Width, Height);
				for (int i = 0; i < pixels.Length; i++)
				{
					Color under = pixels[i], over = lines[i];
					var mixed = Color.Lerp(under, over, over.a);
					mixed.a = Mathf.Max(under.a, over.a);
					pixels[i] = mixed;
				}
			}
			var result = new Texture2D(Width, Height, TextureFormat.RGBA32, false) { name = "PaintCraftResult" };
			result.SetPixels32(pixels);
			result.Apply();
			return result;
		}

		internal void BeginLine(int lineId, LineConfig lineConfig, Vector3 worldPosition)
		{
			if (m_Pixels == null || lineConfig == null)
			{
				return;
			}
			UndoManager.Record(m_Pixels);
			var start = ToCanvas(worldPosition);
			float diameter = (lineConfig.brush != null ? lineConfig.brush.Size : 1f) * lineConfig.scale;
			var stroke = new Stroke
			{
				Painter = new LinePainter(m_Pixels, Width, Height, lineConfig.color.Color, diameter, lineConfig.texture, RegionOf(start)),
				Last = start
			};
			m_Strokes[lineId] = stroke;
			stroke.Painter.Stamp(start);
			m_Dirty = true;
		}

		internal void ContinueLine(int lineId, Vector3 worldPosition)
		{
			if (!m_Strokes.TryGetValue(lineId, out var stroke))
			{
				return;
			}
			var next = ToCanvas(worldPosition);
			stroke.Painter.Line(stroke.Last, next);
			stroke.Last = next;
			m_Dirty = true;
		}

		/// <summary>Paints the last piece; the page is saved on the next frame.</summary>
		internal void EndLine(int lineId, Vector3 worldPosition)
		{
			if (!m_Strokes.ContainsKey(lineId))
			{
				return;
			}
			ContinueLine(lineId, worldPosition);
			m_Strokes.Remove(lineId);
			SaveChangesToDiskOnNextFrame();
		}

		internal void Restore(Color32[] pixels)
		{
			Array.Copy(pixels, m_Pixels, Math.Min(pixels.Length, m_Pixels.Length));
			m_Dirty = true;
		}

		/// <summary>The painting's pixels pushed into its texture, which is returned.</summary>
		internal Texture2D PaintTexture()
		{
			if (m_Dirty)
			{
				m_Paint.SetPixels32(m_Pixels);
				m_Paint.Apply();
				m_Dirty = false;
			}
			return m_Paint;
		}

		void SaveChanges()
		{
			m_SaveAfterFrame = -1;
			if (m_Pixels == null)
			{
				return;
			}
			if (PageConfig is ISaveUserChanges changes)
			{
				changes.SaveUserChanges(ToRenderTexture(PaintTexture()));
			}
			if (PageConfig is ISaveUserIcon icon && icon.IconSize.x > 0 && icon.IconSize.y > 0)
			{
				var small = new Texture2D(icon.IconSize.x, icon.IconSize.y, TextureFormat.RGBA32, false);
				small.SetPixels32(Resample(ExportResultImage(), icon.IconSize.x, icon.IconSize.y));
				small.Apply();
				icon.SaveUserIcon(ToRenderTexture(small));
			}
		}

		static RenderTexture ToRenderTexture(Texture2D texture)
		{
			var target = new RenderTexture(texture.width, texture.height, 0);
			Graphics.Blit(texture, target);
			return target;
		}

		Vector2 ToCanvas(Vector3 worldPosition)
		{
			var local = transform.InverseTransformPoint(worldPosition);
			return new Vector2(local.x + Width / 2f, local.y + Height / 2f);
		}

		/// <summary>Null (paint anywhere) without a region texture; else only where the region colour matches the one under the start.</summary>
		Func<int, int, bool> RegionOf(Vector2 start)
		{
			if (m_Regions == null)
			{
				return null;
			}
			int w = Width, h = Height;
			Func<int, int, Color32> at = (x, y) => m_Regions[Mathf.Min(m_RegionHeight - 1, y * m_RegionHeight / h) * m_RegionWidth + Mathf.Min(m_RegionWidth - 1, x * m_RegionWidth / w)];
			var region = at(Mathf.Clamp((int)start.x, 0, w - 1), Mathf.Clamp((int)start.y, 0, h - 1));
			return (x, y) =>
			{
				var c = at(x, y);
				return c.r == region.r && c.g == region.g && c.b == region.b;
			};
		}

		static Color32[] Filled(int count, Color32 colour)
		{
			var pixels = new Color32[count];
			for (int i = 0; i < count; i++) pixels[i] = colour;
			return pixels;
		}

		/// <summary>The texture's pixels scaled (nearest) to width by height.</summary>
		static Color32[] Resample(Texture2D texture, int width, int height)
		{
			var source = texture.GetPixels32();
			if (texture.width == width && texture.height == height)
			{
				return source;
			}
			var pixels = new Color32[width * height];
			for (int y = 0; y < height; y++)
			{
				int sy = y * texture.height / height;
				for (int x = 0; x < width; x++)
				{
					pixels[y * width + x] = source[sy * texture.width + x * texture.width / width];
				}
			}
			return pixels;
		}
	}
}
