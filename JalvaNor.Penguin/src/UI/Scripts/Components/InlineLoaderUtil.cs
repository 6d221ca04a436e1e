/*
 * Swaps a button for an InlineLoader and back. When the button carries a UiItemBase, each step
 * waits for its hide or show animation through a handler that removes itself from OnHideComplete
 * or OnShowComplete after one call; without it, the button is simply deactivated or activated. The
 * loader has to be active before CompleteLoad is called, or CompleteLoad returns early and no
 * callback fires.
 */
using System;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Scripts.Components 
{
    public static class InlineLoaderUtil
    {
        /// <summary>
        /// Marks the loader to destroy itself on completion unless SwapLoaderBack clears the flag;
        /// with a UiItemBase the loader stays inactive until the button's hide animation ends.
        /// </summary>
        public static InlineLoader SwapLoader(RectTransform button, InlineLoader loaderPrefab) {
            var loader = InlineLoader.SwapLoader(button, loaderPrefab);
            loader.DestroyOnComplete = true;

            var uiItem = button.GetComponent<Animation.UiItemBase>();

            if(uiItem != null) {
                loader.gameObject.SetActive(false);

                Action singleCallback = null;

                // Declared first as null so the lambda can capture itself and unsubscribe, firing
                // only once.
                singleCallback = () => {
                    uiItem.OnHideComplete -= singleCallback;
                    loader.gameObject.SetActive(true);
                    loader.StartLoad();
                };

                uiItem.OnHideComplete += singleCallback;

                uiItem.SetVisibility(false);
            }
            else {
                button.gameObject.SetActive(false);
                loader.StartLoad();
            }

            return loader;
        }

        /// <summary>
        /// Keeps the loader alive by clearing DestroyOnComplete; the button is not touched.
        /// </summary>
        public static void SwapLoaderBack(InlineLoader loader, Action callback = null) {
            loader.gameObject.SetActive(true);
            loader.DestroyOnComplete = false;

            loader.CompleteLoad(() => {
                callback?.Invoke();
            });
        }

        /// <summary>
        /// After the out animation the loader is hidden and the button shown; with a UiItemBase the
        /// callback waits for its show animation to finish.
        /// </summary>
        public static void SwapLoaderBack(RectTransform button, InlineLoader loader, Action callback = null) {
            loader.gameObject.SetActive(true);
            button.gameObject.SetActive(false);

            loader.CompleteLoad(() => {
                loader.gameObject.SetActive(false);

                var uiItem = button.GetComponent<Animation.UiItemBase>();

                if(uiItem != null) {
                    button.gameObject.SetActive(true);
                    loader.gameObject.SetActive(false);

                    Action singleCallback = null;

                    singleCallback = () => {
                        uiItem.OnShowComplete -= singleCallback;
                        callback?.Invoke();
                    };

                    uiItem.OnShowComplete += singleCallback;

                    uiItem.SetVisibility(true);
                }
                else {
                    button.gameObject.SetActive(true);
                    callback?.Invoke();
                }
            });
        }

        /// <summary>
        /// The callback runs whether or not the button is shown, without waiting for any show
        /// animation; DestroyOnComplete is left unchanged, so a loader from SwapLoader is
        /// destroyed.
        /// </summary>
        public static void CancelLoader(RectTransform button, InlineLoader loader, bool showButton, Action callback = null) {
            button.gameObject.SetActive(false);
            loader.gameObject.SetActive(true);

            loader.CompleteLoad(() => {
                var uiItem = button.GetComponent<Animation.UiItemBase>();

                if(uiItem != null) {
                    if(showButton) {
                        button.gameObject.SetActive(true);
                        loader.gameObject.SetActive(false);
                        uiItem.SetVisibility(true);
                    }
                }
                else if(showButton) {
                    button.gameObject.SetActive(true);
                }

                callback?.Invoke();
            });
        }
    }
}
