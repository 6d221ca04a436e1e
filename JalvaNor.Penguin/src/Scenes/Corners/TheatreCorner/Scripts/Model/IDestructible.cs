namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner.Scripts.Model
{
    /// <summary>
    /// An element that can be asked to destroy itself.
    /// </summary>
    public interface IDestructible
    {
        /// <summary>
        /// A request rather than a direct destroy call, so the implementer decides how to remove
        /// itself.
        /// </summary>
        void OnDestroyRequest();
    }
}
