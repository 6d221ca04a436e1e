/*
 * Base for behaviours bound to one BackFlipView at construction, with subclasses implementing
 * Setup and Cleanup.
 */
namespace JalvaNor.Penguin.Scenes.General.BackFlip
{
	public abstract class BackFlipBehaviourBase
	{
		protected BackFlipView View { get; }

		protected BackFlipBehaviourBase(BackFlipView view)
		{
			this.View = view;
		}

		public abstract void Setup();

		public abstract void Cleanup();
	}
}
