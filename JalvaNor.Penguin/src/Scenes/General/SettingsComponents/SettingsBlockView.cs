/*
 * Holds a settings block's toggle anchor, set in the Inspector, and exposes it read-only so other
 * code can reach that toggle.
 */
using JalvaNor.Penguin.UI.Controls.Anchors;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public class SettingsBlockView : MonoBehaviour
    {
        [SerializeField] 
        private UIPenguinToggleAnchor toggleAnchor;
        
        public UIPenguinToggleAnchor ToggleAnchor
        {
            get => toggleAnchor;
        }
    }
}
