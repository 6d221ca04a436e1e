using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Anchors
{
    /// <summary>
    /// Adds nothing to UIAnchor; the base spawns the prefab as is.
    /// </summary>
    public class UIPenguinImageButtonAnchor : UIAnchor
    {
    }
}
