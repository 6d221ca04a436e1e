using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	public static class ColorExtensions
	{
		/// <summary>
		/// The colour as six hex digits, red first, without '#' or alpha. Example: Color.red gives
		/// "FF0000".
		/// </summary>
		public static string ToHex(this Color color)
		{
			Color32 color32 = color;
			return color32.r.ToString("X2") + color32.g.ToString("X2") + color32.b.ToString("X2");
		}
	}
}
