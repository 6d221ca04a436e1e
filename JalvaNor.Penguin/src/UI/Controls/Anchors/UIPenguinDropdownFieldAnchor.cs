using System.Collections.Generic;
using JalvaNor.Penguin.UI.Controls.Styles;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Anchors
{
    /// <summary>
    /// Passes the options list and style from the inspector to the spawned dropdown.
    /// </summary>
    public class UIPenguinDropdownFieldAnchor : UIAnchor
    {
        [Header("Options")] [SerializeField] private List<TMP_Dropdown.OptionData> options;

        [Header("Style")] [SerializeField] private DropdownFieldStyle style;

        [ContextMenu("Refresh")]
        public override void SpawnPrefab()
        {
            base.SpawnPrefab();

            var cast = GetPrefabObject<PenguinDropdownField>();

            cast.SetOptions(options);
            cast.SetStyle(style);
        }

        /// <summary>
        /// Typed shortcut for callers who only need the dropdown.
        /// </summary>
        public PenguinDropdownField GetPrefabObject()
        {
            return GetPrefabObject<PenguinDropdownField>();
        }
    }
}
