/*
 * Base for placement strategies; CMZone.Layout passes itself and its group's items to Layout.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components.Layouts
{
    public abstract class CMLayout
    {
        public abstract void Layout(CMZone zone, IList<GameObject> items);
    }
}
