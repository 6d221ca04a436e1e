// Stand-in for PaintCraft (PaintCraft.Canvas.Configs, PaintCraft.Canvas): what a page offers the canvas, and the page chosen for the next canvas.
using UnityEngine;

namespace PaintCraft.Canvas.Configs
{
	public interface IPageConfig
	{
		/// <summary>The canvas size in pixels; zero means "take it from the textures".</summary>
		Vector2Int Size { get; }
	}

	public interface IOutlineTexture
	{
		/// <summary>Drawn over the painting (the colouring plate's lines).</summary>
		Texture OutlineTexture { get; }
	}

	public interface IRegionTexture
	{
		/// <summary>One flat colour per region; a stroke paints only inside the region it starts in.</summary>
		Texture2D RegionTexture { get; }
	}

	public interface ISaveUserChanges
	{
		Texture LoadUserChanges();
		void SaveUserChanges(RenderTexture texture);
	}

	public interface ISaveUserIcon
	{
		Vector2Int IconSize { get; }
		void SaveUserIcon(RenderTexture texture);
	}
}

namespace PaintCraft.Canvas
{
	using PaintCraft.Canvas.Configs;

	public static class AppData
	{
		/// <summary>Taken by a CanvasController that starts without a page.</summary>
		public static IPageConfig SelectedPageConfig;
	}
}
