/*
 * Adds a ForEach extension that runs an action on each item of any IEnumerable in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.Source.Util
{
    public static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> ie, Action<T> action)
        {
            foreach (var i in ie)
            {
                action(i);
            }
        }
    }
}
