/*
 * Editor-created list of brush colors. Each entry holds a PaintColor, the ViewColor that
 * BrushColorToggle shows, and a Name.
 */
using System;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts
{
    [CreateAssetMenu(fileName = "Brush color collection", menuName = "Collections/Brbushcolors")]
    public class BrushColorCollection : Collection<BrushColors>
    {
    }

    [Serializable]
    public class BrushColors
    {
        public Color PaintColor;
        public Color ViewColor;
        public string Name;
    }
}
