using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	public static partial class GenericExtensions
	{
		/// <summary>
		/// The component of type T on the object; with createIfNecessary a missing one is added
		/// first, so the result is never null.
		/// </summary>
		public static T GetComponent<T>(this GameObject gameObject, bool createIfNecessary) where T : Component
		{
			var component = gameObject.GetComponent<T>();
			if (component == null && createIfNecessary)
			{
				component = gameObject.AddComponent<T>();
			}
			return component;
		}

		/// <summary>
		/// Same as the GameObject form, on the component's GameObject.
		/// </summary>
		public static T GetComponent<T>(this Component component, bool createIfNecessary) where T : Component
		{
			return component.gameObject.GetComponent<T>(createIfNecessary);
		}
	}
}
