/*
 * Asset holding the list of ZizoData entries. GetZizoData returns the first entry whose key equals
 * the given string, or null when none does.
 */
using System.Collections.Generic;
using JalvaNor.Penguin.Scenes.General.Catalog.Zizo;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog
{
    public class ZizoCollection : ScriptableObject
    {
        [SerializeField]
        private List<ZizoData> zizoData;

        public ZizoData GetZizoData(string zizo)
        {
            // Matching is exact and case-sensitive, using string.Equals on each key in list order.
            return zizoData.Find(data => data.Key.Equals(zizo));
        }
        
        /// <summary>
        /// Maps a category code to a fixed HTML color string and converts it with ColorUtility. Any
        /// code not listed keeps the initial default string.
        /// </summary>
        private Color GetZizoColor(string category)
        {
            var value = "#555555";
            
            switch (category)
            {
                case "n":
                    value = "#8ABD1E";
                    break;
                
                case "w":
                    value =  "#CABDB8";
                    break;
                        
                case "l":
                    value = "#00A2ED";
                    break;

                case "vt":
                    value = "#F9B300";
                    break;

                case "dl":
                    value = "#8B593C";
                    break;

                case "ml":
                    value = "#E40069";
                    break;

                case "gg":
                    value = "#E6301F";
                    break;

                case "f":
                    value = "#0BCBD6";
                    break;

                case "af":
                    value = "#F29000";
                    break;

                case "vaz":
                    value = "#782D88";
                    break;
            }

            // Falls back to white if the string cannot be parsed.
            if (!ColorUtility.TryParseHtmlString(value, out var color))
            {
                return Color.white;
            }

            return color;
        }
    }
}
