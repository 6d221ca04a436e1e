/*
 * Shows a background's thumbnail on a toggle and reports the chosen background to analytics.
 * Setting Data refreshes the preview through UpdateData, while group, isOn and onValueChanged pass
 * straight through to the required Toggle, fetched on each access. OnEnable subscribes the
 * analytics handler and OnDisable removes it, so a disabled item sends nothing when its toggle
 * changes.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    /// <summary>
    /// Background choice toggle; selecting it reports the background to analytics.
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class TheatreBackgroundUIItem : MonoBehaviour
    {
        [SerializeField]
        private RawImage preview;

        private TheatreBackground data;

        public TheatreBackground Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
                // Setting Data to null clears the preview instead of failing, since UpdateData
                // handles null.
                UpdateData();
            }
        }

        /// <summary>
        /// Putting every item in one ToggleGroup keeps at most one background on at a time.
        /// </summary>
        public ToggleGroup group
        {
            get
            {
                return GetComponent<Toggle>().group;
            }
            set
            {
                GetComponent<Toggle>().group = value;
            }
        }
        public bool isOn
        {
            get
            {
                return GetComponent<Toggle>().isOn;
            }
            set
            {
                GetComponent<Toggle>().isOn = value;
            }
        }

        public Toggle.ToggleEvent onValueChanged => GetComponent<Toggle>().onValueChanged;

        private void OnEnable()
        {
            onValueChanged.AddListener(AnalyticsValueChanged);

            // Reports at once if already on when enabled, so the default selection is counted too.
            AnalyticsValueChanged(isOn);
        }

        private void OnDisable()
        {
            onValueChanged.RemoveListener(AnalyticsValueChanged);
        }

        private void AnalyticsValueChanged(bool arg0)
        {
            // Only the toggle turning on is reported, so switching gives one event, not two.
            if (!arg0)
                return;

            // The bundle fields go through ?., so a missing bundle or meta sends null values
            // rather than throwing. "name" is the path's file name without folder or extension, so
            // "Backgrounds/forest.png" gives "forest". Data is read without a null check, so it
            // must be set before the toggle turns on.
            PenguinAnalytics.Custom("theatre_select_background", new System.Collections.Generic.Dictionary<string, object>
            {
                { "title", AppController.Instance.CurrentBundle?.Meta?.Title },
                { "update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey },
                { "abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey },
                { "product_key", AppController.Instance.CurrentBundle?.Meta?.Key },
                { "version", AppController.Instance.CurrentBundle?.Meta?.Version?.ToString() },
                { "name", Path.GetFileNameWithoutExtension(Data.BackgroundPath) }
            });
        }

        /// <summary>
        /// A missing AspectRatioFitter is allowed here, unlike in SoundboardUIItem.
        /// </summary>
        public void UpdateData()
        {
            if (data != null)
            {
                preview.texture = data.Thumbnail;

                var aspectRatior = preview.GetComponent<AspectRatioFitter>();
                if (aspectRatior != null)
                {
                    // Thumbnail is used here without a null check, so an item that has a fitter
                    // needs data with a thumbnail.
                    aspectRatior.aspectRatio = data.Thumbnail.AspectRatio();
                }
            }
            else
            {
                preview.texture = null;
            }
        }
    }
}
