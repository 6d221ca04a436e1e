/*
 * Shuffles the items with the Shuffle extension; when Seeded is set it passes a System.Random
 * built from Seed, so the random sequence repeats between runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components.Sorts
{
    public class CMRandomSort : CMSort
    {
        public bool Seeded = false;
        public int Seed = 0;

        public override void Sort(IList<GameObject> items)
        {
            if (Seeded)
                items.Shuffle(new System.Random(Seed));
            else
                items.Shuffle();
        }
    }
}
