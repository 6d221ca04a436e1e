/*
 * Test screen that loads an overlay (outline) image and a regions image from disk, shows each in a
 * UI Image, and can store them as the selected page config. The last folder and both file paths
 * persist in PlayerPrefs, so Start reloads the previous pair when the files still exist.
 * LoadColorPlate wraps the two textures in a new PenguinPageConfig and sets it as
 * AppData.SelectedPageConfig. LoadEmptyCanvas does the same for a blank 1024x1024 page.
 */
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using Crosstales.FB;
using PaintCraft.Canvas;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Tests.Scripts {
    public class TestColorPlate : MonoBehaviour {
        [SerializeField]
        private Image imgOverlay;

        [SerializeField]
        private Image imgRegions;

        private Texture2D textureOverlay;

        private Texture2D textureRegions;

        void Start() {
            var overlayPath = LastOverlayPath;
            if (overlayPath != null) {
                LoadOverlay(overlayPath);
            }

            var regionsPath = LastRegionsPath;
            if (regionsPath != null) {
                LoadRegions(regionsPath);
            }
        }

        private string LastDirectory {
            get {
                string result = PlayerPrefs.GetString("colorplate_last_directory", "/");
                // A stored folder that no longer exists falls back to "/", so the file browser is
                // not pointed at a missing directory.
                if (!Directory.Exists(result)) {
                    result = "/";
                }

                return result;
            }

            set {
                PlayerPrefs.SetString("colorplate_last_directory", value);
                PlayerPrefs.Save();
            }
        }

        private string LastOverlayPath {
            get {
                string result = PlayerPrefs.GetString("colorplate_last_overlay", null);
                // File.Exists returns false for null, so a missing key and a deleted file both
                // yield null. Start treats null as nothing to load.
                if (!File.Exists(result)) {
                    result = null;
                }

                return result;
            }
            set {
                PlayerPrefs.SetString("colorplate_last_overlay", value);
                PlayerPrefs.Save();
            }
        }

        private string LastRegionsPath {
            get {
                string result = PlayerPrefs.GetString("colorplate_last_regions", null);
                if (!File.Exists(result)) {
                    result = null;
                }

                return result;
            }
            set {
                PlayerPrefs.SetString("colorplate_last_regions", value);
                PlayerPrefs.Save();
            }
        }

        public void SelectOverlayPath() {
            // Only png files are offered. LoadOverlay ignores a null or blank path, so nothing
            // changes if no file comes back.
            var path = Crosstales.FB.FileBrowser.OpenSingleFile("Select overlay image", LastDirectory, "png");
            LoadOverlay(path);
        }

        public void SelectRegionsPath() {
            var path = Crosstales.FB.FileBrowser.OpenSingleFile("Select regions image", LastDirectory, "png");
            LoadRegions(path);
        }

        public void LoadEmptyCanvas() {
            var penguinPageConfigInstance = ScriptableObject.CreateInstance<PenguinPageConfig>();
            penguinPageConfigInstance.UniqueId = "blank_01";
            // A blank page carries only an id and a 1024x1024 size, with no outline or region
            // textures.
            penguinPageConfigInstance.Size = new Vector2Int(1024, 1024);
            AppData.SelectedPageConfig = penguinPageConfigInstance;
        }

        private void LoadOverlay(string path) {
            // Blank or null paths are skipped, leaving the current image and stored paths
            // untouched.
            if (path != null && path.Trim().Length > 0) {
                textureOverlay = LoadTexture(path);
                // The sprite covers the whole texture with its pivot at the bottom-left corner.
                imgOverlay.sprite = Sprite.Create(textureOverlay, new Rect(0f, 0f, (float)textureOverlay.width, (float)textureOverlay.height), new Vector2(0f, 0f));

                // Saving the folder makes the next browser dialog open where this file was found.
                LastDirectory = Path.GetDirectoryName(path);

                LastOverlayPath = path;
            }
        }

        private void LoadRegions(string path) {
            if (path != null && path.Trim().Length > 0) {
                textureRegions = LoadTexture(path);
                // Point filtering keeps the displayed region colours from blending at their
                // borders.
                textureRegions.filterMode = FilterMode.Point;
                textureRegions.Apply();
                imgRegions.sprite = Sprite.Create(textureRegions, new Rect(0f, 0f, (float)textureRegions.width, (float)textureRegions.height), new Vector2(0f, 0f));

                LastDirectory = Path.GetDirectoryName(path);

                LastRegionsPath = path;
            }
        }

        private Texture2D LoadTexture(string path) {
            byte[] fileData = File.ReadAllBytes(path);
            // LoadImage replaces the initial 100x100 size with the decoded image's own dimensions.
            var texture = new Texture2D(100, 100, TextureFormat.RGBA32, false, false);
            texture.LoadImage(fileData);
            return texture;
        }


        public void LoadColorPlate() {
            // Load has no yield return, so it runs to completion inside this call.
            StartCoroutine(Load());
        }

        private IEnumerator Load() {

            // Both images must be loaded first; otherwise the selected page config is left as it
            // was.
            if (textureOverlay == null || textureRegions == null) {
                yield break;
            }

            var penguinPageConfigInstance = ScriptableObject.CreateInstance<PenguinPageConfig>();
            penguinPageConfigInstance.OutlineTexture = textureOverlay;
            penguinPageConfigInstance.RegionTexture = textureRegions;

            AppData.SelectedPageConfig = penguinPageConfigInstance;
        }
    }
}
