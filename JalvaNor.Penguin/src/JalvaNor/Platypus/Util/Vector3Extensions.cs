using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	public static class Vector3Extensions 
	{
		/**
			* Set vector3 only for needed axis
			* @param original Original vector
			* @param x Nullable difference in x axis
			* @param y Nullable difference in y axis
			* @param z Nullable difference in z axis
			*/
		public static Vector3 Set(this Vector3 original, float? x = null, float? y = null, float? z = null) 
		{
            // Each null axis keeps the original value, for example Set(z: 0) keeps x and y.
            return new Vector3(x ?? original.x, y ?? original.y, z ?? original.z);
        }

		/**
			* Get a direction vector from one vector3 to another
			* @param original Vector3 from which you wish to know the direction
			* @param destination Vector3 towards which you wish to know the direction
			*/
		public static Vector3 DirectionTo(this Vector3 original, Vector3 destination) 
		{
            // When both points are equal the difference is zero and the result is Vector3.zero.
            return Vector3.Normalize(destination - original);
        }
	}
}
