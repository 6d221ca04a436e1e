// Stand-in for PaintCraft (namespace PaintCraft): a saved image's path and the formats it is saved in.
using System.IO;
using UnityEngine;

namespace PaintCraft
{
	public enum TextureSaveFormat
	{
		Png,
		Jpg
	}

	public class PersistentPath
	{
		public PersistentPath(string fullPath)
		{
			FullPath = fullPath;
		}

		public string FullPath { get; private set; }

		public bool Exists => File.Exists(FullPath);

		/// <summary>
		/// Reads the saved image into a new texture. As with Texture2D.LoadImage, the image's own
		/// size replaces size, which only sets the texture before the file is read.
		/// </summary>
		public Texture2D GetTexture(TextureSaveFormat format = TextureSaveFormat.Png, TextureFormat textureFormat = TextureFormat.RGBA32, FilterMode filterMode = FilterMode.Bilinear, bool linear = false, Vector2Int? size = null)
		{
			var initial = size ?? new Vector2Int(2, 2);
			var texture = new Texture2D(initial.x, initial.y, textureFormat, false, linear);
			texture.LoadImage(File.ReadAllBytes(FullPath));
			texture.filterMode = filterMode;
			texture.name = Path.GetFileNameWithoutExtension(FullPath);
			return texture;
		}
	}
}
