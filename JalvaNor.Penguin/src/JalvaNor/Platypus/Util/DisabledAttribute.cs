using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	/// <summary>
	/// Shows a serialized field greyed out in the inspector: always (ReadOnly), only in play mode
	/// (Playing) or only outside play mode (NotPlaying). It has no effect at run time.
	/// </summary>
	public class DisabledAttribute : PropertyAttribute
	{
		public enum DisabledAttributeFlag { ReadOnly, Playing, NotPlaying }

		public readonly DisabledAttributeFlag Flag;

		public DisabledAttribute(DisabledAttributeFlag flag)
		{
			Flag = flag;
		}
	}
}
