/*
 * Serializable UnityEvent carrying a GameObject and a world position, assignable in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    [System.Serializable]
    public class CMTapEvent : UnityEvent<GameObject, Vector3>
    {
        
    }
}
