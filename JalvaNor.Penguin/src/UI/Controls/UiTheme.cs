/*
 * A theme asset with a color block, defaulting to Unity's standard one, and a text color
 * defaulting to black; data saved under the old "Colors" name still loads.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Controls
{
	[CreateAssetMenu]
	public class UiTheme : ScriptableObject
	{
        public FloatReference r;

		[FormerlySerializedAs("Colors")]
		public ColorBlock InteractableColors = ColorBlock.defaultColorBlock;
		public Color TextColor = Color.black;
	}
}
