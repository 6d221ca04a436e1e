using System;
using System.Linq;
using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	public static class TransformExtensions 
	{
		/**
			* Get a direction vector from one transform to another
			* @param source Starting transform
			* @param destination Arriving transform
			*/
        public static Vector3 DirectionTo(this Transform source, Transform destination) 
		{
            // Directions are taken between world positions, so parent scale and rotation do not
            // affect the result.
            return source.position.DirectionTo(destination.position);
        }

		/**
			* Reset transform in one go
			* @param source Transform to reset
			*/
        public static void ResetTransform(this Transform source)
        {
            // Local values are reset, so the object keeps its place relative to its parent, not
            // the world origin.
            source.localPosition = Vector3.zero;
            source.localRotation = Quaternion.identity;
            source.localScale = Vector3.one;
        }
        
		/**
			* Destroy all children
			* @param source Transform to destroy children in
			*/
        public static void DestroyAllChildren(this Transform source) 
		{
            // Destroy is deferred to the end of the frame, so childCount and indices stay stable
            // while this loop runs.
            for (int i = 0; i < source.childCount; ++i) 
			{
				UnityEngine.Object.Destroy(source.GetChild(i).gameObject);
            }
        }
	
		/**
			* Destroy children if they are not one of the exceptions provided as parameter
			* @param source Transform to destroy children in
			* @param exceptions A list of transforms that should not be destroyed
			*/
        public static void DestroyAllChildrenBut(this Transform source, params Transform[] exceptions) 
		{
            for (int i = 0; i < source.childCount; ++i) 
			{
                // A null exceptions array means every child is destroyed.
                if (exceptions == null || !exceptions.Contains(source.GetChild(i))) 
				{
                    UnityEngine.Object.Destroy(source.GetChild(i).gameObject);
                }
            }
        }

		/**
			* Destroy children when a predicate is true
			* @param source Transform to destroy children in
			* @param match A predicate function you've defined to destroy only wanted children
			*/
        public static void DestroyChildrenWhere(this Transform source, Func<Transform, bool> match)
        {
            for (int i = 0; i < source.childCount; ++i)
            {
                // The predicate sees each child once; children destroyed here are still counted
                // until the frame ends.
                if (match(source.GetChild(i)))
                {
                    UnityEngine.Object.Destroy(source.GetChild(i).gameObject);
                }
            }
        }

		/**
			* Destroy all children instantly
			* @param source Transform to destroy children in
			*/
        public static void DestroyAllChildrenImmediate(this Transform source) 
		{
            // DestroyImmediate removes the child at once and shifts later indices, so the loop
            // walks backwards.
            for (int i = source.childCount - 1; i >= 0; i--) 
			{
				UnityEngine.Object.DestroyImmediate(source.GetChild(i).gameObject);
            }
        }
	}
}
