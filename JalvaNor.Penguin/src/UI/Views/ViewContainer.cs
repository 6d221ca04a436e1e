using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Views
{
    [CreateAssetMenu()]
    public class ViewContainer : ScriptableObject
    {
        public List<View> Prefabs;

        /// <summary>
        /// Public fields declared on the subclass are searched first, then the Prefabs list; the
        /// first match wins.
        /// </summary>
        public virtual T GetPrefab<T>() where T : View
        {
            // Check if any defined fields contain a view of type T
            foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                T view = field.GetValue(this) as T;
                if (view != null)
                {
                    return view;
                }
            }

            // Check in prefabs list
            foreach (var view in Prefabs)
            {
                T tView = view as T;
                if (tView != null)
                {
                    return tView;
                }
            }

            throw new MissingReferenceException("Prefab not found for type " + typeof(T));
        }

        public virtual View GetPrefab(Type type)
        {
            // Check if any defined fields contain a view
            foreach (var field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                View view = field.GetValue(this) as View;
                if (view != null && view.GetType() == type)
                {
                    return view;
                }
            }

            // Check in prefabs list
            foreach (var view in Prefabs)
            {
                // Needs the exact type, so subclasses do not match, unlike the cast in the generic
                // version.
                if (view != null && view.GetType() == type)
                {
                    return view;
                }
            }

            throw new MissingReferenceException("Prefab not found for type " + type);
        }
    }
}
