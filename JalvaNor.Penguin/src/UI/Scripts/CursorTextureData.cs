/*
 * Inspector-editable pair of a cursor texture and its hotspot, exposed read-only.
 */
using System;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Scripts
{
    [Serializable]
    public class CursorTextureData
    {
        [SerializeField] private Texture2D texture;
        [SerializeField] private Vector2 hotSpot;

        public Texture2D Texture => texture;
        public Vector2 HotSpot => hotSpot;
    }
}
