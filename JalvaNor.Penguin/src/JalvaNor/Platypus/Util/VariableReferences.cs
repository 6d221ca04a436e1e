/*
 * Binds BaseReference and BaseVariable to concrete types: for each value type there is a
 * serializable Reference class and a matching Variable asset class, e.g. FloatReference pairs with
 * FloatVariable. Variables are ScriptableObject assets created from the editor's Create menu under
 * Variables, and a Reference field can point at one or hold its own constant. Besides the C#
 * primitives and string, Color and the UI ColorBlock are covered, the latter needing the
 * UnityEngine.UI import.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Platypus.Util
{
	#region ValueTypes
	#region Native

	/// <summary>
	/// Reference definitions
	/// </summary>

	[Serializable]
	public class BoolReference : BaseReference<bool, BoolVariable> 
	{

	}

	/// <summary>
	/// Each empty subclass fixes both type arguments, giving Unity a non-generic type it can
	/// serialize as a field; no behaviour is added.
	/// </summary>
	[Serializable]
	public class ByteReference : BaseReference<byte, ByteVariable> 
	{
		
	}
	
	[Serializable]
	public class CharReference : BaseReference<char, CharVariable> 
	{
		
	}

	[Serializable]
	public class DoubleReference : BaseReference<double, DoubleVariable> 
	{
		
	}
	
	[Serializable]
	public class FloatReference : BaseReference<float, FloatVariable> 
	{
		
	}
	
	[Serializable]
	public class IntReference : BaseReference<int, IntVariable> 
	{
		
	}
	
	[Serializable]
	public class LongReference : BaseReference<long, LongVariable> 
	{
		
	}
	
	[Serializable]
	public class SByteReference : BaseReference<sbyte, SByteVariable> 
	{
		
	}
	
	[Serializable]
	public class ShortReference : BaseReference<short, ShortVariable> 
	{
		
	}
	
	[Serializable]
	public class StringReference : BaseReference<string, StringVariable> 
	{
		
	}
	
	[Serializable]
	public class UIntReference : BaseReference<uint, UIntVariable> 
	{
		
	}
	
	[Serializable]
	public class ULongReference : BaseReference<ulong, ULongVariable> 
	{
		
	}
	
	[Serializable]
	public class UShortReference : BaseReference<ushort, UShortVariable> 
	{
		
	}
	#endregion
	#endregion


	#region UnityValue

	/// <summary>
	/// Unity definitions
	/// </summary>

	[Serializable]
	public class ColorBlockReference : BaseReference<ColorBlock, ColorBlockVariable> 
	{
		
	}

	/// <summary>
	/// Color is a Unity struct rather than a C# primitive; its variable sits further down beside
	/// ColorBlockVariable.
	/// </summary>
	[Serializable]
	public class ColorReference : BaseReference<Color, ColorVariable>
	{}

	#endregion


	#region ValueTypes
	#region Native

	/// <summary>
	/// Variable definitions
	/// </summary>


	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Bool")]
	public class BoolVariable : BaseVariable<bool> 
	{
		
	}

	/// <summary>
	/// fileName is the default name of the new asset and menuName the path under the Create menu,
	/// so this entry appears as Variables/Byte.
	/// </summary>
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Byte")]
	public class ByteVariable : BaseVariable<byte> 
	{
		
	}
	
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Char")]
	public class CharVariable : BaseVariable<char> 
	{
		
	}

	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Double")]
	public class DoubleVariable : BaseVariable<double> 
	{
		
	}
	
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Float")]
	public class FloatVariable : BaseVariable<float> 
	{
		
	}
	
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Int")]
	public class IntVariable : BaseVariable<int> 
	{
		
	}
	
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Long")]
	public class LongVariable : BaseVariable<long> 
	{
		
	}
	
	/// <summary>
	/// Menu names spell out the signed and unsigned types, e.g. Signed Byte, while class names keep
	/// the short forms.
	/// </summary>
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Signed Byte")]
	public class SByteVariable : BaseVariable<sbyte> 
	{
		
	}
	
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Short")]
	public class ShortVariable : BaseVariable<short> 
	{
		
	}
	
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/String")]
	public class StringVariable : BaseVariable<string> 
	{
		
	}
	
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Unsigned Int")]
	public class UIntVariable : BaseVariable<uint> 
	{
		
	}
	
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Unsigned Long")]
	public class ULongVariable : BaseVariable<ulong> 
	{
		
	}
	
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Unsigned Short")]
	public class UShortVariable : BaseVariable<ushort> 
	{
		
	}
	#endregion
	#endregion
	#region VariableReferences


	/// <summary>
	/// ColorBlock holds the per-state colours of a UI Selectable, so one asset can feed the colour
	/// settings of several controls through ColorBlockReference.
	/// </summary>
	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/ColorBlock")]
	public class ColorBlockVariable : BaseVariable<ColorBlock>
	{

	}

	[CreateAssetMenu(fileName = "Variable", menuName = "Variables/Color")]
	public class ColorVariable : BaseVariable<Color>
	{ }


	#endregion
}
