/*
 * Plain data holder pairing icon and clip paths with the loaded texture and audio clip.
 */
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreSound
    {
        #region Fields

        public string IconPath;
        public string ClipPath;

        public Texture2D Icon;
        public AudioClip Clip;

        #endregion
    }
}
