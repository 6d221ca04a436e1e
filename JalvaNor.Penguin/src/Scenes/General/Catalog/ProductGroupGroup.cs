/*
 * Lists product groups as tiles and opens a sub-catalog for the one tapped. Each created tile's
 * OnSelect is wired to ItemTapped and to SetPipPosition on that tile. ItemTapped toggles: tapping
 * the open group again clears currentId and calls HideSubGroup. Tapping another group loads that
 * group's catalog items into the sub-catalog and logs an analytics event.
 */
using System.Collections.Generic;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Scenes.General.Catalog.Scripts;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    public class ProductGroupGroup : SubCatalogGroup<WapitiProductGroup>
    {
        [SerializeField]
        private ProductGroupControl productGroupPrefab;

        /// <summary>
        /// Id of the group whose sub-catalog is open, or null when none is open.
        /// </summary>
        private string currentId;
        
        protected override BaseCatalogControl<WapitiProductGroup> GetControl(WapitiProductGroup catalogItem)
        {
            // The cast yields null for a prefab without a ProductGroupControl, and such a control
            // is returned without a handler.
            var control = base.GetControl(catalogItem) as ProductGroupControl;
            if (control != null)
            {
                control.OnSelect += productGroup =>
                {
                    ItemTapped(productGroup);
                    SetPipPosition(control.transform as RectTransform);
                };
            }
            return control;
        }

        public void ItemTapped(WapitiProductGroup productGroup)
        {
            if (!string.IsNullOrEmpty(currentId) && currentId.Equals(productGroup.Id))
            {
                currentId = null;
                HideSubGroup();
                return;
            }
            currentId = productGroup.Id;

            // The downloaded-only setting is passed inverted as the last argument of the catalog
            // query.
            var showOnlyDownloaded = SettingsManager.Instance.GetBooleanSetting("settings_settings_show_only_downloaded_books");
                
            ReloadSubCatalog(CatalogManager.Instance.GetCatalogItemsForGroup(productGroup.Key, true, true, !showOnlyDownloaded));
            
            PenguinAnalytics.Custom("catalogue_select_character", new Dictionary<string, object>
            {
                {"type", productGroup.Type},
                {"title", productGroup.Title},
                {"key", productGroup.Key},
                {"color", productGroup.GetMetaProperty("color")},
            });
        }
        protected override BaseCatalogControl<WapitiProductGroup> GetPrefab(WapitiProductGroup catalogItem)
        {
            return productGroupPrefab;
        }

        protected override List<WapitiProductGroup> Items { get; set; } = new List<WapitiProductGroup>();
    }
}
