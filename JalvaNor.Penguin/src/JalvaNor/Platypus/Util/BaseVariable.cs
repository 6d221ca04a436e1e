/*
 * ScriptableObject holding a T. DefaultValue is the stored start value, and currentValue is reset
 * to it on enable and on edits outside play mode; ApplyCurrentValue copies the runtime value back.
 */
using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	public class BaseVariable<T> : ScriptableObject 
	{
		[SerializeField][Disabled(DisabledAttribute.DisabledAttributeFlag.Playing)]
		private T DefaultValue;

		[SerializeField][Disabled(DisabledAttribute.DisabledAttributeFlag.NotPlaying)]
		private T currentValue;
		public T CurrentValue { get{return currentValue;} set{currentValue = value;} }

		private void OnValidate()
		{
			if(!Application.isPlaying)
			{
				currentValue = DefaultValue;	
			}
		}

		private void OnEnable()
		{
			currentValue = DefaultValue;
		}

		public void ApplyCurrentValue()
		{
			DefaultValue = CurrentValue;
		}
	}
}
