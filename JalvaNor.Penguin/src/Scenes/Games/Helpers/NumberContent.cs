/*
 * Declares option enums for number content; ContentFlags values are distinct powers of two so they
 * combine, e.g. Round | Small gives 10.
 */
using System;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Helpers
{
    [Flags]
    public enum ContentFlags
    {
        None = 0,
        Square = 1,
        Round = 2,
        Sliced = 4,
        Small = 8,
        Medium = 16,
        Big = 32,
        Outline = 64,
        Fat = 128,
        Block = 256,
    }

    public enum NumberPresentation
    {
        NumberImages,
        Digits,
        /// <summary>
        /// Has the same value as Digits, so the two compare equal and cannot be told apart once
        /// stored.
        /// </summary>
        Grayscale = Digits,
    }

    public enum HorizontalAnchor
    {
        Left,
        Right,
        CenterLeft,
        CenterRight,
    }

    public enum VerticalAnchor
    {
        Top,
        Bottom,
        CenterTop,
        CenterBottom,
    }
}
