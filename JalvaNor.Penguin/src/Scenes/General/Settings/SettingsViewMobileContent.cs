using JalvaNor.Penguin.Scenes.General.SettingsComponents;
using JalvaNor.Penguin.UI.Animation;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Settings
{
    /// <summary>
    ///     A component that contains the main settings menu with all categories of the mobile version.
    /// </summary>
    public class SettingsViewMobileContent : MonoBehaviour, ISettingsViewContent
    {
        #region Properties

        [Header("Controls")]
        [SerializeField] private UiItem overviewContainer;
        [SerializeField] private UiItem contentContainer;

        private SettingsComponentsMain main;
        private SettingsComponentsBase currentContent;

        #endregion
        #region Mono callbacks

        /// <summary>
        ///     Called when instance is created.
        /// </summary>
        private void Awake()
        {
            // The content pane starts hidden without animation, so the first frame shows only the
            // overview.
            contentContainer.SetInstantVisibility(false);
        }

        #endregion

        #region ISettingsViewContent implementions

        /// <summary>
        ///     A fresh instance of the settings view has been loaded. This method gets called
        ///     automatically by the owning view when loading is completed.
        /// </summary>
        /// <param name="mainPrefab">A reference to the main components prefab of all categories.</param>
        void ISettingsViewContent.Load(SettingsComponentsBase mainPrefab)
        {
            // The overview and the content share one screen area on mobile, and only one of them
            // is visible at a time.
            var instance = Instantiate(mainPrefab, overviewContainer.transform, false);
            main = instance.GetComponent<SettingsComponentsMain>();

            // Show the main menu
            main.Show();

            main.OnCategoryActivated += OnCategoryActivatedCallback;
            // Arrows are shown because each category opens a separate full-screen page.
            main.SetArrowEnabled(true);
        }

        #endregion
        #region Private and protected methods

        /// <summary>
        ///     Called when a category has been activated.
        /// </summary>
        /// <param name="category">The category that is being activated.</param>
        /// <param name="component">The section component that is associated with this category.</param>
        private void OnCategoryActivatedCallback(SettingsCategory category, SettingsComponentsBase component)
        {
            // The previous content instance is destroyed, so the content container holds only the
            // active category page.
            if (currentContent != null)
                Destroy(currentContent.gameObject);
            var instance = Instantiate(component, contentContainer.transform, false);
            currentContent = instance;
            instance.Show();
            // The back action reverses the swap below, returning from the category page to the
            // overview.
            instance.AddBackButtonAction(() =>
            {
                contentContainer.SetVisibility(false);
                overviewContainer.SetVisibility(true);
            });

            // The overview is hidden before the content is shown, so the two pages never appear at
            // the same time.
            overviewContainer.SetVisibility(false);
            contentContainer.SetVisibility(true);
        }

        #endregion
    }
}
