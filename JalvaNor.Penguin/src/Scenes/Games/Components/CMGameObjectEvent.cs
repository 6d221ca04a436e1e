/*
 * Serializable UnityEvent carrying a GameObject, so listeners can be assigned in the Inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    [Serializable]
    public class CMGameObjectEvent : UnityEvent<GameObject>
    {
    }
}
