/*
 * Scatters items at random positions inside the zone, retrying placements that overlap earlier
 * ones. Items are placed one by one from a queue against a growing list of placed rectangles, and
 * all of them share one failure budget. If the budget runs out, it either halves every item's
 * scale and starts over, or scatters the items ignoring overlap and throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components.Layouts
{
    public class CMRandomLayout : CMLayout
    {
        /// <summary>
        /// Counts colliding placements across the whole layout, not per item.
        /// </summary>
        public int MaxFailures = 50;
        public bool AllowOverlap = false;
        public bool RandomiseRotation = false;

        public bool Rescale;

        public override void Layout(CMZone zone, IList<GameObject> items)
        {
            var queue = new Queue<GameObject>(items.Count);
            var layoutedRects = new List<Rect>(items.Count);
            foreach (var item in items)
            {
                queue.Enqueue(item);
            }

            var failures = 0;
            while (queue.Count > 0 && failures < MaxFailures)
            {
                var current = queue.Dequeue();
                // This first rect only gives the size that PositionRandomly needs to keep the item
                // inside the zone.
                var currentRect = GetRect(current);
                var isColliding = false;
                do
                {
                    PositionRandomly(zone, current.transform, currentRect);
                    if (RandomiseRotation)
                    {
                        current.transform.localEulerAngles = Vector3.forward * UnityEngine.Random.Range(0f, 360f);
                    }
                    // Recomputed after moving and rotating, since renderer bounds grow when the
                    // item turns.
                    currentRect = GetRect(current);
                    isColliding = IsColliding(currentRect, layoutedRects);
                    // Collisions count toward MaxFailures even when AllowOverlap ends the retry
                    // loop after one try.
                    if (isColliding)
                        failures++;
                } while (!AllowOverlap && isColliding && failures < MaxFailures);


                // Added even if the last try still collided, once the budget is spent.
                layoutedRects.Add(currentRect);
            }

            if (failures >= MaxFailures)
            {
                if (Rescale)
                {
                    foreach (var item in items)
                    {
                        item.transform.localScale = item.transform.localScale * .5f;
                    }
                    // The recursive call restarts the failure count at zero with the halved
                    // scales.
                    Layout(zone, items);
                }
                else
                {
                    foreach (var item in items)
                    {
                        PositionRandomly(zone, item.transform, GetRect(item));
                    }
                    throw new Exception("Images do not fit the zone");
                }
            }
        }

        private static void PositionRandomly(CMZone zone, Transform current, Rect currentRect)
        {
            // Keeps the rect inside the zone: a zone width of 10 and a rect width of 2 give x
            // between -4 and 4.
            current.localPosition = new Vector2(UnityEngine.Random.Range((-zone.Width + currentRect.width) / 2, (zone.Width - currentRect.width) / 2), UnityEngine.Random.Range((-zone.Height + currentRect.height) / 2, (zone.Height - currentRect.height) / 2));
        }

        private static bool IsColliding(Rect rect, IEnumerable<Rect> otherRects)
        {
            foreach (var other in otherRects)
            {
                if (other.Overlaps(rect))
                    return true;
            }

            return false;
        }

        private static Rect GetRect(GameObject item)
        {
            var meshRenderer = item.GetComponent<Renderer>();
            if (meshRenderer != null)
            {
                var spriteRect = new Rect(item.transform.position, meshRenderer.bounds.size);
                // Re-centres the rect on the item's world position, which had been its corner.
                spriteRect.center = spriteRect.min;
                return spriteRect;
            }

            var collider = item.GetComponent<Collider2D>();
            return new Rect((Vector2)item.transform.position + collider.offset, collider.bounds.size);
        }
    }
}
