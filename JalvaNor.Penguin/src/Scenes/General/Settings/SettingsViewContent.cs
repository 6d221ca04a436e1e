using System;
using JalvaNor.Penguin.Scenes.General.SettingsComponents;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Settings
{
    /// <summary>
    ///     A component that contains the main settings menu with all categories of the desktop version.
    /// </summary>
    public class SettingsViewContent : MonoBehaviour, ISettingsViewContent
    {
        #region Properties

        [Header("Controls")]
        [SerializeField] private RectTransform overviewContainer;
        [SerializeField] private RectTransform contentContainer;

        private SettingsComponentsMain main;

        #endregion

        #region ISettingsViewContent implementions

        /// <summary>
        ///     A fresh instance of the settings view has been loaded. This method gets called
        ///     automatically by the owning view when loading is completed.
        /// </summary>
        /// <param name="mainPrefab">A reference to the main components prefab of all categories.</param>
        void ISettingsViewContent.Load(SettingsComponentsBase mainPrefab)
        {
            // Created under the overview container without keeping world position, so it takes the
            // container's layout.
            var instance = Instantiate(mainPrefab, overviewContainer, false);
            main = instance.GetComponent<SettingsComponentsMain>();

            // Show the main menu
            main.Show();

            // Subscribed before the default category is set, so that the default selection reaches
            // this callback and fills the content pane at load.
            main.OnCategoryActivated += OnCategoryActivatedCallback;
            // The desktop layout shows the overview and the content side by side, so the category
            // arrows are hidden.
            main.SetArrowEnabled(false);
            main.SetDefaultCategory(SettingsCategory.Status);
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
            // Destroy previous content view
            contentContainer.DestroyAllChildren();

            // Thrown only after the old content has been destroyed, so a category without a view
            // leaves the content pane empty.
            if (component == null)
            {
                throw new Exception("This settings menu doesn't have a view attached.");
            }

            // Create new component
            var instance = Instantiate(component, contentContainer, false);
            // The previous content was destroyed above, so the content container only ever holds
            // the current category.
            instance.Show();

            // Set new highlight
            main.SetSelectedCategory(category);

            // Analytics
            PenguinAnalytics.Custom("select_settings_category",
                new System.Collections.Generic.Dictionary<string, object> {{"type", category.ToString()}});
        }

        #endregion
    }
}
