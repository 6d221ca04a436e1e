/*
 * Places items in a single row or column centred in the zone, in the order given and in one of
 * four directions. It divides the zone's length along that axis among the items, fits the cell to
 * the first item's aspect ratio, caps it at a fraction of the game height, and spaces the cell
 * centres evenly. Across the other axis, items sit on the zone's centre line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components.Layouts
{
    public class CMLinearLayout : CMLayout
    {
        public enum LinearDirection { Right, Left, Down, Up }

        public LinearDirection Direction;
        public bool Center = true;

        public bool FitImages = true;

        /// <summary>
        /// MaxRelativeSize and RelativeSpacing are multiplied by LayoutHelper.GetGameHeight() to
        /// give world sizes.
        /// </summary>
        public float MaxRelativeSize = 1;

        public bool Rescale;
        public float RelativeSpacing;

        public override void Layout(CMZone zone, IList<GameObject> items)
        {
            var spacing = LayoutHelper.GetGameHeight() * RelativeSpacing;
            var maxSize = LayoutHelper.GetGameHeight() * MaxRelativeSize;

            var elementSize = GetElementSize(zone, Direction, items.Count);
            if (FitImages)
            {
                var mesh = items[0].GetComponent<Renderer>();
                var meshWidthHeightRatio = mesh.bounds.size.x / mesh.bounds.size.y;
                // The cell shrinks on one side to match the first item's width-to-height ratio.
                var elementWidthHeightRatio = elementSize.x / elementSize.y;
                if (meshWidthHeightRatio > elementWidthHeightRatio)
                {
                    elementSize.y = elementSize.x / meshWidthHeightRatio;
                }
                else
                {
                    elementSize.x = elementSize.y * meshWidthHeightRatio;
                }
            }

            // Each cap keeps the first item's aspect, so clamping the width can shrink the height
            // and vice versa.
            if (elementSize.x > maxSize)
            {
                var mesh = items[0].GetComponent<Renderer>();
                var meshWidthHeightRatio = mesh.bounds.size.x / mesh.bounds.size.y;
                elementSize.x = maxSize;
                elementSize.y = elementSize.x / meshWidthHeightRatio;
            }

            if (elementSize.y > maxSize)
            {
                var mesh = items[0].GetComponent<Renderer>();
                var meshWidthHeightRatio = mesh.bounds.size.x / mesh.bounds.size.y;
                elementSize.y = maxSize;
                elementSize.x = elementSize.y * meshWidthHeightRatio;
            }

            // Length of the whole row or column including gaps; the cross size is a single cell.
            Vector2 layoutSize = default;
            switch (Direction)
            {
                case LinearDirection.Right:
                case LinearDirection.Left:
                    layoutSize = new Vector2(items.Count * elementSize.x + (items.Count - 1) * spacing, elementSize.y);
                    break;
                case LinearDirection.Down:
                case LinearDirection.Up:
                    layoutSize = new Vector2(elementSize.x, items.Count * elementSize.y + (items.Count - 1) * spacing);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                switch (Direction)
                {
                    case LinearDirection.Right:
                        // Right starts at the left end and steps rightwards by one cell plus
                        // spacing: with 3 cells of 3 and spacing 0.5, the row is 10 long and the
                        // centres fall at -3.5, 0 and 3.5.
                        item.transform.localPosition = new Vector3(-(layoutSize.x / 2) + (elementSize.x / 2) + (i * elementSize.x) + (spacing * i), 0, 0);
                        break;
                    case LinearDirection.Left:
                        item.transform.localPosition = new Vector3((layoutSize.x / 2) - (elementSize.x / 2) - (i * elementSize.x) - (spacing * i), 0, 0);
                        break;
                    case LinearDirection.Down:
                        // Down starts at the top and Up at the bottom, stepping the same way along
                        // y; Left mirrors Right from the right end.
                        item.transform.localPosition = new Vector3(0, (layoutSize.y / 2) - (elementSize.y / 2) - (i * elementSize.y) - (spacing * i), 0);
                        break;
                    case LinearDirection.Up:
                        item.transform.localPosition = new Vector3(0, -(layoutSize.y / 2) + (elementSize.y / 2) + (i * elementSize.y) + (spacing * i), 0);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (Rescale)
                {
                    // Uniform scale from LayoutHelper for this item's renderer and the cell size.
                    var mesh = items[i].GetComponent<Renderer>();
                    var scale = LayoutHelper.GetImageFitSizeLetterBox(mesh, elementSize);
                    mesh.transform.localScale = Vector3.one * scale;
                }

            }
        }

        /// <summary>
        /// Splits the zone's length along the direction among itemCount cells after removing
        /// itemCount - 1 gaps, keeping the full cross size: width 10, 3 items and spacing 0.5 give
        /// cells 3 wide and as tall as the zone.
        /// </summary>
        private Vector2 GetElementSize(CMZone zone, LinearDirection direction, int itemCount)
        {
            var spacing = LayoutHelper.GetGameHeight() * RelativeSpacing;
            switch (direction)
            {
                case LinearDirection.Right:
                case LinearDirection.Left:
                    return new Vector2((zone.Width - ((itemCount - 1) * spacing)) / itemCount, zone.Height);
                case LinearDirection.Down:
                case LinearDirection.Up:
                    return new Vector2(zone.Width, (zone.Height - ((itemCount - 1) * spacing)) / itemCount);
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }
    }
}
