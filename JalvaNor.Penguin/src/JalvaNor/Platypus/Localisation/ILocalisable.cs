namespace JalvaNor.Platypus.Localisation
{
    /// <summary>
    /// An element that reacts to localisation changes.
    /// </summary>
    public interface ILocalisable
    {
        /// <summary>
        /// Subscribe and Unsubscribe are a pair. OnLocalisationChange is the callback for a
        /// language change.
        /// </summary>
        void Subscribe();
        void Unsubscribe();
        void OnLocalisationChange();
    }
}
