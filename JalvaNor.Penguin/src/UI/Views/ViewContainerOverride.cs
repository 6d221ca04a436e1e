using System;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Views
{
    /// <summary>
    /// Looks in its own fields first and falls back to baseContainer when nothing is found.
    /// </summary>
    [CreateAssetMenu()]
    public class ViewContainerOverride : ViewContainer
    {
        [SerializeField] ViewContainer baseContainer;

        public override View GetPrefab(Type type)
        {
            try
            {
                return base.GetPrefab(type);
            }
            catch (MissingReferenceException)
            {
                // Throws a NullReferenceException if baseContainer is unset.
                return baseContainer.GetPrefab(type);
            }
        }

        public override T GetPrefab<T>()
        {
            try
            {
                return base.GetPrefab<T>();
            }
            catch (MissingReferenceException)
            {
                return baseContainer.GetPrefab<T>();
            }
        }
    }
}
