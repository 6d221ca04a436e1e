using System;
using System.Diagnostics.CodeAnalysis;
using JalvaNor.Penguin.UI.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.UI.Controls
{
    /// <summary>
    /// Enum determining the direction of the Swipe
    /// </summary>
    public enum SwipeDirection
    {
        /// <summary>
        /// None is 0, so an unset direction reads as None.
        /// </summary>
        None,
        Up,
        Down,
        Right,
        Left
    }
}
