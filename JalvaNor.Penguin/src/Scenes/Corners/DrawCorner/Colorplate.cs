/*
 * Groups a page config with a thumbnail texture. Overlay and Regions read and write the outline
 * and region textures directly on PenguinPageConfig, so PageConfig must be set before either is
 * used. Thumbnail is stored on the colorplate itself.
 */
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner
{
    public class Colorplate
    {
        private Texture2D overlay;
        private Texture2D regions;
        private Texture2D thumbnail;

        private PenguinPageConfig pageConfig;
        public Texture2D Overlay
        {
            get => (Texture2D)pageConfig.OutlineTexture;
            set => pageConfig.OutlineTexture = value;
        }

        public Texture2D Regions
        {
            get => pageConfig.RegionTexture;
            set => pageConfig.RegionTexture = value;
        }

        public Texture2D Thumbnail
        {
            get => thumbnail;
            set => thumbnail = value;
        }

        public PenguinPageConfig PageConfig
        {
            get => pageConfig;
            set => pageConfig = value;
        }
    }
}
