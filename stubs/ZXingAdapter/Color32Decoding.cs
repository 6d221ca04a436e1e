// Stand-in for ZXing.Net's Unity build (the Decode(Color32[], width, height) overload): hands the engine's pixels to the package's own decoder as an RGBA luminance source.
using UnityEngine;

namespace ZXing
{
	public static class Color32Decoding
	{
		/// <summary>
		/// Decodes pixels laid out as Texture2D.GetPixels32 gives them (rows bottom-up); they are
		/// turned top-down, as the Unity build of ZXing.Net does, and decoded with the reader's options.
		/// </summary>
		public static Result Decode(this IBarcodeReader reader, Color32[] rawColor32, int width, int height)
		{
			var rgba = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
			{
				int source = (height - 1 - y) * width, target = y * width * 4;
				for (int x = 0; x < width; x++, target += 4)
				{
					var c = rawColor32[source + x];
					rgba[target] = c.r;
					rgba[target + 1] = c.g;
					rgba[target + 2] = c.b;
					rgba[target + 3] = c.a;
				}
			}
			return reader.Decode(new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
		}
	}
}
