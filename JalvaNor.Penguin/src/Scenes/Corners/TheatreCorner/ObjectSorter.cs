/*
 * Every frame, sets each child's local z from minZ toward maxZ by its sibling index, so later
 * children sit further along z.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class ObjectSorter : MonoBehaviour
    {
        [SerializeField] private float minZ;
        [SerializeField] private float maxZ;

        void Update()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform t = transform.GetChild(i);
                Vector3 position = transform.GetChild(i).localPosition;

                // With four children the fractions are 0, 0.25, 0.5 and 0.75, so the last child
                // stops one step short of maxZ.
                t.localPosition = position.Set(z: Mathf.Lerp(minZ, maxZ, 1f * i / transform.childCount));
            }
        }
    }
}
