using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	/// <summary>
	/// An asset holding a list of T, filled in the editor (image targets, brush colours, sprites).
	/// </summary>
	public class Collection<T> : ScriptableObject
	{
		public List<T> Items = new List<T>();
	}
}
