/*
 * A view whose content comes from an AssetBundle. Initialize activates the object and starts a
 * coroutine that either takes the bundle already held in ViewData or loads it from
 * ViewData.AssetBundleUri. Only after that does it run the SimpleView initialization. A loaded
 * bundle is written back into ViewData, so reusing the same data skips the load. When the object
 * is destroyed, the bundle and the assets loaded from it are unloaded if the ViewData asked for
 * that.
 */
using UnityEngine;
using System.Collections;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.UI.Views
{
    public class AssetBundleView : SimpleView
    {
        protected bool unloadAssetBundle = true;
        protected AssetBundle assetBundle;
        private bool assetBundleLoaded;

        /// <summary>
        /// base.Initialize is not called here but at the end of a successful load. As a result,
        /// View's Load coroutine and IsInitialized only start once a bundle is available.
        /// </summary>
        public override void Initialize(ViewData vd)
        {
            PLog.Debug("[" + GetType().Name + "] Initialize");
            ViewData = vd;
            gameObject.SetActive(true);
            StartCoroutine(LoadAssetBundle());
        }

        public override void Reactivate(ViewData vd)
        {
            base.Reactivate(vd);

            // Ghost like behaviour, restart loading if not loaded yet
            if (!assetBundleLoaded)
            {
                StartCoroutine(LoadAssetBundle());
            }
        }

        IEnumerator LoadAssetBundle()
        {
            // ViewData must carry either a ready bundle or a URI. With neither, an exception
            // dialog is shown and the loading state is never entered.
            if (ViewData == null ||
                (ViewData.AssetBundle == null && ViewData.AssetBundleUri == null))
            {
                PLog.Error("[AssetBundleView] ViewData not set!");
                AppController.Instance.ShowExceptionDialog(new System.Exception("ViewData not set!"));
                yield break;
            }

            // This asks ViewController to show its loading view. Within this method, only the
            // error path turns it off again.
            ShowLoadingState(true);
            // The field starts as true and is overwritten here once the data has passed the check
            // above.
            unloadAssetBundle = ViewData.UnloadAssetBundleWhenClosed;

            if (ViewData.AssetBundle != null)
            {
                assetBundle = ViewData.AssetBundle;
                assetBundleLoaded = true;
                base.Initialize(ViewData);
            }
            else if (ViewData.AssetBundleUri != null)
            {
                AssetLoader assetLoader = AssetManager.LoadAssetBundle(ViewData.AssetBundleUri);
                // Waits for the loader coroutine to finish. Its Result then holds either an
                // exception or the loaded object.
                yield return assetLoader.LoadAsset();

                AssetLoaderResult tmpResult = assetLoader.Result;
                if (tmpResult.Exception != null)
                {
                    PLog.Exception(tmpResult.Exception);
                    ShowLoadingState(false);
                    AppController.Instance.ShowExceptionDialog(tmpResult.Exception);
                    yield break;
                }

                // The 'as' cast gives null for a result of any other type.
                assetBundle = tmpResult.Result as AssetBundle;
                ViewData.AssetBundle = assetBundle;
                assetBundleLoaded = true;
                base.Initialize(ViewData);
            }
            else
            {
                PLog.Warning("[AssetBundleView] No assetbundle and no assetbundle uri specified in viewdata, so doing nothing...");
            }
        }

        protected virtual void OnDestroy()
        {
            if (assetBundle != null && unloadAssetBundle)
            {
                PLog.Info("Unloading asset bundle for " + name);
                // Unload(true) also destroys the objects already loaded from this bundle, not just
                // the bundle itself.
                assetBundle.Unload(true);
                assetBundle = null;
                assetBundleLoaded = false;
            }
        }
    }
}
