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
			return ColorUtility.ToHtmlStringRGB(color);
		}
	}
}
