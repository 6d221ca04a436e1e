/*
 * Page settings for the PaintCraft canvas that also keep the user's drawing and icon on disk. Both
 * files sit in the drawing directory StorageManager returns for UpdateKey and are named after
 * UniqueId, so both values must be set before any load or save. LoadUserChanges reads the
 * 2048x2048 drawing or starts a blank one, and SaveUserChanges writes it back as PNG. The icon is
 * written as JPG into an icons subfolder and read back as JPG by LoadUserIcon.
 */
using System.IO;
using System.Linq;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Util;
using PaintCraft;
using PaintCraft.Canvas.Configs;
using PaintCraft.Utils;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts
{
    public class PenguinPageConfig : ScriptableObject, IPageConfig, IOutlineTexture, IRegionTexture, ISaveUserChanges, ISaveUserIcon
    {
        private const string TAG = nameof(PenguinPageConfig);

        private string  uniqueId;
        private string  updateKey;
        private Texture outlineTexture;
        private Texture2D userTexture;
        private Texture2D regionTexture;
        private Texture2D thumbnailTexture;

        public string UniqueId
        {
            get => uniqueId;
            set => uniqueId = value;
        }

        public string UpdateKey { get => updateKey; set => updateKey = value; }

        public Vector2Int Size { get; set; }

        public Texture OutlineTexture
        {
            get => outlineTexture;
            set => outlineTexture = value;
        }
        
        public Texture2D RegionTexture
        {
            get => regionTexture;
            set => regionTexture = value;
        }
        
        /// <summary>
        /// Built fresh on each access, so changing UpdateKey or UniqueId points it at a different
        /// file; a UniqueId of "page1" gives page1.png in the drawing directory.
        /// </summary>
        public PersistentPath UserTexturePath
        {
            get => new(Path.Combine(StorageManager.Instance.GetDrawingDirectory(UpdateKey), UniqueId + ".png"));
        }

        public Texture LoadUserChanges()
        {
            var path = UserTexturePath;
            
            PLog.Debug(TAG, "path: " + path.FullPath, nameof(LoadUserChanges));
            
            if (path.Exists)
            {
                // A saved drawing is loaded at UserTextureSize, 2048x2048.
                userTexture = path.GetTexture(size: UserTextureSize);
            }
            else
            {
                PLog.Debug(TAG, "File does not exist, creating new texture.", nameof(LoadUserChanges));

                // Without a saved drawing, it starts from an all-white texture: 2048 x 2048 =
                // 4,194,304 pixels set in one SetPixels call and uploaded by Apply.
                userTexture = new Texture2D(UserTextureSize.x, UserTextureSize.y);
                Color[] originalFillColorArray = Enumerable.Repeat(Color.white, userTexture.width * userTexture.height).ToArray();
                userTexture.SetPixels(originalFillColorArray);
                userTexture.Apply();
            }

            // The texture is also kept in userTexture, and each call replaces that reference.
            return userTexture;
        }
        
        public void SaveUserChanges(RenderTexture texture)
        {
            var path = UserTexturePath.FullPath;
            PLog.Debug(TAG, $"path: {path}, width: {texture.width}, height: {texture.height}", nameof(SaveUserChanges));
            TextureUtil.SaveRenderTextureToPng(texture, path);
        }

        public Texture LoadUserIcon()
        {
            var iconSavePath = IconSavePath;
            if (iconSavePath.Exists)
            {
                // Returns null when no icon has been saved, so callers must handle a missing icon.
                return iconSavePath.GetTexture(TextureSaveFormat.Jpg);
            }

            return null;
        }

        public void SaveUserIcon(RenderTexture texture)
        {
            // The icons folder is created on demand before writing.
            var path = Path.Combine(StorageManager.Instance.GetDrawingDirectory(UpdateKey), "icons");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            var iconPath = Path.Combine(path, UniqueId + ".png");
            TextureUtil.SaveRenderTextureToJpg(texture, iconPath);
        }

        /// <summary>
        /// Reading this property creates the icons folder if it is missing, so even an existence
        /// check writes to disk.
        /// </summary>
        public PersistentPath IconSavePath
        {
            get
            {
                var path = Path.Combine(StorageManager.Instance.GetDrawingDirectory(UpdateKey), "icons");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                return new PersistentPath(Path.Combine(path, UniqueId + ".png"));
            }
        }

        public Vector2Int IconSize => new(240, 240);
        public static Vector2Int UserTextureSize => new(2048, 2048);

        public void Dispose()
        {
        }
    }
}
