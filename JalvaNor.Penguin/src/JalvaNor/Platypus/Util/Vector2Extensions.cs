using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	public static class Vector2Extensions 
	{
		/**
			* Set vector2 only for needed axis
			* @param original Original vector
			* @param x Nullable difference in x axis
			* @param y Nullable difference in y axis
			*/
		public static Vector2 Set(this Vector2 original, float? x = null, float? y = null) 
		{
            // Each null axis keeps the original value, so Set(y: 0) flattens only y.
            return new Vector2(x ?? original.x, y ?? original.y);
        }

		/**
			* Get a direction vector from one vector2 to another
			* @param original Vector2 from which you wish to know the direction
			* @param destination Vector2 towards which you wish to know the direction
			*/
		public static Vector2 DirectionTo(this Vector2 original, Vector2 destination) 
		{
            // Normalizing a zero difference gives Vector3.zero, so equal points yield no
            // direction.
            return Vector3.Normalize(destination - original);
        }
	}
}
