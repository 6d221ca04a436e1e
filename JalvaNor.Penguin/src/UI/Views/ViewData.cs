/*
 * Data handed to a view when it is initialized or reactivated. It holds an untyped Hashtable of
 * metadata plus the asset bundle settings that AssetBundleView reads.
 */
using System.Collections;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Views
{
    public class ViewData
    {
        public Hashtable Metadata { get; } = new Hashtable();

        public T GetMeta<T>(object key, T fallback = default)
        {
            // A missing key returns fallback. A stored value that is not a T throws
            // InvalidCastException.
            if (Metadata.ContainsKey(key))
                return (T)Metadata[key];

            return fallback;
        }

        public void SetMeta(object key, object value)
        {
            // Removing first makes SetMeta overwrite an existing key instead of throwing on a
            // duplicate Add.
            if (Metadata.ContainsKey(key))
            {
                Metadata.Remove(key);
            }
            Metadata.Add(key, value);
        }

        public bool UnloadAssetBundleWhenClosed { get; set; }

        public AssetBundle AssetBundle { get; set; }
        public string AssetBundleUri { get; set; }
    }
}
