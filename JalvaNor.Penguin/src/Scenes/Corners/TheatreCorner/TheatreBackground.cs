/*
 * Plain data holder that pairs two path strings with two loaded textures, with no logic.
 */
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreBackground
    {
        #region Fields

        public string BackgroundPath;
        public string ThumbnailPath;

        public Texture2D Background;
        public Texture2D Thumbnail;

        #endregion
    }
}
