// Stand-in for PaintCraft (PaintCraft.Tools): the brush and the line settings a stroke is painted with.
using UnityEngine;

namespace PaintCraft.Tools
{
	public class Brush : ScriptableObject
	{
		/// <summary>Stroke width in canvas pixels at scale 1.</summary>
		public float Size = 32f;
	}

	public class ColorConfig
	{
		public Color Color = Color.black;
	}

	public class LineConfig : MonoBehaviour
	{
		public ColorConfig color = new ColorConfig();
		public Brush brush;
		/// <summary>Multiplies the brush size.</summary>
		public float scale = 1f;
		/// <summary>A pattern tiled under the colour (pattern pixel times colour); null paints flat colour.</summary>
		public Texture2D texture;
	}
}
