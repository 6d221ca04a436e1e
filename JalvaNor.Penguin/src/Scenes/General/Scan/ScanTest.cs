/*
 * Starts catalog initialization as a coroutine on Awake and requests a catalog item update right
 * away, without waiting for it.
 */
using JalvaNor.Penguin.Managers;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Scan
{
    public class ScanTest : MonoBehaviour
    {
        private void Awake()
        {
            StartCoroutine(CatalogManager.Instance.Initialize());
            CatalogManager.Instance.UpdateCatalogItems();
        }
    }
}
