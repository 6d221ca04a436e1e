/*
 * Wraps a Vuplex CanvasWebViewPrefab, created in Awake and parented under this object, and reports
 * navigations to special URL schemes. When the prefab finishes initializing, a UrlChanged handler
 * is hooked, IsInitialized becomes true and Initialized fires. From then on, each new URL that
 * starts with the built-in scheme or a scheme given to RegisterUrlScheme is passed to OnURLScheme.
 * LoadUrl forwards to the web view and logs failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Util;
using UnityEngine;
using Vuplex.WebView;

namespace JalvaNor.Penguin.UI.Controls
{
    public class PenguinWebView : MonoBehaviour
    {
        private const string TAG = nameof(PenguinWebView);

        public event Action<string> OnURLScheme;
        public event Action Initialized;
        public bool webViewInitialized = false;
        /// <summary>
        /// Filled by RegisterUrlScheme and read when the web view URL changes.
        /// </summary>
        private List<string> registeredUrlSchemeList;
        private CanvasWebViewPrefab prefab;
        private string lastUrl;

        public void RegisterUrlScheme(string urlScheme)
        {
            if (registeredUrlSchemeList == null)
            {
                registeredUrlSchemeList = new List<string>();
            }

            // Duplicates are kept, and schemes may be registered before or after initialization,
            // since the list is read at each URL change.
            registeredUrlSchemeList.Add(urlScheme);
        }

        private bool MatchesRegisteredScheme(string url)
        {
            // Empty or null entries are skipped because StartsWith with an empty string matches
            // every URL.
            return registeredUrlSchemeList != null && registeredUrlSchemeList.Exists(scheme => !string.IsNullOrEmpty(scheme) && url.StartsWith(scheme));
        }

        public bool IsInitialized { get { return webViewInitialized; } }

        private void Awake()
        {
            try
            {
                this.prefab = CanvasWebViewPrefab.Instantiate();

                this.prefab.Initialized += (sender, args) =>
                {
                    PLog.Debug(TAG, "PenguinWebView initialized", nameof(Awake));
                    this.prefab.WebView.UrlChanged += (a, b) =>
                    {
                        PLog.Debug(TAG, "PenguinWebView webView url changed: " + b.Url, nameof(Awake));
                        // Comparing with lastUrl suppresses a repeated notification, so a second
                        // change event for an unchanged address does not fire OnURLScheme twice.
                        if (b.Url != this.lastUrl && (b.Url.StartsWith("evrovo://") || this.MatchesRegisteredScheme(b.Url)))
                        {
                            if (this.OnURLScheme != null)
                            {
                                this.OnURLScheme.Invoke(b.Url);
                            }
                        }

                        // This is updated for every URL, whether it matches or not, so returning
                        // to a scheme URL after visiting another page fires the event again.
                        this.lastUrl = b.Url;
                    };

                    // This is set only after the UrlChanged handler is attached, so code reacting
                    // to Initialized can load URLs and still receive scheme events.
                    this.webViewInitialized = true;
                    if (this.Initialized != null)
                    {
                        this.Initialized();
                    }
                };

                // Set the webview as a child of the prefab object and set it to fill the prefab object.
                this.prefab.transform.SetParent(this.gameObject.transform);

                var transform = this.prefab.GetComponent<RectTransform>();
                transform.anchoredPosition3D = Vector3.zero;
                transform.offsetMin = Vector2.zero;
                transform.offsetMax = Vector2.zero;
                this.prefab.transform.localScale = Vector3.one;
            }
            catch (Exception exception)
            {
                PLog.Exception(TAG, "Browser init failed", exception, nameof(Awake));
            }
        }

        public void LoadUrl(string url)
        {
            try
            {
                PLog.Debug(TAG, "LoadUrl '" + url + "'", nameof(this.LoadUrl));
                this.prefab.WebView.LoadUrl(url);
            }
            catch (Exception exception)
            {
                PLog.Exception(TAG, "Failed to load url '" + url + "'", exception, nameof(this.LoadUrl));
            }
        }

        public void SetZoom(float zoom)
        {
        }

        private void OnDestroy()
        {
            CursorController.Instance.GetCursorBehaviour().SetCursorArrow();
        }
    }
}
