using System;
using JalvaNor.Penguin.Source.Model;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Scan
{
    /// <summary>
    /// Represents an Image Target that can be found and lost.
    /// </summary>
    public interface IPenguinImageTarget
    {
        /// <summary>
        /// Occurs when [on target found].
        /// </summary>
        event Action<IPenguinImageTarget> OnTargetFound;

        /// <summary>
        /// Occurs when [on target lost].
        /// </summary>
        event Action<IPenguinImageTarget> OnTargetLost;

        /// <summary>
        /// Gets the key.
        /// </summary>
        string Key { get; }
    }
}
