/*
 * Base for components that show localised content. Awake subscribes OnLocalisationChange to
 * LanguageManager's static change event and renders once, OnDestroy unsubscribes, and SetKey
 * re-renders with the new key. ExecuteInEditMode makes these run in the editor too.
 */
using UnityEngine;

namespace JalvaNor.Platypus.Localisation
{
	[ExecuteInEditMode]
	public abstract class BaseLocalisable : MonoBehaviour, ILocalisable 
	{
		[SerializeField] protected string key = null;
		private string previousKey = null;

		/**
			* Override this method to localise the text in the game component using LanguageManager.Instance.GetLocalisedString(string key)
			*/
		public abstract void OnLocalisationChange();

		protected virtual void Awake()
		{	
			if(string.IsNullOrEmpty(key))
			{
				Debug.LogWarning("Key for '" + name + "' is empty.", gameObject);
			}

			Subscribe();
			// Render now, since the event fires only on later changes to languages or locales.
			OnLocalisationChange();
		}

		protected virtual void OnDestroy()
		{
			Unsubscribe();
		}

		protected virtual void Update()
		{
			
		}

		public virtual void Subscribe()
		{
			LanguageManager.OnChangedLocalisation += OnLocalisationChange;
		}

		public virtual void Unsubscribe()
		{
			LanguageManager.OnChangedLocalisation -= OnLocalisationChange;
		}

		public virtual string GetKey()
		{
			return key;
		}

		public virtual void SetKey(string key)
		{
			this.key = key;

			OnLocalisationChange();
		}
	}
}
