/*
 * Abstract ScriptableObject base with no members, for subclasses to extend.
 */
using JalvaNor.Penguin.Scenes.Games.Helpers;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games
{
    public abstract class GameExtraAssetCollection : ScriptableObject
    {
    }
}
