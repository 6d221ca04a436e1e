using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JalvaNor.Penguin.Model.Bundle
{
    /// <summary>
    /// The bundle class represents a story or a tribook bundle
    /// </summary>
    public class Bundle {
        /// <summary>
        /// Holds the logging tag
        /// </summary>
        private const string TAG = "Bundle";

        /// <summary>
        /// Gets the location of the bundle
        /// </summary>
        public string Location { get; }

        /// <summary>
        /// Holds the meta model
        /// </summary>
        private Meta meta;

        /// <summary>
        /// Gets the meta model
        /// </summary>
        /// <remarks>Make sure to call <see cref="!:Load"/> before accessing this property!</remarks>
        public Meta Meta => meta;

        /// <summary>
        /// Holds the content model
        /// </summary>
        private Content content;

        /// <summary>
        /// Gets the content model
        /// </summary>
        /// <remarks>Make sure to call <see cref="!:Load"/> before accessing this property!</remarks>
        public Content Content => content;

        /// <summary>
        /// Holds whether the bundle is loaded
        /// </summary>
        private bool isLoaded;

        /// <summary>
        /// Returns whether the bundle is loaded or not
        /// </summary>
        public bool IsLoaded => isLoaded;

        /// <summary>
        /// Holds an exception if it occurred while loading the bundle
        /// </summary>
        private Exception exception;

        /// <summary>
        /// Returns the exception if one occurred while loading
        /// </summary>
        public Exception Exception => exception;

        /// <summary>
        /// Holds the (local) file size of the bundle
        /// </summary>
        private long fileSize;

        /// <summary>
        /// Gets or sets the (local) file size of the bundle
        /// </summary>
        public long FileSize {
            get => fileSize;
            set => fileSize = value;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uri">The uri</param>
        public Bundle(string uri) {
            Location = uri;
        }

        /// <summary>
        /// Loads an external bundle and parses its meta and content. The result is passed back via callback.
        /// </summary>
        /// <param name="uri">The bundle uri to load</param>
        /// <param name="onComplete">Callback when the bundle was loaded successfully</param>
        /// <param name="onError">Callback if the bundle could not be loaded</param>
        public static IEnumerator LoadBundle(string uri, Action<Bundle> onComplete, Action<Exception> onError) {
            // A new Bundle is created on every call, so the already-loaded shortcut in Load never
            // applies here and the metadata bundle is always read again.
            Bundle bundle = new Bundle(uri);
            yield return bundle.Load(exception => {
                if (exception != null) {
                    onError(exception);
                } else {
                    onComplete(bundle);
                }
            });
        }

        /// <summary>
        /// Loads this bundle and its meta and content
        /// </summary>
        public IEnumerator Load() {
            yield return Load(null);
        }
        
        /// <summary>
        /// Loads this bundle and its meta and content while being able to set a completion callback
        /// </summary>
        /// <param name="onComplete">The callback to be invoked when the loading completes (successfully or not). Also contains the Exception, if there was one ocurring.</param>
        private IEnumerator Load(Action<Exception> onComplete) {
            // Once a load has succeeded, later calls report success at once with a null exception
            // and do not re-read the descriptor.
            if (isLoaded) {
                // Already loaded, complete directly
                onComplete?.Invoke(null);
                yield break;
            }
            
            // Clear exception if any
            this.exception = null;
            
            // Load meta asset bundle where the xml def is
            var loader = AssetManager.LoadAssetBundle(GetMetaAssetBundlePath());
            // The coroutine suspends here until the asset manager has finished opening the
            // metadata bundle.
            yield return loader.LoadAsset();

            if (loader.Result.Exception != null) {
                // Could not load bundle
                this.exception = loader.Result.Exception;

                // Call callback
                onComplete?.Invoke(exception);
            } else {
                AssetBundle metaAssetBundle = (AssetBundle) loader.Result.Result;

                if (loader.Result.Result == null) {
                    this.exception = new Exception("The bundle meta could not be loaded");
                    PLog.Exception(TAG, "The bundle meta could not be loaded", this.exception, "Load");
                    // Call callback
                    onComplete?.Invoke(this.exception);
                    yield break;
                } else {
                    // The descriptor has to be a TextAsset named exactly "index.xml" inside the
                    // metadata bundle.
                    AssetBundleRequest request = metaAssetBundle.LoadAssetAsync<TextAsset>("index.xml");
                    yield return request;

                    try {
                        TextAsset metaAsset = request.asset as TextAsset;
                        if (metaAsset == null) {
                            throw new Exception("Unable to load asset 'index.xml'.");
                        }

                        string source = metaAsset.text;

                        // Create a new xml doc and load the source into it
                        XmlDocument xDoc = new XmlDocument();
                        // With no resolver, XmlDocument does not fetch external DTDs or entities
                        // that the descriptor refers to.
                        xDoc.XmlResolver = null;
                        xDoc.LoadXml(source);

                        // Parse the meta and content
                        meta = Meta.FromXmlNode(xDoc.SelectSingleNode("//meta"));
                        // Meta is parsed before content. If either one throws, isLoaded stays
                        // false and the exception is passed on. The "//meta" and "//content"
                        // queries search the whole document.
                        content = Content.FromXmlNode(xDoc.SelectSingleNode("//content"));
                        
                        // Mark as loaded
                        isLoaded = true;

                        // Run callback if given
                        onComplete?.Invoke(null);
                    } catch (Exception exception) {
                        // Parse errors are stored and reported through the callback instead of
                        // being rethrown, so a caller of the parameterless Load sees them only
                        // through the Exception property.
                        this.exception = exception;

                        // Run callback if given
                        onComplete?.Invoke(this.exception);
                    } finally {
                        // Detach assets
                        metaAssetBundle.Unload(true);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the file URL-style asset bundle path for a given cover type
        /// </summary>
        /// <param name="type">The cover type</param>
        /// <returns>The URL of the bundle, or null if not found</returns>
        public string GetCornerAssetBundlePath(CornerType type) {
            // Throws instead of returning null, so callers can tell an unloaded bundle apart from
            // a corner that is simply absent.
            if (!IsLoaded) {
                throw new Exception("Bundle is not loaded!");
            }
            if (Content.HasCorner(type)) {
                // The corner's relative path is joined to Location with the platform separator.
                // For example, "base/book" and "read" become "base/book/read" where '/' is the
                // separator.
                return Path.Combine(Location, Content.Corners[type.ToString()]);
            }
            return null;
        }

        public string GetMetaAssetBundlePath() {
            // This depends only on Location, so it can be called before Load. The metadata bundle
            // always sits in a "metadata" entry under the bundle location.
            return Path.Combine(Location, "metadata");
        }
    }

    /// <summary>
    /// Delivers a list of gametypes which are used in tribooks
    /// </summary>
    public sealed class CornerType {
        /// <summary>
        /// These strings must match the corner type attribute in the descriptor exactly, because
        /// corners are looked up by this text with the dictionary's default, case-sensitive
        /// comparer.
        /// </summary>
        public static readonly CornerType Watch = new CornerType("video");
        public static readonly CornerType Read = new CornerType("read");
        public static readonly CornerType Game = new CornerType("game");
        public static readonly CornerType Theater = new CornerType("theater");
        public static readonly CornerType Draw = new CornerType("draw");
        public static readonly CornerType Activity = new CornerType("activity");
        public static readonly CornerType Narration = new CornerType("narration");
        public static readonly CornerType ReadComp = new CornerType("readComp");
        public static readonly CornerType ReadTech = new CornerType("readTech");

        private readonly string type;

        /// <summary>
        /// The constructor is private, so the static fields above are the only instances.
        /// </summary>
        CornerType(string type) {
            this.type = type;
        }

        public override string ToString() {
            return type;
        }
    }
}
