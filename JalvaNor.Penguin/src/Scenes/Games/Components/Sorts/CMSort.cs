/*
 * Base for strategies that reorder a given list of game objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components.Sorts
{
    public abstract class CMSort
    {
        public abstract void Sort(IList<GameObject> items);
    }
}
