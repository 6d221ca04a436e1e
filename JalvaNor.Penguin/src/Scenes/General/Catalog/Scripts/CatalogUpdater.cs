/*
 * Reloads the catalog through CatalogManager, and when the load callback runs, refreshes the
 * catalog items whatever exception value the callback receives.
 */
using JalvaNor.Penguin.Managers;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
    public class CatalogUpdater : MonoBehaviour
    {
        public void UpdateCatalog()
        {
            CatalogManager.Instance.LoadCatalog(exception =>
            {
                CatalogManager.Instance.UpdateCatalogItems();
            });
        }
    }
}
