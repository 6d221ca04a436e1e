/*
 * Enumerates settings categories with implicit ordinals 0 to 7, making Status the default value.
 */
using JalvaNor.Penguin.Scenes.General.Settings;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.SettingsComponents
{
    public enum SettingsCategory
    {
        Status,
        Messages,
        Settings,
        Content,
        Support,
        Accounts,
        QrTool,
        Subscriptions
    }
}
