using System.Collections;
using System.Collections.Generic;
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
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

namespace JalvaNor.Penguin.Scenes.Games
{
    /// <summary>
    /// This game will slice a sprite in half. The user will need to match the halves to complete the puzzle slice.
    /// </summary>
    public class PartsPuzzleGame : BaseGame
    {
        /// <summary>
        /// Used to check if sliced puzzle pieces are matching
        /// </summary>
        private const string pieceIdKey = "partspuzzle.piece.id";
        
        /// <summary>
        /// Used to check what object a piece should be snapped to if the correct piece is dropped
        /// </summary>
        private const string matchingObjectKey = "partspuzzle.piece.other";

        /// <summary>
        /// How many puzzles we're going to solve per round
        /// </summary>
        private int puzzleCount;
        
        /// <summary>
        /// Puzzle parts are added to this group
        /// </summary>
        private CMGroup pieceGroup;
        
        /// <summary>
        /// Puzzle parts will move in this zone
        /// </summary>
        private CMZone pieceZone;

        /// <summary>
        /// The available puzzles for this round
        /// </summary>
        private List<PuzzleData> assignmentPuzzleData;

        /// <summary>
        /// THe amount of puzzles remaining before we have to complete the round
        /// </summary>
        private int remainingPuzzles;
        
        /// <summary>
        /// The pieces that have been successfully matched
        /// </summary>
        private List<GameObject> completedPuzzles;

        /// <summary>
        /// Puzzle pieces are grouped in this to make sure the piece being dragged has the highest sorting order
        /// </summary>
        private List<SortingGroup> dragSortingGroups;

        /// <summary>
        /// Handles drag management for us
        /// </summary>
        private readonly DragHelper dragHelper = new DragHelper();

        public PartsPuzzleGame(GameView view, GameScene scene, ContentBundle bundle, System.Xml.XmlDocument gameXml) : base(view, scene, bundle, gameXml)
        {
            // UI raycasts are blocked only while a drag is in progress and are restored when it
            // ends.
            dragHelper.OnDragStart += () => view.UIBlockRayCast(false);
            dragHelper.OnDragEnd += () => view.UIBlockRayCast(true);
        }

        public override void ShowHint()
        {
            base.ShowHint();
            
            StartCoroutine(ShowHintRoutine());
        }

        private IEnumerator ShowHintRoutine()
        {
            StartHintPlaying();
            
            // The group holds only unmatched pieces, and a piece's matchingObjectKey points to its
            // partner. Popping both shows a valid pair.
            GameObject piece = pieceGroup.GetRandom();
            GameObject match = piece.GetComponent<CMData>().GetData<GameObject>(matchingObjectKey);

            // Both pops are joined, so they play together, and the hint stops only after they
            // finish.
            yield return DOTween.Sequence().Join(AnimationHelper.Pop(piece)).Join(AnimationHelper.Pop(match)).WaitForCompletion();

            StopHintPlaying(true);
        }

        protected override void ReadSettings(System.Xml.XmlElement settingsNode)
        {
            puzzleCount = settingsNode.GetIntAttribute("puzzle-count", 2);
        }

        public override IEnumerator Setup()
        {
            GameObject pieceContainer = GetGameObject("pieces");
            pieceGroup = pieceContainer.AddComponent<CMGroup>();
            pieceGroup.SortBehaviour = new CMRandomSort();

            pieceZone = pieceContainer.AddZone().SetFullWidth(0.05f).SetFullHeight(0.15f);
            pieceZone.LayoutBehaviour = new CMRandomLayout
            {
                AllowOverlap = false,
                Rescale = false
            };
            yield break;
        }

        protected override IEnumerator StartAssignmentRoutine()
        {
            System.Xml.XmlNodeList assignmentPuzzles = GetRandomAssignment()["puzzle-list"]?.ChildNodes;

            if (assignmentPuzzles == null)
            {
                // A missing puzzle-list stops the assignment here rather than failing later, when
                // a round tries to pick puzzles.
                throw new System.NullReferenceException("No puzzles available");
            }

            // The capacity is set from the node count, so every child node is turned into a
            // PuzzleData, including ones without an image element.
            assignmentPuzzleData = new List<PuzzleData>(assignmentPuzzles.Count);
            foreach (System.Xml.XmlNode node in assignmentPuzzles)
            {
                assignmentPuzzleData.Add(new PuzzleData(node));
            }
            yield break;
        }

        protected override IEnumerator StartRoundRoutine()
        {
            remainingPuzzles = puzzleCount;
            completedPuzzles = new List<GameObject>(puzzleCount);
            
            //Pick a few random puzzle parts
            HashSet<PuzzleData> randomPuzzles = new HashSet<PuzzleData>();
            // This loop picks puzzleCount distinct PuzzleData entries, or every entry when the
            // assignment holds fewer. The HashSet drops repeated picks, so duplicates do not count
            // toward the total.
            int targetCount = Mathf.Min(puzzleCount, assignmentPuzzleData.Count);
            while(randomPuzzles.Count < targetCount)
            {
                randomPuzzles.Add(assignmentPuzzleData.GetRandom());
            }
            remainingPuzzles = randomPuzzles.Count;
            
            dragSortingGroups = new List<SortingGroup>();
            foreach (PuzzleData data in randomPuzzles)
            {
                AssetRequest<Texture2D> textureLoader = Bundle.LoadAsset<Texture2D>(data.AssetPath);
                yield return textureLoader;

                //Create the puzzle pieces
                foreach (GameObject slice in CreatePuzzle(data, textureLoader.Asset))
                {
                    //We'll resize the slices depending on the direction
                    if (data.SliceDirection == SliceDirection.Horizontal)
                    {
                        slice.SetRelativeSize(0.2f, 1);
                    }
                    else
                    {
                        slice.SetRelativeSize(1, 0.2f);
                    }

                    // Pieces are registered for dragging before they join the group, so layout and
                    // start positions apply to draggable items.
                    dragHelper.AddDragItem(slice);
                    
                    SortingGroup sortingGroup = slice.GetComponent<SortingGroup>();
                    dragSortingGroups.Add(sortingGroup);
                    
                    CMDraggable draggable = slice.GetComponent<CMDraggable>();
                    draggable.OnBeginDrag.AddListener(delegate { AudioManager.Instance.PlayAudio(Sounds.Instance.ButtonTap); });
                    // After each drop the released piece is moved to the front, so it draws above
                    // the others.
                    draggable.OnEndDrag.AddListener(delegate { DragHelper.SortPieceToFront(dragSortingGroups, sortingGroup); });
                    
                    pieceGroup.Add(slice);
                }
            }
            
            //Animate all pieces onto the scene
            pieceGroup.Sort();
            pieceZone.Layout();
            
            // Passing null only sets the initial order, without bringing any single piece to the
            // front.
            DragHelper.SortPieceToFront(dragSortingGroups, null);
            foreach (GameObject o in pieceGroup)
            {
                // Start positions are recorded after layout, so wrong drops return pieces to their
                // laid-out spots.
                DragHelper.RegisterStartPosition(o);
            }
            
            yield return DOTween.Sequence().AppendCustomAnimation(pieceGroup, new DealAnimation(0, AnimationSequence.Sequential, LayoutHelper.GetRelativePosition(0.5f, -0.5f), AnimationType.In)).WaitForCompletion();

            EnableHint();
        }

        protected override IEnumerator CompleteRoundRoutine()
        {
            //Animate the out animation
            yield return DOTween.Sequence().AppendCustomAnimation(completedPuzzles, new MoveAnimation(0, 
                        AnimationSequence.Simultaneous, 
                        Vector3.down * LayoutHelper.GetGameHeight(), 
                        MoveAnimation.MoveMode.To) { OnMove = () => AudioManager.Instance.PlayAudio(Sounds.Instance.SlideOut) }).WaitForCompletion();
            
            //Clean up the puzzle pieces
            pieceGroup.DestroyAndClear();
            // Matched pieces are children of the combination objects, so destroying those removes
            // the paired halves as well.
            foreach (GameObject piece in completedPuzzles)
            {
                Destroy(piece);
            }
            // The drag registry is cleared last, after every piece has been destroyed.
            dragHelper.Clear();
        }

        private void PieceDropped(CMDraggable piece, CMDropTarget target)
        {
            // A match means the dragged piece and the target share an id. The target belongs to
            // the partner piece, so dropping onto the target of the piece's own half is not a
            // valid pair.
            if(piece.GetComponent<CMData>().GetData<string>(pieceIdKey).Equals(target.GetComponent<CMData>().GetData<string>(pieceIdKey)))
            {
                GameObject completedPuzzle = GetGameObject("combination");
                completedPuzzle.AddComponent<SortingGroup>();
                
                // The target is a child of the piece it was added to, so its parent is the resting
                // partner.
                GameObject otherPiece = target.transform.parent.gameObject;
                
                //Lock the pieces in place
                piece.GetComponent<CMInteractable>().Interactable = false;
                otherPiece.GetComponent<CMInteractable>().Interactable = false;
                
                //Disable the colliders
                piece.transform.GetChild(0).gameObject.SetActive(false);
                otherPiece.transform.GetChild(0).gameObject.SetActive(false);

                //Remove pieces from the group
                pieceGroup.Remove(piece.gameObject);
                pieceGroup.Remove(otherPiece);

                //Do an animation onto the scene
                DOTween.Sequence().Append(AnimationHelper.DoShortMove(piece.gameObject, target.transform.position)).AppendCallback(() =>
                {
                    //Move it into the center between the the two parts
                    completedPuzzle.transform.position = (piece.transform.position + otherPiece.transform.position) / 2;
                            
                    piece.transform.SetParent(completedPuzzle.transform);
                    otherPiece.transform.SetParent(completedPuzzle.transform);
                }).AppendCallback(() => { AudioManager.Instance.PlayAudio(Sounds.Instance.SnapAsset); }).Append(ShowPositiveFeedback(completedPuzzle))
                    .OnStart(DisableHint).OnComplete(() =>
                        {
                            // completedPuzzles is filled only when the feedback ends.
                            // CompleteRoundRoutine slides out only the pairs added by then.
                            completedPuzzles.Add(completedPuzzle);
                        
                            //Disable drag behaviour for the pieces
                            foreach (Collider2D childCollider in completedPuzzle.GetComponentsInChildren<Collider2D>())
                            {
                                childCollider.enabled = false;
                                dragHelper.RemoveDragItem(childCollider.gameObject);
                            }
                        
                            // The counter changes once per matched pair, so it reaches 0 after
                            // puzzleCount matches.
                            remainingPuzzles--;

                            //When we're out of puzzles we're done
                            if (remainingPuzzles <= 0)
                            {
                                // The two-second delay lets the last feedback settle before the
                                // round ends.
                                CompleteRoundDelayed(2);
                            }
                            else if (remainingPuzzles > 1) //Only add another hint if we have at least one more potential puzzle
                            {
                                EnableHint();
                            }
                        });
            }
            else
            {
                //Send back to start position
                DragHelper.ReturnToStartPosition(piece.gameObject);
                RegisterMistake();
            }
        }

        /// <summary>
        /// Slices a texture into two sprites and creates two matching pieces out of it that can be dragged with matching colliders.
        /// </summary>
        /// <param name="data">Provides the logic on how to slice the image, direction and position</param>
        /// <param name="spriteTexture">The sprite texture we're going to slice</param>
        /// <returns>Two gameobjects that can be used in the game scene.</returns>
        private IEnumerable<GameObject> CreatePuzzle(PuzzleData data, Texture2D spriteTexture)
        {
            Rect r1;
            Rect r2;

            //Calculate where the image will be sliced
            if (data.SliceDirection == SliceDirection.Horizontal)
            {
                // Sprite rects start at the bottom-left of the texture. For a 200x100 texture with
                // offset 0.3, r1 is the bottom strip (y 0, height 30) and r2 is the rest (y 30,
                // height 70).
                r1 = new Rect(0, 0, spriteTexture.width, spriteTexture.height * data.SliceOffset);
                r2 = new Rect(0, spriteTexture.height * data.SliceOffset, spriteTexture.width, spriteTexture.height * (1-data.SliceOffset));
            }
            else
            {
                // For a 200x100 texture with offset 0.3, r1 is the left strip (width 60) and r2
                // starts at x 60 with width 140.
                r1 = new Rect(0, 0, spriteTexture.width * data.SliceOffset, spriteTexture.height);
                r2 = new Rect(spriteTexture.width * data.SliceOffset, 0, spriteTexture.width * (1 - data.SliceOffset), spriteTexture.height);
            }
            
            //Create two new sliced sprites out of the single texture
            Sprite firstSliceSprite = Sprite.Create(spriteTexture, r1, new Vector2(0.5f, 0.5f), 100);
            Sprite secondSliceSprite = Sprite.Create(spriteTexture, r2, new Vector2(0.5f, 0.5f), 100);

            //Create gameobjects to hold the sprites
            GameObject firstSlice = CreatePuzzlePiece(firstSliceSprite, spriteTexture.name + " one");
            GameObject secondSlice = CreatePuzzlePiece(secondSliceSprite, spriteTexture.name + " two");
            
            BoxCollider2D firstSliceCollider = firstSlice.GetComponent<BoxCollider2D>();
            BoxCollider2D secondSliceCollider = secondSlice.GetComponent<BoxCollider2D>();

            //Add drop targets to our puzzle pieces so we can check if we need to snap the piece tp it's match or return it to its original position
            CMDropTarget firstDropTarget = AddDropTarget(firstSlice.transform, secondSliceCollider, firstSliceCollider, data.SliceDirection == SliceDirection.Horizontal ? Vector2.up : Vector2.right);
            CMDropTarget secondDropTarget = AddDropTarget(secondSlice.transform, firstSliceCollider, secondSliceCollider, data.SliceDirection == SliceDirection.Horizontal ? Vector2.down : Vector2.left);
            
            //We'll need to check for drops because we'll have to snap the pieces together if they are matching
            firstDropTarget.OnDropped.AddListener(PieceDropped);
            secondDropTarget.OnDropped.AddListener(PieceDropped);
            
            //Helper components so we know which parts belong together
            CMData firstData = firstSlice.AddComponent<CMData>();
            CMData secondData = secondSlice.AddComponent<CMData>();
            // The texture name is the pair id, so two puzzles using the same texture name would
            // accept each other's pieces.
            firstData.SetData(pieceIdKey, spriteTexture.name);
            firstData.SetData(matchingObjectKey, secondSlice);
            secondData.SetData(pieceIdKey, spriteTexture.name);
            secondData.SetData(matchingObjectKey, firstSlice);
            
            //We'll check this in snapping
            firstDropTarget.gameObject.AddComponent<CMData>().SetData(pieceIdKey, spriteTexture.name);
            secondDropTarget.gameObject.AddComponent<CMData>().SetData(pieceIdKey, spriteTexture.name);

            return new List<GameObject> {firstSlice, secondSlice};
        }

        private GameObject CreatePuzzlePiece(Sprite sprite, string name)
        {
            // The collider added here is the piece's first child, which PieceDropped disables on a
            // match.
            GameObject piece = GamePieceFactory.Create(Scene, name).AddImage(sprite, 20).SetSortingOrder(20).AddCollider().Complete();
            piece.AddComponent<CMInteractable>();
            piece.AddComponent<CMDraggable>();
            return piece;
        }

        private CMDropTarget AddDropTarget(Transform parent, BoxCollider2D matchCollider, BoxCollider2D parentCollider, Vector2 direction)
        {
            GameObject target = GetGameObject("target");
            target.transform.SetParent(parent);
            // The target takes the partner's collider size, so a drop counts when the partner is
            // released over that area.
            target.AddComponent<BoxCollider2D>().size = matchCollider.size;
            // The target sits beside its parent at the distance of both half-sizes, so it lines up
            // with the partner's final spot. The Vector2 product is per component. With a parent
            // width of 2, a match width of 3 and direction right, the local x is 2.5.
            target.transform.localPosition = direction.normalized * (parentCollider.size / 2 + matchCollider.size / 2);
            
            return target.AddComponent<CMDropTarget>();
        }

        private enum SliceDirection
        {
            Horizontal, Vertical
        }

        private class PuzzleData
        {
            public readonly string AssetPath;
            public readonly SliceDirection SliceDirection;
            public readonly float SliceOffset;
            
            public PuzzleData(System.Xml.XmlNode node)
            {
                AssetPath = node["image"]?.InnerText;
                // The "horizontal" setting maps to SliceDirection.Vertical and any other value
                // maps to Horizontal. Slicing, resizing and drop-target directions below all use
                // the enum value, not the attribute text.
                SliceDirection = node.GetStringAttribute("direction", "horizontal").Equals("horizontal") ? SliceDirection.Vertical : SliceDirection.Horizontal;
                // The offset is clamped to 0..1 because it scales texture sizes in CreatePuzzle.
                // At 0 or 1, one of the two slice rects has zero size.
                SliceOffset = Mathf.Clamp01(node.GetFloatAttribute("slice-offset", 0.5f));
            }
        }
    }
}
