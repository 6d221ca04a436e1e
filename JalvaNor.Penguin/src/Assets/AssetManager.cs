/*
 * Builds AssetLoader instances for the asset kinds the app requests and derives where cover images
 * are cached.
 */
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Assets
{
    public static class AssetManager
    {
        public static AssetLoader LoadAssetBundle(string path)
        {
            PLog.Debug("[AssetManager] Loading asset bundle '" + path + "'");
            return new AssetLoader(path, typeof (AssetBundle));
        }

        public static AssetLoader LoadCover(string url)
        {
            // The URL is normalised before hashing so that every spelling AssetLoader treats as
            // the same path maps to the same cache file name.
            string cachedPath = GetCachedCoverPath(PathUtil.ProcessAssetPath(url));
            return new AssetLoader(url, typeof (Sprite), cachedPath);
        }
        
        public static AssetLoader LoadImageFromWeb(string url)
        {
            // No cache path is given, so every run of this loader downloads the image again.
            return new AssetLoader(url, typeof (Sprite));
        }

        public static string GetCachedCoverPath(string url)
        {
            return System.IO.Path.Combine(StorageManager.Instance.CoversCacheFolder, Encrypt.SimpleHash(url));
        }
    }
}
