/*
 * Base for a CloudItem display state: Setup shows its containers, Cleanup hides them again.
 */
namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public abstract class CloudItemBehaviour
    {
        protected CloudItem View { get; }
        
        protected CloudItemBehaviour(CloudItem view)
        {
            View = view;
        }
    
        public abstract void Setup();
        public abstract void Cleanup();
    }
}
