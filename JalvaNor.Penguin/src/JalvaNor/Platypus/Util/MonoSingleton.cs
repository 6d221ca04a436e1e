/*
 * Gives each MonoBehaviour subclass T one scene instance. Instance finds an existing component or
 * creates a GameObject carrying T, and Awake lets the first instance claim the slot and destroys
 * the GameObject of any later one. Init runs when an instance claims the slot.
 */
using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
	{
		private static T instance;
		public static T Instance
		{
			get
			{
				// Unity reports a destroyed component as equal to null, so a destroyed instance is
				// looked up again.
				if (instance == null || instance.Equals(null))
				{
					instance = FindObjectOfType(typeof(T)) as T;
					if (instance == null)
					{
						T created = new GameObject("Singleton of " + typeof(T).ToString(), typeof(T)).GetComponent<T>();
						// Awake normally runs during creation and has already set and initialized it.
						if (instance != created)
						{
							instance = created;
							instance.Init();
						}
					}
					else
						instance.Init();
				}

				return instance;
			}
		}

		public static bool Exists
		{
			// Unlike Instance, this never finds or creates one.
			get { return instance != null; }
		}

		protected virtual void Awake()
		{
			T componentT = this as T;
			if (instance == null)
			{
				instance = componentT;
				instance.Init();
			}

			if (instance != componentT)
			{
				Debug.Log("A second instance of " + typeof(T).ToString() + " is found: Destroying " + gameObject.name);

				Destroy(gameObject);
				return;
			}
		}

		protected virtual void Init() { }
	}
}
