/*
 * Runs a matching game in which a grid of empty cells, labelled by a row of column header images
 * and a column of row header images, is filled by dragging each loose picture onto the cell whose
 * id matches it. MatrixData reads the assignment's image lists into header arrays and a field
 * matrix, and each round it draws distinct random columns and rows from them. Setup builds the
 * four groups and zones. StartRoundRoutine fills them, sizes and lays them out, records start
 * positions and animates them in, and CompleteRoundRoutine pops everything out and empties the
 * groups. PieceDropped and the hint routine share remainingItems, which PieceDropped uses to end
 * the round at zero and to switch the hint off at half the grid.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Components.Layouts;
using JalvaNor.Penguin.Scenes.Games.Components.Sorts;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using static JalvaNor.Penguin.Scenes.Games.Helpers.Animation;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;


namespace JalvaNor.Penguin.Scenes.Games
{
    /// <summary>
    /// The group and zone fields are set by Setup, so Setup must run before any round routine uses
    /// them.
    /// </summary>
    public class MatrixGame : BaseGame
    {
        /// <summary>
        /// Both a piece and its cell store their field image path under this key. A drop counts as
        /// correct only when the two strings are equal, so cells sharing one path accept each
        /// other's pieces.
        /// </summary>
        private const string PIECE_ID_KEY = "matrix.piece.id";
        /// <summary>
        /// Headers are capped at this fraction of a cell's smaller side. A cell 0.2 of game height
        /// on each side gives headers of at most 0.14.
        /// </summary>
        private const float HEADER_SCALE_PROPORTION = .7f;

        /// <summary>
        /// These are the columns and rows shown each round, read in ReadSettings. They must not
        /// exceed the counts in the assignment's data, because MatrixData.GetData keeps drawing
        /// until it has that many distinct indices.
        /// </summary>
        private int columnCount;
        private int rowCount;

        private CMGroup rowHeaderGroup;
        private CMZone rowHeaderZone;

        private CMGroup columnHeaderGroup;
        private CMZone columnHeaderZone;

        private CMGroup dropGroup;
        private CMZone dropZone;

        private CMGroup dragGroup;
        private CMZone dragZone;

        /// <summary>
        /// Drag items are added here in StartRoundRoutine and cleared at the end of each round.
        /// </summary>
        private readonly DragHelper dragHelper = new DragHelper();

        private MatrixData assignmentMatrix;

        /// <summary>
        /// This counts pieces not yet placed. It is set to the piece count at round start and
        /// lowered once per correct drop or hinted piece.
        /// </summary>
        private int remainingItems;

        public MatrixGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml) : base(view, scene, bundle, gameXml)
        {
            // The view's UI ray-cast blocking is switched off while a piece is dragged and back on
            // once the drag ends.
            dragHelper.OnDragStart += () => view.UIBlockRayCast(false);
            dragHelper.OnDragEnd +=  () => view.UIBlockRayCast(true);
        }

        public override void ShowHint()
        {
            base.ShowHint();

            StartCoroutine(ShowHintRoutine());
        }

        /// <summary>
        /// Picks a random cell whose collider is still enabled, meaning nothing has been placed
        /// there yet. It then finds a still-enabled piece with the same id and animates that piece
        /// onto the cell.
        /// </summary>
        private IEnumerator ShowHintRoutine()
        {
            StartHintPlaying();

            var target = dropGroup.Items.FindAll(t => t.GetComponent<Collider2D>().enabled).GetRandom();
            var id = target.GetComponent<CMData>().GetData<string>(PIECE_ID_KEY);
            // The hint moves a piece not yet placed whose id matches the chosen target.
            var draggable = dragGroup.Items.Find(d => d.GetComponent<CMDraggable>().enabled && d.GetComponent<CMData>().GetData<string>(PIECE_ID_KEY).Equals(id));

            yield return AnimationHelper.DoDefaultMove(draggable, target.transform.position)
                .OnComplete(() =>
                {
                    // Locks the piece and the cell the same way a correct drop does, so a later
                    // hint or drop cannot pick either again.
                    draggable.GetComponent<CMInteractable>().Interactable = false;
                    draggable.GetComponent<CMDraggable>().enabled = false;
                    target.GetComponent<Collider2D>().enabled = false;

                    remainingItems -= 1;
                })
                .WaitForCompletion();

            // Passes whether more than half the cells remain. With integer division a 3x3 grid
            // gives 9 / 2 = 4, so this is true while 5 or more remain.
            StopHintPlaying(remainingItems > columnCount * rowCount / 2);
        }

        protected override void ReadSettings(XmlElement settingsNode)
        {
            // Both counts default to 3 when the attribute is absent.
            columnCount = settingsNode.GetIntAttribute("columns", 3);
            rowCount = settingsNode.GetIntAttribute("rows", 3);
        }

        public override IEnumerator Setup()
        {
            // The grid's width is capped at 45% of game width or 80% of game height, whichever is
            // smaller.
            var maxDropPiecesSize = Mathf.Min(LayoutHelper.GetGameWidth() * .45f, LayoutHelper.GetGameHeight() * .8f);
            
            // Each cell is maxDropPiecesSize / columnCount on a side, so graphWidth holds the
            // grid's total height, and graphHeight and graphGridSize both equal one cell. Example:
            // a 20 by 10 game with 4 columns and 2 rows gives min(9, 8) = 8, cells of 2, and a
            // grid 8 wide and 4 tall.
            var graphWidth = maxDropPiecesSize / columnCount * rowCount;
            var graphHeight = maxDropPiecesSize / columnCount;
            var graphGridSize = graphWidth / rowCount;

            var dropGridHolder = GetGameObject("drop grid");
            dropGridHolder.transform.position = LayoutHelper.GetRelativePosition(HorizontalAnchor.Left, VerticalAnchor.CenterBottom, 0, .06f);
            // Moves the grid centre right by one cell for the row headers, plus half the grid
            // width and a 1% margin. It also moves it down half a cell to leave room for the
            // column headers above.
            dropGridHolder.transform.position += Vector3.right * (graphHeight + maxDropPiecesSize / 2 + (LayoutHelper.GetGameWidth() * .01f)) + Vector3.down * graphGridSize / 2;

            dropGroup = dropGridHolder.AddComponent<CMGroup>();
            dropZone = LayoutHelper.AddZone(dropGridHolder);
            dropZone.Width = maxDropPiecesSize;
            dropZone.Height = graphWidth;
            dropZone.LayoutBehaviour = new CMGridLayout { Columns = columnCount, Rows = rowCount, RelativeSpacing = .02f, FitImages = false, Rescale = true, StartAxis = CMGridLayout.Axis.Vertical, StartCorner = CMGridLayout.Corner.UpperLeft};

            var columnHeaderGridHold = GetGameObject("column header");
            // Puts the header row's centre half the grid height plus half a cell above the grid
            // centre, so it sits right on the grid's top edge.
            columnHeaderGridHold.transform.position = dropGridHolder.transform.position + Vector3.up * (graphGridSize + graphWidth) / 2;

            columnHeaderGroup = columnHeaderGridHold.AddComponent<CMGroup>();
            columnHeaderZone = LayoutHelper.AddZone(columnHeaderGridHold);
            columnHeaderZone.Width = maxDropPiecesSize;
            columnHeaderZone.Height = graphGridSize;
            columnHeaderZone.LayoutBehaviour = new CMGridLayout { Columns = columnCount, Rows = 1, StartAxis = CMGridLayout.Axis.Horizontal, StartCorner = CMGridLayout.Corner.UpperLeft, FitImages = false, RelativeSpacing = .05f, Rescale = true };

            var rowHeaderGridHold = GetGameObject("row header");
            // Puts the header column's centre half a cell to the left of the grid's left edge.
            rowHeaderGridHold.transform.position = dropGridHolder.transform.position + Vector3.left * (graphHeight + maxDropPiecesSize) / 2;

            rowHeaderGroup = rowHeaderGridHold.AddComponent<CMGroup>();
            rowHeaderZone = LayoutHelper.AddZone(rowHeaderGridHold);
            rowHeaderZone.Width = graphHeight;
            rowHeaderZone.Height = graphWidth;
            rowHeaderZone.LayoutBehaviour = new CMGridLayout { Columns = 1, Rows = rowCount, StartAxis = CMGridLayout.Axis.Vertical, StartCorner = CMGridLayout.Corner.UpperLeft, FitImages = false, RelativeSpacing = .05f, Rescale = true };

            var dragGridHolder = GetGameObject("drag items");
            dragGroup = dragGridHolder.AddComponent<CMGroup>();
            // The random sort shuffles the loose pieces when dragGroup.Sort runs each round.
            dragGroup.SortBehaviour = new CMRandomSort();
            dragZone = dragGridHolder.AddZone().SetFullHeight(0.05f);
            // The drag area gets the width left after the grid, the row header column and three 1%
            // margins.
            dragZone.Width = LayoutHelper.GetGameWidth() - dropZone.Width - rowHeaderZone.Width - LayoutHelper.GetGameWidth() * .01f * 3;
            // The area is anchored 1% in from the right edge, then shifted left by half its width.
            dragZone.transform.position = LayoutHelper.GetRelativePosition(HorizontalAnchor.Right, VerticalAnchor.CenterBottom, .01f, 0) + Vector3.left * (dragZone.Width / 2);
            dragZone.LayoutBehaviour = new CMGridLayout { Columns = columnCount, Rows = rowCount, RelativeSpacing = .02f, FitImages = false, Rescale = true, StartAxis = CMGridLayout.Axis.Vertical, StartCorner = CMGridLayout.Corner.UpperLeft};

            // A drop that lands on no cell sends the piece back to the start position recorded for
            // it.
            GamePieceHelper.CreateCatchAllDropTarget(Scene).OnDropped.AddListener((draggable, target) =>
            {
                DragHelper.ReturnToStartPosition(draggable.gameObject);
            });

            yield break;
        }

        protected override IEnumerator StartAssignmentRoutine()
        {
            // GetRandomAssignment comes from the base game. Its node must hold the x, y and answer
            // image lists that MatrixData reads.
            var assignment = GetRandomAssignment();
            assignmentMatrix = new MatrixData(assignment);
            
            yield break;
        }

        protected override IEnumerator StartRoundRoutine()
        {
            // fields holds the column header paths. All three lists come from the same drawn index
            // sets, so the headers line up with the cells.
            assignmentMatrix.GetData(columnCount, rowCount, out var fields, out var rowHeaderPaths, out var fieldPaths);

            foreach (var column in fields)
            {
                // Each sprite is loaded and awaited one at a time before its piece is built.
                var spriteLoad = Bundle.LoadAsset<Sprite>(column);
                yield return spriteLoad;
                
                columnHeaderGroup.Add(GamePieceFactory.Create(Scene, "column")
                    .AddImage(ContentFlags.Round, 10)
                    .FitChild(GamePieceFactory.Create(Scene, "visual").AddImage(spriteLoad.Asset, 20), 1f)
                    .SetSortingOrder(10)
                    .AddShadow()
                    .Complete());
            }

            foreach (var path in rowHeaderPaths)
            {
                var spriteLoad = Bundle.LoadAsset<Sprite>(path);
                yield return spriteLoad;

                // Row header images fill 80% of their frame, while column header images fill all
                // of it.
                rowHeaderGroup.Add(GamePieceFactory.Create(Scene, "row")
                    .AddImage(ContentFlags.Round, 10)
                    .FitChild(GamePieceFactory.Create(Scene, "visual").AddImage(spriteLoad.Asset, 20), .8f)
                    .SetSortingOrder(10)
                    .AddShadow()
                    .Complete());
            }

            foreach (var fieldPath in fieldPaths)
            {
                var spriteLoad = Bundle.LoadAsset<Sprite>(fieldPath);
                yield return spriteLoad;
                
                // The piece's own image is hidden and only sizes the collider; the visible picture
                // is the fitted child.
                var draggable = GamePieceFactory.Create(Scene, "item")
                    .AddImage(ContentFlags.Round, 10, renderer => renderer.enabled = false) //create an invisible placeholder so that the collider fits.
                    .FitChild(GamePieceFactory.Create(Scene, "visual").AddImage(spriteLoad.Asset, 20), .8f)
                    .SetSortingOrder(20)
                    .AddCollider()
                    .Complete();
                    
                // The cell is a translucent outlined block drawn at sorting order 0, below the
                // pieces at 20.
                var dropTarget = GamePieceFactory.Create(Scene, "drop")
                    .AddImage(
                        ContentFlags.Small | ContentFlags.Outline | ContentFlags.Block,
                        0,
                        renderer =>
                        {
                            renderer.size = Vector2.one * 1.5f;
                            Color color = Scene.Assets.TransparentColor;
                            renderer.color = new Color(color.r, color.g, color.b, .65f);
                        })
                    .AddCollider()
                    .Complete();

                draggable.AddComponent<CMInteractable>();
                draggable.AddComponent<CMDraggable>();

                dropTarget
                    .AddComponent<CMDropTarget>()
                    .OnDropped.AddListener(PieceDropped);

                // Piece and cell get the same path as id, which both PieceDropped and the hint
                // compare.
                draggable.AddComponent<CMData>().SetData(PIECE_ID_KEY, fieldPath);
                dropTarget.AddComponent<CMData>().SetData(PIECE_ID_KEY, fieldPath);
                
                dropGroup.Add(dropTarget);
                dragGroup.Add(draggable);
            }
            
            // The drop grid is laid out first, so its first cell has its final size before it is
            // measured.
            dropZone.Layout();
            
            // This is a cell's rendered size as a fraction of game height. Every piece is given
            // this size, and the header caps derive from it.
            var dragSize = dropGroup.Items[0].GetComponent<Renderer>().bounds.size / LayoutHelper.GetGameHeight();

            ((CMGridLayout) columnHeaderZone.LayoutBehaviour).MaxRelativeSize = Mathf.Min(dragSize.x, dragSize.y) * HEADER_SCALE_PROPORTION;
            ((CMGridLayout) rowHeaderZone.LayoutBehaviour).MaxRelativeSize = Mathf.Min(dragSize.x, dragSize.y) * HEADER_SCALE_PROPORTION;
            
            foreach (var dragItem in dragGroup)
            {
                // For some reason, if we don't do this for all, the objects preseve the size they had before reaching this
                // point, resulting in all items having the size they had in the previous round.
                LayoutHelper.SetRelativeSize(dragItem, dragSize.x, dragSize.y);
                dragHelper.AddDragItem(dragItem);
            }

            // Headers are laid out only after their size caps are set.
            columnHeaderZone.Layout();
            rowHeaderZone.Layout();

            // Any exception from shuffling or laying out the pieces is caught and not rethrown, so
            // the round continues.
            try
            {
                dragGroup.Sort();
                dragZone.Layout();
            }
            catch (System.Exception)
            {

            }

            // Start positions are recorded after the shuffle and layout, so a failed drop returns
            // a piece to its laid-out slot.
            foreach (var dragItem in dragGroup)
            {
                DragHelper.RegisterStartPosition(dragItem);
            }

            // Every piece needs one correct drop or hint before the round can end.
            remainingItems = dragGroup.Items.Count;

            // Row and column headers pop in together, each group one by one, with a sound for each
            // row header. The cells then pop in at once, and the pieces slide in from one game
            // width to the right.
            yield return DOTween.Sequence()
                .InsertCustomAnimation(rowHeaderGroup, AnimationHelper.PlayAudioForEachPop(new PopAnimation(.0f, AnimationSequence.Sequential, AnimationType.In), Sounds.Instance.PopIn))
                .InsertCustomAnimation(columnHeaderGroup, new PopAnimation(.0f, AnimationSequence.Sequential, AnimationType.In))
                .AppendCustomAnimation(dropGroup, new PopAnimation(.0f, AnimationSequence.Simultaneous, AnimationType.In))
                .AppendCallback(() => AudioManager.Instance.PlayAudio(Sounds.Instance.SlideIn))
                .AppendCustomAnimation(dragGroup, new MoveAnimation(.0f, AnimationSequence.Simultaneous, Vector3.right * LayoutHelper.GetGameWidth(), MoveAnimation.MoveMode.From))
                .WaitForCompletion();

            // The hint is offered only after the entrance animation finishes.
            EnableHint();
        }

        protected override IEnumerator CompleteRoundRoutine()
        {
            // All four groups pop out at the same time before anything is destroyed.
            yield return DOTween.Sequence()
                .InsertCustomAnimation(rowHeaderGroup, AnimationHelper.PlayAudioForEachPop(new PopAnimation(.0f, AnimationSequence.Sequential, AnimationType.Out), Sounds.Instance.PopOut))
                .InsertCustomAnimation(columnHeaderGroup, new PopAnimation(.0f, AnimationSequence.Sequential, AnimationType.Out))
                .InsertCustomAnimation(dropGroup, new PopAnimation(.0f, AnimationSequence.Simultaneous, AnimationType.Out))
                .InsertCustomAnimation(dragGroup, new PopAnimation(.0f, AnimationSequence.Simultaneous, AnimationType.Out))
                .WaitForCompletion();

            
            columnHeaderGroup.DestroyAndClear();
            rowHeaderGroup.DestroyAndClear();
            dropGroup.DestroyAndClear();
            dragGroup.DestroyAndClear();
            // Clearing the drag helper lets the next round register a fresh set of pieces.
            dragHelper.Clear();
        }

        private void PieceDropped(CMDraggable draggable, CMDropTarget target)
        {
            // Compares the ids stored on the piece and on the cell.
            if (draggable.GetComponent<CMData>().GetData<string>(PIECE_ID_KEY).Equals(target.GetComponent<CMData>().GetData<string>(PIECE_ID_KEY)))
            {
                DOTween.Sequence()
                    .Append(AnimationHelper.DoShortMove(draggable.gameObject, target.transform.position))
                    .Append(ShowPositiveFeedback(draggable.gameObject))
                    .OnStart(() =>
                    {
                        // Locking the piece and the cell when the move starts stops another drag
                        // or drop from using them during the animation.
                        draggable.GetComponent<CMInteractable>().Interactable = false;
                        draggable.enabled = false;
                        target.GetComponent<Collider2D>().enabled = false;
                    })
                    .OnComplete(() =>
                    {
                        // The count drops only after the feedback animation, so the round
                        // completes once the last piece has finished its feedback.
                        remainingItems -= 1;

                        if (remainingItems <= 0)
                        {
                            CompleteRound();
                        }
                        
                        // Disable hint button if the player is making great progress (reached half way through the item
                        // count).
                        if (remainingItems <= columnCount * rowCount / 2)
                        {
                            DisableHint();
                        }
                    });
            }
            else
            {
                // A wrong drop shows negative feedback and returns the piece to its start. The
                // piece stays uninteractable until it is back.
                DOTween.Sequence()
                    .Append(AnimationHelper.ShowNegativeFeedback(draggable.gameObject))
                    .Append(DragHelper.ReturnToStartPosition(draggable.gameObject))
                    .OnStart(() => draggable.GetComponent<CMInteractable>().Interactable = false)
                    .OnComplete(() => draggable.GetComponent<CMInteractable>().Interactable = true);

                // The mistake is registered right away, not after the animation.
                RegisterMistake();
            }
        }

        private GameObject CreateDropTarget()
        {
            return null;
        }

        /// <summary>
        /// Holds the assignment's column header paths, row header paths and a column-by-row grid of
        /// field image paths.
        /// </summary>
        private class MatrixData
        {
            private readonly string[] columnHeaders;
            private readonly string[] rowHeaders;
            private readonly string[,] matrixField;
            
            /// <summary>
            /// The x size is the number of x images and the y size the number of y images.
            /// </summary>
            public int ColumnCount => matrixField.GetLength(0);
            public int RowCount => matrixField.GetLength(1);

            public MatrixData(XmlNode node)
            {
                XmlNodeList xElements;
                XmlNodeList yElements;
                XmlNodeList fieldElements;

                try {
                    // A path starting with ".//" searches only the node's own subtree, not the
                    // whole document that node belongs to.
                    xElements = node.SelectSingleNode(".//image-list[@type='x']").ChildNodes;
                    yElements = node.SelectSingleNode(".//image-list[@type='y']").ChildNodes;
                    fieldElements = node.SelectSingleNode(".//image-list[@type='answer']").ChildNodes;
                }
                catch (System.NullReferenceException)
                {
                    // No nodes found at specified parameters :(
                    PLog.Error("MatrixGame: invalid xml");
                    // SelectSingleNode gives null when a list is missing, so reading ChildNodes
                    // throws. The error is logged and the exception rethrown to the caller.
                    throw;
                }

                columnHeaders = new string[xElements.Count];

                for (var i = 0; i < xElements.Count; i++)
                {
                    columnHeaders[i] = xElements[i].InnerText;
                }

                rowHeaders = new string[yElements.Count];

                for (var i = 0; i < yElements.Count; i++)
                {
                    rowHeaders[i] = yElements[i].InnerText;
                }

                // Cells that no answer element names stay null.
                matrixField = new string[xElements.Count, yElements.Count];

                foreach (XmlNode element in fieldElements)
                {
                    // The x and y attributes are 1-based, and a second answer for the same cell
                    // overwrites the first. A missing attribute defaults to 0, which gives index
                    // -1 and makes the array throw.
                    matrixField[element.GetIntAttribute("x", 0) - 1, element.GetIntAttribute("y", 0) - 1] = element.InnerText;
                }
            }

            /// <summary>
            /// Picks distinct random column and row indices, then returns their header paths and
            /// the path of every chosen cell.
            /// </summary>
            public void GetData(int columns, int rows, out List<string> columnHeaderPaths, out List<string> rowHeaderPaths, out List<string> fieldPaths)
            {
                var xPieces = new HashSet<int>();
                var yPieces = new HashSet<int>();
                
                // The set ignores duplicates, so the loop keeps drawing until enough distinct
                // indices exist. Unity's integer Random.Range excludes its upper bound, so indices
                // stay between 0 and ColumnCount - 1.
                while (xPieces.Count < columns)
                {
                    xPieces.Add(Random.Range(0, ColumnCount));
                }
                
                while (yPieces.Count < rows)
                {
                    yPieces.Add(Random.Range(0, RowCount));
                }
                
                columnHeaderPaths = new List<string>(ColumnCount);

                foreach (var x in xPieces)
                {
                    columnHeaderPaths.Add(columnHeaders[x]);
                }
                
                rowHeaderPaths = new List<string>(RowCount);

                foreach (var y in yPieces)
                {
                    rowHeaderPaths.Add(rowHeaders[y]);
                }
                
                fieldPaths = new List<string>(ColumnCount * RowCount);

                // Fields are listed column by column, in set order. If the sets enumerate as {0,
                // 2} and {1}, the result is cell [0,1] and then cell [2,1].
                foreach (var x in xPieces)
                {
                    foreach (var y in yPieces)
                    {
                        fieldPaths.Add(matrixField[x, y]);
                    }
                }
            }
        }
    }
}
