/*
 * Declares non-generic, serializable UnityEvent subclasses, one per argument type. They give
 * fields a concrete event type that Unity's serializer can store and the Inspector can show.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Platypus.Util
{
	/// <summary>
	/// System.Serializable is not inherited, so every subclass carries its own attribute for its
	/// fields to be serialized.
	/// </summary>
	[System.Serializable]
	public class UnityEventBool : UnityEvent<bool> { }

	[System.Serializable]
	public class UnityEventByte : UnityEvent<byte> { }

	[System.Serializable]
	public class UnityEventChar : UnityEvent<char> { }

	[System.Serializable]
	public class UnityEventDouble : UnityEvent<double> { }

	[System.Serializable]
	public class UnityEventFloat : UnityEvent<float> { }

	[System.Serializable]
	public class UnityEventInt : UnityEvent<int> { }

	[System.Serializable]
	public class UnityEventLong : UnityEvent<long> { }

	[System.Serializable]
	public class UnityEventSByte : UnityEvent<sbyte> { }

	[System.Serializable]
	public class UnityEventShort : UnityEvent<short> { }

	[System.Serializable]
	public class UnityEventString : UnityEvent<string> { }

	[System.Serializable]
	public class UnityEventUInt : UnityEvent<uint> { }

	[System.Serializable]
	public class UnityEventULong : UnityEvent<ulong> { }

	[System.Serializable]
	public class UnityEventUShort : UnityEvent<ushort> { }

	[System.Serializable]
	public class UnityEventGameObject : UnityEvent<GameObject> { }

	[System.Serializable]
	public class UnityEventTransform : UnityEvent<Transform> { } 
}
