using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	public static class RectTransformExtensions
	{
		/// <summary>
		/// The component's transform as a RectTransform; null when the object is not laid out in
		/// a canvas.
		/// </summary>
		public static RectTransform AsRect(this Component component)
		{
			return component.transform as RectTransform;
		}

		/// <summary>
		/// The transform cast to T, e.g. As&lt;RectTransform&gt;(); null when it is not a T.
		/// </summary>
		public static T As<T>(this Transform transform) where T : Transform
		{
			return transform as T;
		}
	}
}
