using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Platypus.Util
{
	/// <summary>
	/// Runs its response whenever its GameEvent is raised. It is registered only while enabled, so
	/// disabling the component mutes it.
	/// </summary>
	public class GameEventListener : MonoBehaviour
	{
		[SerializeField]
		private GameEvent gameEvent;

		[SerializeField]
		private UnityEvent response = new UnityEvent();

		private void OnEnable()
		{
			if (gameEvent != null)
			{
				gameEvent.RegisterListener(this);
			}
		}

		private void OnDisable()
		{
			if (gameEvent != null)
			{
				gameEvent.UnregisterListener(this);
			}
		}

		public void OnEventRaised()
		{
			response.Invoke();
		}
	}
}
