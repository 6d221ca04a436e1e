/*
 * Loads an AssetBundle, Texture2D or Sprite from a web URL, a local file or a cache file,
 * depending on the requested type and the path. LoadAsset is a coroutine: the caller must run it
 * to completion, then read Result, which holds either the loaded object or an Exception. For
 * sprites, a readable cache file short-circuits the download. A successful download writes its raw
 * bytes back to the cache. The optional cache path is set only through the three-argument
 * constructor and stays null otherwise.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.Util;
using UnityEngine;
using UnityEngine.Networking;
using JalvaNor.Penguin.Source.Util;

namespace JalvaNor.Penguin.Assets
{
    public class AssetLoader
    {
        private const string TAG = "AssetLoader";
        
        private readonly string assetPath;
        private readonly Type type;
        private readonly string cachePath;
        
        /// <summary>
        /// Replaced by a fresh AssetLoaderResult at the start of every LoadAsset run, so the Result
        /// property is null until the coroutine has started and afterwards reflects only the latest
        /// run.
        /// </summary>
        private AssetLoaderResult result;
        
        public AssetLoader(string assetPath, Type type)
        {
            // The path is normalised once here, so the http prefix checks below see the same form
            // that AssetManager hashes when naming cover cache files.
            this.assetPath = PathUtil.ProcessAssetPath(assetPath);
            this.type = type;
        }

        public AssetLoader(string assetPath, Type type, string cachePath)
        {
            this.assetPath = PathUtil.ProcessAssetPath(assetPath);
            this.type = type;
            this.cachePath = cachePath;
        }
        
        /// <summary>
        /// Each branch sets at most one of Result and Exception, and some outcomes leave both null,
        /// so callers should check both after the coroutine finishes.
        /// </summary>
        public IEnumerator LoadAsset()
        {
            result = new AssetLoaderResult();
            
            if (type == typeof(AssetBundle))
            {
                // Both http and https URLs match this prefix and go through UnityWebRequest; any
                // other string is treated as a local file path.
                if (assetPath.StartsWith("http"))
                {
                    UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(assetPath);
                    yield return request.SendWebRequest();
                    
                    if(request.isNetworkError || request.isHttpError)
                    {
                        result.Exception = new Exception(request.error);

                        PLog.Error(TAG, string.Format(
                            "Failed to load asset bundle '{0}' with response code '{1}' : {2}",
                            assetPath, request.responseCode, request.error), "LoadAsset");
                    }
                    else
                    {
                        result.Result = DownloadHandlerAssetBundle.GetContent(request);
                    }
                }
                else
                {
                    // No Exception is set on this path; if the file cannot be loaded, Result holds
                    // the operation's null bundle.
                    AssetBundleCreateRequest operation = AssetBundle.LoadFromFileAsync(assetPath);
                    yield return operation;
                    result.Result = operation.assetBundle;
                }
            }
            else if (type == typeof(Texture2D))
            {
                if (assetPath.StartsWith("http"))
                {
                    // For web URLs, textures are read only from the cache file; when no file
                    // exists there, Result and Exception both stay null.
                    if (System.IO.File.Exists(cachePath))
                    {
                        try
                        {
                            byte[] data = Managers.StorageManager.LoadFile(cachePath);
                            result.Result = CreateTexture(data);
                        }
                        catch (Exception e)
                        {
                            result.Result = null;
                            PLog.Exception(TAG, "Failed to load cache file '" + cachePath + "'", e, "LoadAsset");
                        }
                    }
                }
                else
                {
                    try
                    {
                        byte[] data = System.IO.File.ReadAllBytes(assetPath);
                        // The 100x100 size is only a starting value, because LoadImage resizes the
                        // texture to the decoded image's own dimensions.
                        var texture = new Texture2D(100, 100);
                        texture.LoadImage(data);
                        result.Result = texture;
                    }
                    catch (Exception e)
                    {
                        PLog.Exception(TAG, "Failed to load Texture2D from file '" + assetPath + "'", e, "LoadAsset");
                        result.Exception = e;
                    }
                }
            }
            else if (type == typeof(Sprite))
            {
                // A cache hit ends the coroutine, while a missing or unreadable cache file falls
                // through to the download below.
                if(cachePath != null)
                {
                    if(System.IO.File.Exists(cachePath))
                    {
                        try
                        {
                            byte[] data = Managers.StorageManager.LoadFile(cachePath);
                            result.Result = CreateSprite(data);
                        }
                        catch (Exception e)
                        {
                            result.Result = null;
                            PLog.Exception(TAG, "Failed to load cache file '" + cachePath + "'", e, "LoadAsset");
                        }
                    }

                    if(result.Result != null)
                    {
                        // Found in cache - show Sprite and break out of fetch from server
                        yield break;
                    }
                }

                // Failed to load from cache - fetch from server
                UnityWebRequest request;
                try
                {
                    request = UnityWebRequestTexture.GetTexture(assetPath);
                }
                catch (Exception e)
                {
                    // UnityWebRequest constructor throws exceptions if the URL is empty or malformed
                    result.Exception = e;
                    PLog.Error(TAG, "Failed to load image '" + assetPath + "' : " + e.Message, "LoadAsset");
                    yield break;
                }
                
                // The send is kept outside the try because C# does not allow yield return inside a
                // try block that has a catch clause.
                yield return request.SendWebRequest();

                if(request.isNetworkError || request.isHttpError)
                {
                    result.Exception = new Exception(request.error);

                    PLog.Error(TAG, string.Format(
                        "Failed to load image '{0}' with response code '{1}' : {2}",
                        assetPath, request.responseCode, request.error), "LoadAsset");
                }
                else
                {
                    Texture2D content = DownloadHandlerTexture.GetContent(request);
                    // The rectangle spans the whole downloaded texture, and the pivot (0,0) is its
                    // bottom-left corner; for example, a 256x128 image gives Rect(0, 0, 256, 128).
                    result.Result = Sprite.Create(content, new Rect(0.0f, 0.0f, content.width, content.height), new Vector2(0.0f, 0.0f));
                    
                    // Save image to cache
                    if (cachePath != null)
                    {
                        try
                        {
                            // The raw encoded response bytes are stored rather than the texture,
                            // so CreateSprite can decode them on a later cache hit; a failed save
                            // is only logged and the Sprite result is kept.
                            Managers.StorageManager.SaveFile(cachePath, request.downloadHandler.data);
                        }
                        catch (Exception e)
                        {
                            PLog.Exception(TAG, "Failed to save cache file to '" + cachePath + "'", e, "LoadAsset");
                        }
                    }
                }
            }
            else
            {
                // Types are compared for exact equality, so only AssetBundle, Texture2D and Sprite
                // themselves are handled, not subclasses.
                result.Exception = new Exception(string.Format("Unsupported type '{0}'", type));
            }
        }

        public AssetLoaderResult Result
        {
            get { return result; }
        }

        /// <summary>
        /// Decodes encoded image bytes, as written by the download path, into a new texture and
        /// wraps all of it in a Sprite pivoted at its bottom-left corner.
        /// </summary>
        private Sprite CreateSprite(byte[] data)
        {
            var texture = new Texture2D(100, 100);
            texture.LoadImage(data);
            return Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.0f, 0.0f));
        }

        /// <summary>
        /// Uses the same decoding as CreateSprite but returns the texture without a Sprite wrapper.
        /// </summary>
        private Texture2D CreateTexture(byte[] data)
        {
            var texture = new Texture2D(100, 100);
            texture.LoadImage(data);
            return texture;
        }
    }
}
