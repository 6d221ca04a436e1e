/*
 * Runs a jigsaw-style round. It picks an image from the assignment's image list and instantiates a
 * grid prefab whose children become draggable pieces. Each piece gets an invisible drop target at
 * its solved position, and the pieces are shuffled into left and right side zones. A drop whose
 * piece index matches the target's index snaps the piece in and parents it to that target; any
 * other drop sends the piece back to its recorded start position and scale and registers a
 * mistake. The round ends when every drop target holds a child. Setup creates the side zones the
 * round routine fills, and StartAssignmentRoutine must fill assetPaths before a round starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Components.Layouts;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using static JalvaNor.Penguin.Scenes.Games.Helpers.Animation;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace JalvaNor.Penguin.Scenes.Games
{
    public class PuzzleGame : BaseGame
    {
        /// <summary>
        /// Key for the scale each piece has after the side zones are laid out; WrongDrop tweens
        /// back to it.
        /// </summary>
        private const string PIECE_START_SCALE_KEY = "puzzle.piece.start.scale";
        
        /// <summary>
        /// Key for each piece's prefab local scale, stored when the piece is created.
        /// </summary>
        private const string PIECE_TARGET_SCALE_KEY = "puzzle.piece.target.scale";

        /// <summary>
        /// Key stored on both pieces and drop targets; the piece and target built in the same loop
        /// pass share the value, and equal values mean a correct placement.
        /// </summary>
        private const string PIECE_INDEX_KEY = "puzzle.index";

        /// <summary>
        /// Seconds the background image stays visible between its fade in and fade out in the
        /// higher-difficulty hint.
        /// </summary>
        private const float HIGH_DIFFICULTY_PUZZLE_BACK_HINT_SHOW_TIME = 1f;

        /// <summary>
        /// Side length of the grid: 2 to 5 pick the 4, 9, 16 or 25 piece prefab, and any other
        /// value falls back to the 4-piece prefab. CheckRoundComplete also uses it for the hint
        /// threshold.
        /// </summary>
        private int dimensions;

        private PuzzleType puzzleType;

        /// <summary>
        /// Left and right groups hold the pieces not yet placed; a piece leaves its group in
        /// PieceDropRoutine.
        /// </summary>
        private CMGroup leftGroup;

        private CMGroup rightGroup;

        private CMZone leftZone;

        private CMZone rightZone;

        /// <summary>
        /// Group on the instantiated prefab that holds the drop targets; a target with no child is
        /// an empty slot.
        /// </summary>
        private CMGroup dropGroup;

        /// <summary>
        /// Drop target colliders, switched on when a drag starts and off when it ends by the
        /// handlers added in the constructor.
        /// </summary>
        private List<Collider2D> dropGroupColliders;

        private CMZone dropZone;

        private SpriteRenderer border;

        private readonly DragHelper dragHelper = new DragHelper();
        
        private List<string> assetPaths;

        /// <summary>
        /// Full image shown behind the grid: faint at round start, faded to clear above low
        /// difficulty, and flashed back by the high-difficulty hint.
        /// </summary>
        private SpriteRenderer puzzleBackRenderer;

        /// <summary>
        /// White with zero alpha, so a color tween only fades the alpha.
        /// </summary>
        private readonly Color clearWhite = new Color(1, 1, 1, 0);

        /// <summary>
        /// One entry per piece; it also serves as the list of all pieces for shuffling, sorting and
        /// recording start positions.
        /// </summary>
        private List<SortingGroup> puzzlePieceSortingGroups;

        private List<Collider2D> puzzlePieceColliders;

        /// <summary>
        /// Difficulty 3 or below counts as low and selects the auto-placing hint.
        /// </summary>
        private bool DifficultyIsLow => Difficulty <= 3;

        public PuzzleGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml)
            : base(view, scene, bundle, gameXml)
        {
            // While a drag runs, UI raycast blocking is off and the drop target colliders are on;
            // both are restored when the drag ends.
            dragHelper.OnDragStart += () => view.UIBlockRayCast(false);
            dragHelper.OnDragEnd += () => view.UIBlockRayCast(true);
            dragHelper.OnDragStart += () => EnablePuzzleColliders(true, dropGroupColliders);
            dragHelper.OnDragEnd += () => EnablePuzzleColliders(false, dropGroupColliders);
        }

        /// <summary>
        /// Starts hint playback and then runs the hint variant that matches the current difficulty.
        /// </summary>
        public override void ShowHint()
        {
            base.ShowHint();
            StartHintPlaying();
            if (DifficultyIsLow)
            {
                StartCoroutine(HintRoutineLowDifficulty());
            }
            else
            {
                StartCoroutine(HintRoutineHighDifficulty());
            }
        }

        /// <summary>
        /// Picks a random empty slot, finds the piece carrying the same index, flies it there and
        /// finishes the placement through the same PieceDropRoutine a correct drop uses.
        /// </summary>
        private IEnumerator HintRoutineLowDifficulty()
        {
            var pieces = dropGroup.Items.FindAll(o => o.transform.childCount <= 0);
            if (pieces.Count <= 0) yield break;

            // All piece colliders stay off during the animation and are turned back on after the
            // placement routine.
            EnablePuzzleColliders(false, puzzlePieceColliders);
            
            var target = pieces.GetRandom();
            var id = target.GetComponent<CMData>().GetData<int>(PIECE_INDEX_KEY);
            // The left group is searched first; the right group is searched only when the left
            // returns null.
            var piece = leftGroup.Items.Find(o => o.GetComponent<CMData>().GetData<int>(PIECE_INDEX_KEY).Equals(id)) ??
                        rightGroup.Items.Find(o => o.GetComponent<CMData>().GetData<int>(PIECE_INDEX_KEY).Equals(id));
     
            // As in PieceDropped, the slot stops taking drops and the piece stops taking input
            // before it moves.
            target.GetComponent<Collider2D>().enabled = false;
            piece.GetComponent<CMInteractable>().Interactable = false;
     
            yield return AnimationHelper.DoDefaultMove(piece.gameObject, target.transform.position).WaitForCompletion();
            yield return PieceDropRoutine(piece.GetComponent<CMDraggable>(), target.GetComponent<CMDropTarget>());
            
            EnablePuzzleColliders(true, puzzlePieceColliders);

            StopHintPlaying();
            CheckRoundComplete();
        }

        private IEnumerator HintRoutineHighDifficulty()
        {
            // Fades the background back up to the faint color it starts the round with, holds it,
            // and then fades it to fully clear.
            yield return puzzleBackRenderer.DOColor(Scene.Assets.TransparentColor, 0.5f).WaitForCompletion();

            yield return new WaitForSeconds(HIGH_DIFFICULTY_PUZZLE_BACK_HINT_SHOW_TIME);

            yield return puzzleBackRenderer.DOColor(Color.clear, 0.5f).WaitForCompletion();
            StopHintPlaying();
        }

        protected override void ReadSettings(XmlElement settingsNode)
        {
            // Falls back to a 3x3 grid when the dimensions attribute is missing.
            dimensions = XmlUtil.GetIntAttribute(settingsNode, "dimensions", 3);
            puzzleType = ParsePuzzleType(settingsNode.GetAttribute("type"));
        }

        public override IEnumerator Setup()
        {
            // Both side zones share this layout; pieces may overlap at any difficulty above 1.
            var groupLayout = new CMRandomLayout
            {
                AllowOverlap = Difficulty > 1,
                Rescale = false
            };
            
            // create group zone for left pieces
            var leftGroupObject = GetGameObject("left");
            leftGroup = leftGroupObject.AddComponent<CMGroup>();
            // Each side zone spans the full height with a 0.05 margin and takes 20% of the width,
            // anchored to its own screen edge.
            leftZone = leftGroupObject
                .AddZone()
                .SetFullHeight(0.05f)
                .SetRelativeWidth(HorizontalAnchor.Left, 0.2f);
            leftZone.LayoutBehaviour = groupLayout;
             
            // create group zone for right pieces
           
            var rightGroupObject = GetGameObject("right");
            rightGroup = rightGroupObject.AddComponent<CMGroup>();
            rightZone = rightGroupObject
                .AddZone()
                .SetFullHeight(0.05f)
                .SetRelativeWidth(HorizontalAnchor.Right, 0.2f);
            rightZone.LayoutBehaviour = groupLayout;
       
            
            // create catch all drop target
            var catchAllDropTarget = GamePieceHelper.CreateCatchAllDropTarget(Scene);

            // Receives drops that land outside a real slot.
            catchAllDropTarget.OnDropped.AddListener((draggable, target) =>
            {
                //drop on non target: return to start position and sort front
                if (target.GetComponent<CMDropTarget>() == null)
                {
                    WrongDrop(draggable.gameObject);
                    return;
                }
                
                // A drop on a real drop target only re-records the start position and raises the
                // piece in sorting order.
                DragHelper.RegisterStartPosition(draggable.gameObject);
                DragHelper.SortPieceToFront(puzzlePieceSortingGroups, draggable.GetComponent<SortingGroup>());
            });
            
            // Each relayout of a side zone re-sorts the pieces so their draw order stays
            // consistent.
            leftZone.OnObjectsLayouted.AddListener(() =>
            {
                DragHelper.SortPieceToFront(puzzlePieceSortingGroups);
            });
            
            rightZone.OnObjectsLayouted.AddListener(() =>
            {
                DragHelper.SortPieceToFront(puzzlePieceSortingGroups);
            });
            
            yield break;
        }

        protected override IEnumerator StartAssignmentRoutine()
        {
            // Throws when the assignment has no image-list element; each child node's inner text
            // is kept as one asset path.
            var imageNodes = GetRandomAssignment()["image-list"]?.ChildNodes ??
                             throw new NullReferenceException("No images available");
            
            assetPaths = new List<string>(imageNodes.Count);

            foreach (XmlNode item in imageNodes)
            {
                assetPaths.Add(item.InnerText);
            }

            yield break;
        }

        protected override IEnumerator StartRoundRoutine()
        {
            // Each round loads one randomly chosen image from the assignment's paths.
            var imageLoad = Bundle.LoadAsset<Sprite>(assetPaths.GetRandom());
            yield return imageLoad; //load image

            // For example, dimensions 3 selects the 9-piece prefab.
            var sourcePrefab = dimensions switch
            {
                2 => Scene.Assets.PuzzleAssets.PuzzlePrefab4,
                3 => Scene.Assets.PuzzleAssets.PuzzlePrefab9,
                4 => Scene.Assets.PuzzleAssets.PuzzlePrefab16,
                5 => Scene.Assets.PuzzleAssets.PuzzlePrefab25,
                _ => Scene.Assets.PuzzleAssets.PuzzlePrefab4
            };

            var source = Scene.GetInstance(sourcePrefab, Scene.transform);

            if (source == null) throw new NullReferenceException("No puzzle prefab found");

            source.transform.position = LayoutHelper.GetGameCenter();

            dropGroup = source.GetComponent<CMGroup>();
            dropZone = source.GetComponent<CMZone>();
            dropGroupColliders = new List<Collider2D>();

            // create puzzle pieces
            Scene.Assets.PuzzleAssets.PuzzleMaterial.mainTexture = imageLoad.Asset.texture;
            
            puzzlePieceSortingGroups = new List<SortingGroup>();
            puzzlePieceColliders = new List<Collider2D>();
            
            // The child count is read once, so the drop targets and the background added later are
            // never treated as pieces.
            var pieces = source.transform.childCount;

            for (var i = 0; i < pieces; i++)
            {  
                var piece = GamePieceFactory.CreateFromGameObject(Scene, source.transform.GetChild(i).gameObject)
                    .AddComponent<CMInteractable>()
                    .AddComponent<CMDraggable>(drag => {})
                    .AddComponent<SortingGroup>(group => group.sortingOrder = 20)
                    .AddShadowMesh()
                    .Complete();

                dragHelper.AddDragItem(piece);
                
                var data = piece.GetComponent<CMData>(true);
                data.SetData(PIECE_TARGET_SCALE_KEY, piece.transform.localScale * 1f);
                // The loop index links this piece to the drop target created just below in the
                // same pass.
                data.SetData(PIECE_INDEX_KEY, i);
                
                puzzlePieceSortingGroups.Add(piece.GetComponent<SortingGroup>());
                puzzlePieceColliders.Add(piece.GetComponent<Collider2D>());

                // create drop target for each piece
                var dropItem = GamePieceFactory.Create(Scene, "drop target")
                    .AddImage(ContentFlags.Square, 0, r => r.enabled = false)
                    .AddCollider()
                    .Complete();

                dropGroup.Add(dropItem);
                dropGroupColliders.Add(dropItem.GetComponent<BoxCollider2D>());
                
                // The target sits at the piece's solved position and is scaled to the piece's
                // collider size times its world x scale; for example, a 2x2 collider at lossy
                // scale 0.5 gives a target fitted to 1x1.
                dropItem.transform.position = piece.transform.position;
                dropItem.transform.localScale =
                    dropItem.GetComponent<Renderer>().GetImageFitSize(
                        piece.GetComponent<BoxCollider2D>().size * piece.transform.lossyScale.x);
                
                dropItem.AddComponent<CMDropTarget>().OnDropped.AddListener(PieceDropped);
                
                dropItem.GetComponent<CMData>(true).SetData(PIECE_INDEX_KEY, i);
            }

            // Captured inside the AddImage callback so the background can be scaled and faded
            // later.
            SpriteRenderer backRenderer = null;
            
            // The background image draws at sorting order 0, with a border child fitted at 1.03
            // behind it at -2 and the border's shadow at -3.
            var back = GamePieceFactory.Create(Scene, "back")
                .AddImage(imageLoad.Asset, 0, renderer =>
                {
                    backRenderer = renderer;
                    renderer.color = Scene.Assets.TransparentColor;
                    puzzleBackRenderer = renderer;
                })
                .FitChild(GamePieceFactory.Create(Scene, "border")
                    .AddImage(ContentFlags.Square | ContentFlags.Sliced | ContentFlags.Big, 0, renderer =>
                    {
                        renderer.size = Vector2.one * 20;
                    })
                    .SetSortingOrder(-2)
                    .AddShadow(renderer =>
                    {
                        renderer.sortingOrder = -3;
                        renderer.size = Vector2.one * 20.22f;
                        renderer.transform.localScale = Vector3.one;
                    })
                    .Complete(), 1.03f)
                .SetSortingOrder(0)
                .Complete();
           

            back.transform.SetParent(source.transform);
            back.transform.localPosition = Vector3.zero;
            // The background is scaled to fill the drop zone behind the grid.
            back.transform.localScale = backRenderer.GetImageFitSize(dropZone.Size);

            // After shuffling, even indices go left and odd go right, so 9 pieces split 5 left and
            // 4 right.
            puzzlePieceSortingGroups.Shuffle();
            
            for (var i = 0; i < puzzlePieceSortingGroups.Count; i++)
            {
                var piece = puzzlePieceSortingGroups[i];

                if (i % 2 == 0)
                    leftGroup.Add(piece.gameObject);
                
                else
                    rightGroup.Add(piece.gameObject);
            }
            
            // The zones are laid out first so the start positions and scales recorded next are the
            // laid-out ones.
            leftZone.Layout(); //layout group zones
            rightZone.Layout();
            
            //save piece start positions and scales
            foreach (var piece in puzzlePieceSortingGroups)
            {
                DragHelper.RegisterStartPosition(piece.gameObject);
                piece.GetComponent<CMData>(true).SetData(PIECE_START_SCALE_KEY, piece.transform.localScale);
            }
            
            DragHelper.SortPieceToFront(puzzlePieceSortingGroups);

            var targetPosition = source.transform.position;
            // The grid starts one screen height below and slides back to the center, while each
            // side group moves in from half the game width off its own edge.
            source.transform.position = Vector3.down * LayoutHelper.GetScreenSize().y;

            var sequence = DOTween.Sequence()
                .InsertCustomAnimation(leftGroup, new MoveAnimation(0, AnimationSequence.Simultaneous, Vector3.left * LayoutHelper.GetGameWidth() * 0.5f, MoveAnimation.MoveMode.From))
                .InsertCustomAnimation(rightGroup, new MoveAnimation(0, AnimationSequence.Simultaneous, Vector3.right * LayoutHelper.GetGameWidth() * 0.5f, MoveAnimation.MoveMode.From))
                .Append(AnimationHelper.DoMove(source, targetPosition, 0.3f, Sounds.Instance.SlideIn));

            // Above low difficulty the background fades out after the intro, and the player
            // assembles the picture without the guide.
            if (!DifficultyIsLow)
            {
                sequence.AppendInterval(0.6f);
                sequence.Append(backRenderer.DOColor(clearWhite, 0.3f));
            }

            yield return sequence.WaitForCompletion();

            // Hints become available only after the intro animation completes.
            EnableHint();
        }

        protected override IEnumerator CompleteRoundRoutine()
        {
            // Returns at once; the slots and both side groups are destroyed and drag tracking is
            // cleared when the slide-out completes, about 0.9 s later (0.6 s delay plus 0.3 s
            // move).
            DOTween.Sequence()
                .SetDelay(0.6f)
                .Append(dropGroup.gameObject.DoMove(
                    dropGroup.transform.position + Vector3.down * LayoutHelper.GetGameHeight(), 0.3f,
                    Sounds.Instance.SlideOut)).OnComplete(() =>
                {
                    Destroy(dropGroup.gameObject);
                    leftGroup.DestroyAndClear();
                    rightGroup.DestroyAndClear();
                    dragHelper.Clear();
                });
            yield break;
        }

        /// <summary>
        /// The default values -1 and -2 differ, so a piece or target without an index never counts
        /// as a match.
        /// </summary>
        private void PieceDropped(CMDraggable piece, CMDropTarget target)
        {
            // on drop: if drop target correct, move piece into place
            if (piece.GetComponent<CMData>().GetData(PIECE_INDEX_KEY, -1) ==
                target.GetComponent<CMData>().GetData(PIECE_INDEX_KEY, -2))
            {
                target.GetComponent<Collider2D>().enabled = false;

                piece.GetComponent<CMInteractable>().Interactable = false;

                // The slot stops taking drops and the piece stops taking input, then a short move
                // and the placement routine run; the positive sound plays at once.
                piece.gameObject.DoShortMove(target.transform.position).OnComplete(
                    () => StartCoroutine(PieceDropRoutine(piece, target)));
                
                AudioManager.Instance.PlayAudio(Sounds.Instance.GameFeedbackPositive,0);
            }
            else
            {
                DragHelper.SortPieceToFront(puzzlePieceSortingGroups, piece.GetComponent<SortingGroup>());
                WrongDrop(piece.gameObject);
            }
        }

        /// <summary>
        /// Moves the piece out of the side groups and parents it to its slot. It fades the first
        /// MeshRenderer under the piece to transparent, punches the scale, then centers the piece
        /// on the slot, resets its sorting order and checks for completion. The yield waits only
        /// for the fade.
        /// </summary>
        private IEnumerator PieceDropRoutine(CMDraggable piece, CMDropTarget target)
        {
            leftGroup.Remove(piece.gameObject);
            rightGroup.Remove(piece.gameObject);
            
            piece.transform.SetParent(target.transform);

            var renderedMesh = piece.GetComponentInChildren<MeshRenderer>();

            yield return renderedMesh.material.DOColor(new Color(1, 1, 1, 0), 0.5f).OnComplete(() =>
            {
                piece.transform.DOPunchScale(Vector3.one * 0.025f, 0.3f, 5, 5f).OnComplete(() =>
                {
                    piece.transform.localPosition = Vector3.zero;
                    piece.GetComponent<SortingGroup>().sortingOrder = 20;
                    CheckRoundComplete();
                });
            }).WaitForCompletion();
        }

        private void CheckRoundComplete()
        {
            // Counts slots that hold no child. Hints turn off once half or fewer are empty: with
            // dimensions 3 that means 9 / 2 = 4 or fewer. The round completes after 2 s once none
            // are empty.
            var emptyPuzzlePieces = dropGroup.Items.FindAll(o => o.transform.childCount <= 0).Count;
            if (emptyPuzzlePieces <= (dimensions * dimensions) / 2) DisableHint();
            
            // check complete
            if (emptyPuzzlePieces <= 0)
            {
                CompleteRoundDelayed(2f);
            }
        }

        /// <summary>
        /// Toggles each collider and, if its object has children, the collider on the first child;
        /// for a filled drop target that child is the placed piece.
        /// </summary>
        private void EnablePuzzleColliders(bool enable, List<Collider2D> colliders)
        {
            for (var i = 0; i < colliders.Count; i++)
            {
                colliders[i].enabled = enable;
                
                if (colliders[i].transform.childCount <= 0) continue;
                
                var childCollider = colliders[i].transform.GetChild(0).GetComponent<Collider2D>();
                
                if(childCollider == null) continue;
                
                childCollider.enabled = enable;
            }
        }

        private void WrongDrop(GameObject item)
        {
            // Returns the piece to its recorded start position while scaling it back to its
            // recorded start scale over 0.6 s, and counts a mistake.
            DOTween.Sequence()
                .Append(DragHelper.ReturnToStartPosition(item))
                .Join(item.transform.DOScale(item.GetComponent<CMData>().GetData<Vector3>(PIECE_START_SCALE_KEY), 0.6f));

            RegisterMistake();
        }

        private static PuzzleType ParsePuzzleType(string s)
        {
            // Only "classic" maps to Classic; any other value, including an empty or missing
            // attribute, gives Square.
            return s switch
            {
                "classic" => PuzzleType.Classic,
                _ => PuzzleType.Square,
            };
        }

        /// <summary>
        /// Serializable asset references: one prefab per supported grid size and the material whose
        /// texture is set from each round's image.
        /// </summary>
        [Serializable]
        public class PuzzleAssets
        {
            public GameObject PuzzlePrefab4;
            public GameObject PuzzlePrefab9;
            public GameObject PuzzlePrefab16;
            public GameObject PuzzlePrefab25;
            public Material PuzzleMaterial;
        }

        private enum PuzzleType
        {
            Square,
            Classic
        }
    }
}
