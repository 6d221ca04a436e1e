/*
 * Loads one bundle's Draw corner asset bundle, builds a colour plate for each colorplate entry in
 * its index.xml, appends a blank plate, and gives one plate's page config to the canvas. Awake
 * starts Load, which sets the app's current bundle, opens the asset bundle, parses the index and
 * then runs LoadColorplates. LoadColorplates reads both the current bundle and the loaded asset
 * bundle, so it can only run after Load has set them. Any failed step logs an error and ends the
 * coroutine early, leaving the canvas unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using PaintCraft.Canvas.Configs;
using PaintCraft.Controllers;
using UnityEngine;

namespace JalvaNor.Penguin {
    public class PaintCraftTest : MonoBehaviour {
        private const string TAG = "PaintCraftTest";
        
        private string productKey = @"80dc295b-dffc-470c-b070-10f23465a833";
        
        [SerializeField] private CanvasController canvasController;

        /// <summary>
        /// Filled by LoadColorplates in index order; after a full run the blank plate is the last
        /// entry.
        /// </summary>
        private readonly List<Colorplate> colorplates = new List<Colorplate>();
        private AssetBundle assetBundle;
        
        private void Awake() {
            StartCoroutine(Load());
        }
        
        private IEnumerator Load() {
            var bundlePath = StorageManager.Instance.GetBundleDirectory(productKey);
            
            var bundle = new Bundle(bundlePath);
            yield return bundle.Load();
            
            // Set before LoadColorplates, which reads Meta.UpdateKey from the current bundle for
            // every plate.
            App.AppController.Instance.CurrentBundle = bundle;

            var assetLoader = AssetManager.LoadAssetBundle(bundle.GetCornerAssetBundlePath(CornerType.Draw));
            yield return assetLoader.LoadAsset();
            
            if (assetLoader.Result.Exception != null) {
                PLog.Exception(TAG, "Failed to load bundle", assetLoader.Result.Exception, "Load");
                yield break;
            }
            assetBundle = (AssetBundle) assetLoader.Result.Result;
            
            // The index must be stored in the asset bundle under the name index.xml.
            var assetBundleIndexRequest = assetBundle.LoadAssetAsync<TextAsset>("index.xml");
            yield return assetBundleIndexRequest;

            var indexTextAsset = assetBundleIndexRequest.asset as TextAsset;

            if (indexTextAsset == null) {
                PLog.Error("The assetBundle did not contain an index.xml");
                yield break;
            }

            var indexDoc = new XmlDocument();
            indexDoc.LoadXml(indexTextAsset.text);

            yield return LoadColorplates(indexDoc);

            // Only empty when the first plate fails: a later failure keeps the earlier plates, and
            // a full run always adds the blank plate.
            if (colorplates.Count == 0) {
                PLog.Error(TAG, "No color plates were loaded", "Load");
                yield break;
            }

            // Picks the third plate, or the last one when there are fewer. For example, one
            // indexed plate plus the blank gives Count 2, so the index is Min(2, 1) = 1, which is
            // the blank plate.
            canvasController.SetActivePageConfig(colorplates[Math.Min(2, colorplates.Count - 1)].PageConfig);
            
            PLog.Debug(TAG, "Load complete", "Load");
        }
        
        /// <summary>
        /// Each colorplate element, at any depth, needs an id attribute and overlay, regions and
        /// thumbnail children that name textures in the asset bundle. Textures load one after
        /// another. The overlay becomes the outline texture, and the regions texture sets both the
        /// region texture and the page size. The first missing id or texture stops the whole
        /// method, so no blank plate is added.
        /// </summary>
        private IEnumerator LoadColorplates(XmlDocument indexDoc) {
            colorplates.Clear();
            var colorplateNodeList = indexDoc.SelectNodes("//colorplate");

            for (var i = 0; i < colorplateNodeList.Count; i++) {
                var colorplateNode = colorplateNodeList[i];
                var overlayPath = colorplateNode["overlay"]?.InnerText;
                var regionsPath = colorplateNode["regions"]?.InnerText;
                var thumbnailPath = colorplateNode["thumbnail"]?.InnerText;

                var plate = new Colorplate();
                plate.PageConfig = ScriptableObject.CreateInstance<PenguinPageConfig>();

                var uuid = XmlUtil.GetStringAttribute(colorplateNode, "id");
                if (string.IsNullOrEmpty(uuid)) {
                    PLog.Error("Failed to get the uuid");
                    yield break;
                }
                
                plate.PageConfig.UniqueId = uuid;
                plate.PageConfig.UpdateKey = App.AppController.Instance.CurrentBundle.Meta.UpdateKey;
                plate.PageConfig.name = plate.PageConfig.UniqueId;
                
                var overlayRequest = assetBundle.LoadAssetAsync<Texture2D>(overlayPath);
                yield return overlayRequest;

                var overlay = overlayRequest.asset as Texture2D;

                if (overlay == null) {
                    PLog.Error("Failed to get the overlay");
                    yield break;
                }

                plate.Overlay = overlay;
                plate.PageConfig.OutlineTexture = overlay;

                var regionsRequest = assetBundle.LoadAssetAsync<Texture2D>(regionsPath);
                yield return regionsRequest;

                var regions = regionsRequest.asset as Texture2D;

                if (regions == null) {
                    PLog.Error("Failed to get the regions");
                    yield break;
                }

                plate.Regions = regions;
                plate.PageConfig.RegionTexture = regions;
                plate.PageConfig.Size = new Vector2Int(regions.width, regions.height);

                var thumbnailRequest = assetBundle.LoadAssetAsync<Texture2D>(thumbnailPath);
                yield return thumbnailRequest;

                var thumbnail = thumbnailRequest.asset as Texture2D;

                if (thumbnail == null) {
                    PLog.Error("Failed to get the thumbnail");
                    yield break;
                }

                plate.Thumbnail = thumbnail;

                colorplates.Add(plate);
            }

            yield return null;
            
            // add an empty colorplate
            var size = 1024;
            if (colorplates.Count > 0) {
                size = colorplates[0].PageConfig.OutlineTexture.width;
            }

            var emptyPlate = new Colorplate();
            emptyPlate.PageConfig = ScriptableObject.CreateInstance<PenguinPageConfig>();

            // White with zero alpha, so the blank page is fully transparent; the same texture also
            // serves as its thumbnail.
            var emptyPlateTex = CreateTexture(size, new Color32(255, 255, 255, 0));
            // The blank plate's id is derived from the bundle's update key rather than read from
            // the index.
            emptyPlate.PageConfig.UniqueId = App.AppController.Instance.CurrentBundle.Meta.UpdateKey + "-empty";
            emptyPlate.PageConfig.UpdateKey = App.AppController.Instance.CurrentBundle.Meta.UpdateKey;
            emptyPlate.PageConfig.name = emptyPlate.PageConfig.UniqueId;

            emptyPlate.PageConfig.OutlineTexture = emptyPlateTex;
            // The blank plate has no region texture, and unlike the indexed plates its page size
            // is not set here.
            emptyPlate.Regions = null;
            emptyPlate.PageConfig.RegionTexture = null;
            emptyPlate.Thumbnail = emptyPlateTex;

            colorplates.Add(emptyPlate);
        }
        
        /// <summary>
        /// Builds a square RGBA32 texture without mipmaps, in linear colour space. GetPixels32
        /// supplies a size*size array to overwrite, and Apply(false) uploads the pixels without
        /// recalculating mipmaps.
        /// </summary>
        private static Texture2D CreateTexture(int size, Color32 fillColor){
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false, true);

            var fillPixels = tex.GetPixels32();
            for(var i = 0; i < fillPixels.Length; i++){
                fillPixels[i] = fillColor;
            }
            tex.SetPixels32(fillPixels);
            tex.Apply(false);
            return tex;
        }
    }
}
