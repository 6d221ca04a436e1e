using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	public static class ImageExtensions
	{
		/// <summary>
		/// Width divided by height, as AspectRatioFitter.aspectRatio expects; 1 for an empty image.
		/// </summary>
		public static float AspectRatio(this Texture texture)
		{
			return Ratio(texture.width, texture.height);
		}

		/// <summary>
		/// Width divided by height of the sprite's rectangle in its texture.
		/// </summary>
		public static float AspectRatio(this Sprite sprite)
		{
			return Ratio(sprite.rect.width, sprite.rect.height);
		}

		private static float Ratio(float width, float height)
		{
			return height > 0 ? width / height : 1f;
		}
	}
}
