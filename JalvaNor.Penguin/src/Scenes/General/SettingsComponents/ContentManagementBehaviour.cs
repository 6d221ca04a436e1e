/*
 * Base for ContentManagement panel states, entered with Setup, left with Cleanup.
 */
namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public abstract class ContentManagementBehaviour
    {
        public abstract void Setup();
        public abstract void Cleanup();
    }
}
