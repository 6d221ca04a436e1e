/*
 * Places up to Rows × Columns items on a grid centred in the zone. One cell size is computed from
 * the zone, the spacing and the first item's aspect ratio, then capped at a fraction of the game
 * height. Each item goes to its cell centre, whose row and column depend on the start corner and
 * fill axis. Optionally each item is rescaled to fit its cell.
 */
using System;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using UnityEngine;
using Axis = JalvaNor.Penguin.Scenes.Games.Components.Layouts.CMGridLayout.Axis;

namespace JalvaNor.Penguin.Scenes.Games.Components.Layouts
{
    public class CMGridLayout : CMLayout
    {
        public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }

        public enum Axis { Horizontal, Vertical }

        /// <summary>
        /// Rows * Columns is the capacity; more items than that throws in Layout.
        /// </summary>
        public int Rows = 2;
        public int Columns = 2;

        public Corner StartCorner;
        public Axis StartAxis;

        /// <summary>
        /// MaxRelativeSize and RelativeSpacing are fractions, multiplied by
        /// LayoutHelper.GetGameHeight() to get world sizes.
        /// </summary>
        public float MaxRelativeSize = 1;

        public bool FitImages = true;

        public bool Rescale;
        public float RelativeSpacing;

        public override void Layout(CMZone zone, System.Collections.Generic.IList<GameObject> items)
        {
            // An empty list passes this check and leaves the layout with nothing to arrange, since
            // FitImages and the size cap read items[0].
            if (items.Count > Rows * Columns)
                throw new ApplicationException("Trying to fit " + items.Count + " items in zone '" + zone.name + "' with " + Rows * Columns + " available spaces.");

            if (items.Count == 0)
                return;

            var spacing = LayoutHelper.GetGameHeight() * RelativeSpacing;
            var maxSize = LayoutHelper.GetGameHeight() * MaxRelativeSize;

            // Zone space minus the gaps, split evenly: a 10 × 6 zone, a 2 × 2 grid and spacing 1
            // give cells of 4.5 × 2.5.
            var elementSize = new Vector2((zone.Width - (spacing * (Columns - 1))) / Columns, (zone.Height - (spacing * (Rows - 1))) / Rows);
            if (FitImages)
            {
                var mesh = items[0].GetComponent<Renderer>();
                var meshWidthHeightRatio = mesh.bounds.size.x / mesh.bounds.size.y;
                var elementWidthHeightRatio = elementSize.x / elementSize.y;
                // Shrinks one side so the cell matches the first item's aspect: a square item in a
                // 4.5 × 2.5 cell gives 2.5 × 2.5.
                if (meshWidthHeightRatio > elementWidthHeightRatio)
                {
                    elementSize.y = elementSize.x / meshWidthHeightRatio;
                }
                else
                {
                    elementSize.x = elementSize.y * meshWidthHeightRatio;
                }
            }

            // Each cap keeps the first item's aspect: clamping the width recomputes the height,
            // and the height check then clamps again if needed.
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

            // Total extent of the cell block including gaps; 2 cells of 2.5 with spacing 1 give 6.
            var layoutSize = new Vector2((Columns * elementSize.x) + ((Columns - 1) * spacing), (Rows * elementSize.y) + ((Rows - 1) * spacing));

            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];

                var row = 0;
                var column = 0;
                GetRowColumnFromIndex(i, ref row, ref column);

                float x, y;

                if (FitImages)
                {
                    // Centres the block in the zone: with a block width of 6 and cells of 2.5,
                    // column 0 sits at x = -1.75 and column 1 at 1.75.
                    x = -(layoutSize.x / 2) + (elementSize.x / 2) + (column * elementSize.x) + (spacing * column);
                    y = (layoutSize.y / 2) - (elementSize.y / 2) - (row * elementSize.y) - (spacing * row);
                }
                else
                {
                    // Here the zone is split into equal cells with no spacing: width 10 over 2
                    // columns puts the centres at x = -2.5 and 2.5.
                    x = -(zone.Width / 2) + (zone.Width / (2 * Columns)) + (column * (zone.Width / Columns));
                    y = (zone.Height / 2) - (zone.Height / (2 * Rows)) - (row * (zone.Height / Rows));
                }
                item.transform.localPosition = new Vector3(x, y, 0);

                if (Rescale)
                {
                    var mesh = items[i].GetComponent<Renderer>();
                    // Uniform scale from LayoutHelper for the item's renderer and the cell size,
                    // applied to the item's own transform.
                    var scale = LayoutHelper.GetImageFitSizeLetterBox(mesh, elementSize);
                    mesh.transform.localScale = Vector3.one * scale;
                }
            }
        }

        /// <summary>
        /// Horizontal fills a row before moving to the next, and Vertical fills a column first; the
        /// corner mirrors the row, the column or both. With 2 rows and 3 columns, index 4 gives row
        /// 1, column 1 for Horizontal from the upper right, and row 1, column 2 for Vertical from
        /// the lower left.
        /// </summary>
        private void GetRowColumnFromIndex(int index, ref int row, ref int column)
        {
            if (StartAxis == Axis.Horizontal)
            {
                switch (StartCorner)
                {
                    case Corner.UpperLeft:
                        row = index / Columns;
                        column = index % Columns;
                        break;
                    case Corner.UpperRight:
                        row = index / Columns;
                        column = Columns - 1 - (index % Columns);
                        break;
                    case Corner.LowerLeft:
                        row = Rows - 1 - (index / Columns);
                        column = index % Columns;
                        break;
                    case Corner.LowerRight:
                        row = Rows - 1 - (index / Columns);
                        column = Columns - 1 - (index % Columns);
                        break;
                    default:
                        // Only reached for enum values outside the declared members.
                        throw new NotImplementedException();
                }
            }
            else if (StartAxis == Axis.Vertical)
            {
                switch (StartCorner)
                {
                    case Corner.UpperLeft:
                        row = index % Rows;
                        column = index / Rows;
                        break;
                    case Corner.UpperRight:
                        row = index % Rows;
                        column = Columns - 1 - (index / Rows);
                        break;
                    case Corner.LowerLeft:
                        row = Rows - 1 - (index % Rows);
                        column = (index / Rows);
                        break;
                    case Corner.LowerRight:
                        row = Rows - 1 - (index % Rows);
                        column = Columns - 1 - (index / Rows);
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                throw new NotImplementedException();
            }
        }
    }
}
