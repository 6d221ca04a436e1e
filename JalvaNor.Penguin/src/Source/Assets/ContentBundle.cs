/*
 * Loads assets by path behind ContentBundle, whose requests are CustomYieldInstructions, so a
 * coroutine can yield on a request and then read Asset. The AssetBundle-backed version starts
 * LoadAssetAsync in the request constructor and keeps the coroutine waiting until Unity marks the
 * load done.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace JalvaNor.Penguin.Source.Assets
{
    public abstract class ContentBundle
    {
        public abstract AssetRequest<T> LoadAsset<T>(String path) where T : UnityEngine.Object;
    }
        
    public abstract class AssetRequest<T> : CustomYieldInstruction where T : UnityEngine.Object
    {
        public abstract T Asset { get; }
    }

    public class AssetBundleContentBundle : ContentBundle
    {
        private readonly AssetBundle bundle;

        public AssetBundleContentBundle(AssetBundle bundle)
        {
            this.bundle = bundle;
        }

        public override AssetRequest<T> LoadAsset<T>(string path)
        {
            return new AssetBundleAssetRequest<T>(bundle, path);
        }
    }

    public class AssetBundleAssetRequest<T> : AssetRequest<T> where T : UnityEngine.Object
    {
        private readonly AssetBundleRequest request;
        
        public bool Complete => !request.isDone;

        public override T Asset
        {
            // The 'as' cast gives null when the loaded object is not a T or nothing was loaded for
            // the path.
            get { return request.asset as T; }
        }

        public AssetBundleAssetRequest(AssetBundle bundle, string path)
        {
            // Loading begins as soon as the request is constructed, not when it is first yielded
            // on.
            request = bundle.LoadAssetAsync<T>(path);
        }

        public override bool keepWaiting => !request.isDone;
    }
}
