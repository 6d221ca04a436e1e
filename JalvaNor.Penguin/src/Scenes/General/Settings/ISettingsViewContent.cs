using JalvaNor.Penguin.Scenes.General.SettingsComponents;

namespace JalvaNor.Penguin.Scenes.General.Settings
{
    /// <summary>
    /// Interface implemented to show a Settings Screen in the Settings Container.
    /// </summary>
    public interface ISettingsViewContent
    {
        /// <summary>
        /// Load the specified prefab to in settings container
        /// </summary> 
        void Load(SettingsComponentsBase mainPrefab);
    }
}
