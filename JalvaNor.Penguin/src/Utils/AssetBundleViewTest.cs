/*
 * Loads a bundle and opens the serialized AssetBundleView with the path to an asset bundle file.
 * Start registers the view, resolves the path according to loadType, and loads the bundle from the
 * directory that holds the asset bundle file. It then makes that bundle the app's current bundle,
 * and only after that opens the view. If no bundle can be built, the coroutine ends without
 * opening anything.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Utils {
    public class AssetBundleViewTest : MonoBehaviour {
        [SerializeField]
        private AssetBundleView assetBundleView;
        
        [SerializeField] private LoadType loadType = LoadType.File;
        
        // ReSharper disable once Unity.UnknownResource
        [SerializeField] private UnityEngine.Object assetBundle;
        [SerializeField] private string assetBundleFilePath;
        
        private IEnumerator Start() {
            var viewData = new ViewData();
            ViewController.Instance.AddViewInstance(assetBundleView);

            Bundle bundle = null;

            // A File load whose path does not exist on disk, including an empty path, falls back
            // to Pick.
            if (loadType == LoadType.File && !System.IO.File.Exists(assetBundleFilePath)) {
                PLog.Warning("Current bundle path is not valid, reverting to manually picking bundles");
                loadType = LoadType.Pick;
            }
            
            switch (loadType) {
                case LoadType.StreamingAssets: {
                    // The serialized path is appended directly to the streaming assets folder. The
                    // bundle directory is everything before the last '/', so "/b/1/draw" gives
                    // streamingAssetsPath + "/b/1".
                    bundle = new Bundle(Application.streamingAssetsPath + assetBundleFilePath.Substring(0, assetBundleFilePath.LastIndexOf('/')));
                    viewData.AssetBundleUri = Application.streamingAssetsPath + assetBundleFilePath;
                    break;
                }
                case LoadType.File: {
                    if (!string.IsNullOrEmpty(assetBundleFilePath)) {
                        bundle = new Bundle(assetBundleFilePath.Substring(0, assetBundleFilePath.LastIndexOf('/')));
                        viewData.AssetBundleUri = assetBundleFilePath;
                    }
                    break;
                }
                case LoadType.Pick: {
                    // PickBundle always returns null, so this case leaves bundle null and the
                    // coroutine stops.
                    var activeBundlePath = PickBundle();
                    if (!string.IsNullOrEmpty(activeBundlePath)) {
                        bundle = new Bundle(activeBundlePath.Substring(0, activeBundlePath.LastIndexOf('/')));
                        viewData.AssetBundleUri = activeBundlePath;
                    }
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if(bundle == null) {
                yield break;
            }

            yield return bundle.Load();
            AppController.Instance.CurrentBundle = bundle;
            // The view type comes from the serialized instance that AddViewInstance registered at
            // the start.
            ViewController.Instance.OpenView(assetBundleView.GetType(), viewData);
        }

        public static string PickBundle() {
            PLog.Info("Bundle can only be loaded like this in editor");
            return null;
        }

        public enum LoadType {
            StreamingAssets,
            File,
            Pick
        }
    }
}
