/*
 * Stores arbitrary values on a GameObject under string keys, backed by a non-generic Hashtable.
 */
using System.Collections;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public class CMData : CMComponent
    {
        private readonly Hashtable data = new Hashtable();
        
        protected override void RequireComponentCheck()
        {
            
        }

        /// <summary>
        /// Inserts or overwrites, then returns this so calls can be chained, e.g. SetData("a",
        /// 1).SetData("b", 2).
        /// </summary>
        public CMData SetData(string key, object value)
        {
            if (data.ContainsKey(key))
            {
                data[key] = value;
            }
            else
            {
                data.Add(key, value);
            }

            return this;
        }

        public object GetData(string key)
        {
            // The Hashtable indexer yields null for a missing key rather than throwing.
            return data[key];
        }
        
        public T GetData<T>(string key)
        {
            return (T) data[key];
        }
        
        public object GetData(string key, object defaultValue)
        {
            // The default is used both when the key is missing and when null was stored under it.
            return data[key] ?? defaultValue;
        }
        
        public T GetData<T>(string key, T defaultValue)
        {
            return (T) (data[key] ?? defaultValue);
        }

        public bool HasData(string key)
        {
            return data.ContainsKey(key);
        }
    }
}
