/*
 * Lets a field hold either a fixed value or a shared BaseVariable asset, chosen by UseConstant,
 * and reads both through Value or an implicit conversion to T.
 */
using System;

namespace JalvaNor.Platypus.Util
{
	[Serializable]
	public class BaseReference<T, V> where V : BaseVariable<T> 
	{
		public T ConstantValue;
		public V Variable;

		public bool UseConstant = true;

		public BaseReference()
		{
		}

		public BaseReference(T value) 
		{
			this.UseConstant = true;
			this.ConstantValue = value;
		}

		public T Value 
		{
			get
			{ 
				// A missing Variable also falls back to ConstantValue, so an unassigned asset
				// reads as the constant.
				return UseConstant || Variable == null ? ConstantValue : Variable.CurrentValue; 
			}
			set
			{
                if(UseConstant)
                {
                    ConstantValue = value;
                }
                else
                {
                    Variable.CurrentValue = value;
                }
			}
		}

		public static implicit operator T(BaseReference<T, V> reference) 
		{
			return reference.Value;
		}

		public override string ToString ()
		{
			return string.Format ("[Reference: Value={0}]", Value);
		}
	}
}
