/*
 * Internal subclass that adds nothing to the vertical scroll behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts
{
    internal class InfiniteVerticalScrollImpl : InfiniteVerticalScroll
    {
    }
}
