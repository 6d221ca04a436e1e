// Stand-in for PaintCraft (PaintCraft.Utils): creating a child object with one component, and saving a render texture's pixels as an image file.
using System.IO;
using UnityEngine;

namespace PaintCraft.Utils
{
	public static class GOUtil
	{
		public static T CreateGameObject<T>(string name, GameObject parent, int layer) where T : Component
		{
			var go = new GameObject(name);
			go.layer = layer;
			go.transform.SetParent(parent.transform, false);
			return go.AddComponent<T>();
		}
	}

	public static class TextureUtil
	{
		public static void SaveRenderTextureToPng(RenderTexture texture, string path) => Write(path, ReadBack(texture).EncodeToPNG());

		public static void SaveRenderTextureToJpg(RenderTexture texture, string path) => Write(path, ReadBack(texture).EncodeToJPG());

		static Texture2D ReadBack(RenderTexture texture)
		{
			var previous = RenderTexture.active;
			RenderTexture.active = texture;
			var result = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
			result.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
			result.Apply();
			RenderTexture.active = previous;
			return result;
		}

		static void Write(string path, byte[] bytes)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllBytes(path, bytes);
		}
	}
}
