using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	/// <summary>
	/// An event asset: Raise tells every enabled GameEventListener that points at it.
	/// </summary>
	[CreateAssetMenu(menuName = "Events/Game Event")]
	public class GameEvent : ScriptableObject
	{
		private readonly List<GameEventListener> listeners = new List<GameEventListener>();

		public void Raise()
		{
			// Backwards, so a listener may unregister itself while it responds.
			for (int i = listeners.Count - 1; i >= 0; i--)
			{
				listeners[i].OnEventRaised();
			}
		}

		public void RegisterListener(GameEventListener listener)
		{
			if (!listeners.Contains(listener))
			{
				listeners.Add(listener);
			}
		}

		public void UnregisterListener(GameEventListener listener)
		{
			listeners.Remove(listener);
		}
	}
}
