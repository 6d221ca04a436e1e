/*
 * Serializable entry pairing a key with a color and an icon. It is set in the inspector or through
 * the constructor and read through read-only properties.
 */
using System;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Zizo
{
    [Serializable]
    public class ZizoData
    {
        [SerializeField]
        private string key;

        [SerializeField]
        private Color color;

        [SerializeField]
        private Sprite icon;

        public ZizoData(string key, Sprite icon, Color color)
        {
            this.key = key;
            this.icon = icon;
            this.color = color;
        }
        
        public string Key => key;

        public Color Color => color;

        public Sprite Icon => icon;
    }
}
