/*
 * A list entry for one saved theatre movie. Setup stores the save file and loads its thumbnail
 * from disk into the preview image. The play and delete buttons forward to OnPlay and OnDelete and
 * send analytics events. Button listeners are attached only between OnEnable and OnDisable.
 */
using System;
using System.IO;
using JalvaNor.Penguin.Scenes.General.Popup;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class MoviePreviewUIItem : MonoBehaviour
    {
        #region Properties

        /// <summary>
        /// This stays null until Setup runs, so a play click before Setup passes null to OnPlay.
        /// </summary>
        public TheatreSaveFile File => file;

        #endregion

        #region Events

        public Action<TheatreSaveFile> OnPlay;
        /// <summary>
        /// OnDelete passes the item itself rather than its save file, and the file is still
        /// reachable through File.
        /// </summary>
        public Action<MoviePreviewUIItem> OnDelete;

        #endregion

        #region Editor variables

        [SerializeField]
        private RawImage preview;
        [SerializeField]
        private Button playButton;
        [SerializeField]
        private Button deleteButton;

        #endregion

        #region Private variables

        private TheatreSaveFile file;

        #endregion

        #region Event handlers

        /// <summary>
        /// The same method groups are removed in OnDisable, so enabling the item again does not add
        /// a second listener.
        /// </summary>
        private void OnEnable()
        {
            playButton.onClick.AddListener(Play);
            deleteButton.onClick.AddListener(Delete);
        }

        private void OnDisable()
        {
            playButton.onClick.RemoveListener(Play);
            deleteButton.onClick.RemoveListener(Delete);
        }

        #endregion

        #region Public methods

        public void Setup(TheatreSaveFile file)
        {
            this.file = file;

            // Saved thumbnail paths are relative to the theatre directory.
            string thumbnailPath = Path.Combine(TheatreSaveFiles.TheatreDirectory, File.ThumbnailPath);
            if (!string.IsNullOrEmpty(thumbnailPath) && System.IO.File.Exists(thumbnailPath))
            {
                // The 2x2 size is a placeholder; LoadImage replaces the size with that of the
                // image.
                Texture2D texture = new Texture2D(2, 2);
                // LoadImage returns false for bytes it cannot decode. The texture is still
                // assigned to the preview, and the result is only logged.
                bool success = texture.LoadImage(System.IO.File.ReadAllBytes(thumbnailPath));
                PLog.Info($"Loading thumbnail from '{thumbnailPath}'. Success? -> {success}");
                preview.texture = texture;
            }
            else if (File != null)
            {
                // Nothing is assigned in this branch, so the preview keeps the texture it already
                // had.
                PLog.Error("Couldn't file thumbnail at " + thumbnailPath);
            }
        }

        private void Play()
        {
            OnPlay?.Invoke(File);

            string eventName = "theatre_load_movie";
            // The payload holds a single "type" entry set to "overview". Delete sends the same
            // payload under its own event name.
            var dict = new System.Collections.Generic.Dictionary<string, object>();
            dict.Add("type", "overview");
            PenguinAnalytics.Custom(eventName, dict);
        }

        /// <summary>
        /// Asks first; OnDelete and the analytics event run only when the child picks yes.
        /// </summary>
        private void Delete()
        {
            // The no button has a null callback, so choosing it runs none of this item's code.
            PopupView.Show(
            title: LanguageManager.Instance.GetLocalisedString("theatre.saved.delete.title"), 
            message: LanguageManager.Instance.GetLocalisedString("theatre.saved.delete.description"),
            leftButton: LanguageManager.Instance.GetLocalisedString("popup.no"), onLeftButton: null,
            rightButton: LanguageManager.Instance.GetLocalisedString("popup.yes"),
            onRightButton: () =>
            {
                OnDelete?.Invoke(this);

                string eventName = "theatre_delete_movie";
                var dict = new System.Collections.Generic.Dictionary<string, object>();
                dict.Add("type", "overview");
                PenguinAnalytics.Custom(eventName, dict);
            });
        }

        #endregion
    }
}
