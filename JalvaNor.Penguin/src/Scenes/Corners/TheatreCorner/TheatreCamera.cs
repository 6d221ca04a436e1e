/*
 * Empty component whose only effect is that Unity requires a Camera on the same GameObject.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    [RequireComponent(typeof(Camera))]
    public class TheatreCamera : MonoBehaviour 
    {
       
    }
}
