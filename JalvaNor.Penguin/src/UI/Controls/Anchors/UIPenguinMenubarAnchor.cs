using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Anchors
{
    /// <summary>
    /// Sets which menubar parts are visible on the spawned instance.
    /// </summary>
    [ExecuteInEditMode]
    public class UIPenguinMenubarAnchor : UIAnchor
    {
        [SerializeField] private bool showMenuButton = true;
        [SerializeField] private bool showScanButton = true;
        [SerializeField] private bool showQuitButton = true;
        [SerializeField] private bool showLogo = true;
        /// <summary>
        /// spawnOnMobile is only serialized here; the visibility flags are what this method passes
        /// on.
        /// </summary>
        [SerializeField] private bool spawnOnMobile;

        [ContextMenu("Refresh")]
        public override void SpawnPrefab()
        {
            base.SpawnPrefab();

            var cast = GetPrefabObject<PenguinMenubar>();

            cast.IsMenuButtonVisible = showMenuButton;
            cast.IsScanButtonVisible = showScanButton;
            cast.IsLogoVisible = showLogo;
            cast.IsQuitButtonVisible = showQuitButton;
        }
    }
}
