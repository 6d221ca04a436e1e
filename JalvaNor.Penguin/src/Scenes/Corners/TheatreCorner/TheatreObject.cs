/*
 * Plain data holder that pairs two path strings with two loaded textures, with no logic.
 */
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreObject
    {
        #region Fields

        public string ObjectPath;
        public string ThumbnailPath;

        public Texture2D Object;
        public Texture2D Thumbnail;

        #endregion
    }
}
