using JalvaNor.Platypus.Localisation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Startup.NotificationsView
{
    /// <summary>
    /// ICardActivation
    /// </summary>
    public interface ICardActivation
    {
        /// <summary>
        /// Sets the active.
        /// </summary>
        /// <param name="active">if set to <c>true</c> [active].</param>
        void SetActive(bool active);
    }
}
