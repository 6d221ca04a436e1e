/*
 * Lists zizo keys as tiles and opens a sub-catalog of items for the one tapped. Each created tile
 * receives the shared collection and a click handler that calls ItemTapped and moves the pip to
 * that tile. Tapping the open key again makes ItemTapped close the sub-catalog. Tapping any other
 * key loads that key's catalog items, sets the label to the key's localized text, and logs an
 * analytics event.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Localisation;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    public class ZizoGroup : SubCatalogGroup<string>
    {
        [SerializeField]
        private ZizoCollection zizoCollection;
        [SerializeField]
        private ZizoControl controlPrefab;
        [SerializeField]
        private TextMeshProUGUI zizoLabel;

        protected override List<string> Items { get; set; } = new List<string>();

        /// <summary>
        /// Key whose sub-catalog is open, or null when none is open.
        /// </summary>
        private string currentZizo;

        protected override BaseCatalogControl<string> GetControl(string zizo)
        {
            var control = base.GetControl(zizo) as ZizoControl;
            if (control != null)
            {
                // The collection must be set before ProcessData runs, otherwise the tile stays
                // blank.
                control.SetCollection(zizoCollection);
                control.OnClick += z =>
                {
                    ItemTapped(z);
                    SetPipPosition(control.transform as RectTransform);
                };
            }
            return control;
        }

        private void ItemTapped(string zizo)
        {
            if (!string.IsNullOrEmpty(currentZizo) && currentZizo.Equals(zizo))
            {
                currentZizo = null;
                HideSubGroup();
                return;
            }
            
            currentZizo = zizo;
            // The downloaded-only setting is passed straight through to the query.
            var showOnlyDownloaded = SettingsManager.Instance.GetBooleanSetting("settings_settings_show_only_downloaded_books");

            ReloadSubCatalog(CatalogManager.Instance.GetCatalogItemsForZizo(zizo, showOnlyDownloaded));

            if (zizoLabel != null)
            {
                zizoLabel.text = LanguageManager.Instance.GetLocalisedString(zizo);
            }
            
            // Logs the key along with its text localized under the fixed nl_be locale, so the
            // logged name does not depend on the user's language.
            PenguinAnalytics.Custom("catalogue_select_zizo", new Dictionary<string, object>
            {
                {"zizo", zizo},
                {"name", LanguageManager.Instance.GetLocalisedString(zizo, new Locale("nl_be"))}
            });
        }

        protected override BaseCatalogControl<string> GetPrefab(string catalogItem)
        {
            return controlPrefab;
        }
    }
}
