/*
 * Serializable record for one theatre save: id, temp flag, creation time, thumbnail and audio
 * paths, and JSON payload.
 */
using System;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    [Serializable]
    public class TheatreSaveFile
    {
        #region Fields

        public string SaveId;
        public bool Temp;
        public DateTime Created;
        public string ThumbnailPath;
        public string AudioPath;
        public string JsonData;

        public const string TIMESTAMP_FORMAT = "yyyy-M-d-HH-mm-ss-fff";

        #endregion
    }
}
