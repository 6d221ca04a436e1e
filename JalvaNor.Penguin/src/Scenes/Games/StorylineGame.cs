/*
 * Runs a picture-ordering game: story images from a random assignment are shown as shuffled
 * draggable tiles in a lower row, and the player drops each tile onto a numbered slot in an upper
 * row. Setup builds the two rows and a hidden validate button, StartAssignmentRoutine reads the
 * image paths, and StartRoundRoutine loads the sprites and creates one tile and one slot per path.
 * Tiles and slots share an index under storyIndexKey, and each records its current partner under
 * droppedObjectKey. The button appears only when every slot is filled, and ValidateDrops either
 * locks correct pairs or sends wrong tiles back. CompleteRoundRoutine plays feedback and destroys
 * everything for the next round.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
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
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;

#endregion

namespace JalvaNor.Penguin.Scenes.Games
{
    public class StorylineGame : BaseGame
    {
        /// <summary>
        /// Data key holding the story position on both a tile and its matching slot; a drop is
        /// correct when the two values are equal.
        /// </summary>
        private const string storyIndexKey = "storyline.index";
        /// <summary>
        /// Data key for the cross reference: on a slot it holds the tile placed there, and on a
        /// tile it holds the slot it sits in, or null when empty.
        /// </summary>
        private const string droppedObjectKey = "storyline.droppedTile";
        private readonly DragHelper dragHelper = new() {UseAudio = false};
        private NumberPresentation numberPresentation;
        private CMGroup imageGroup;
        private CMZone imageZone;
        private CMGroup dropTargetGroup;
        private CMZone dropTargetZone;
        private CMInteractable validateButton;
        private List<string> storyAssetPaths;
        /// <summary>
        /// Button scale captured at creation, restored after each pop-out so the next pop-in starts
        /// from the right size.
        /// </summary>
        private Vector3 buttonSize;


        public StorylineGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml) : base(view,
            scene, bundle, gameXml)
        {
            // UI raycast blocking is switched off while a tile is dragged and back on when the
            // drag ends.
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

            // Only slots with an enabled collider are candidates; ValidateDrops disables the
            // collider on correctly locked slots, so the hint always points at a slot not yet
            // solved.
            GameObject dropSpot = dropTargetGroup.Items.FindAll(o => o.GetComponent<Collider2D>().enabled)
                .GetRandom();
            // The tile with the same story index is the correct one for this slot, so both are
            // popped together.
            int correspondingIndex = dropSpot.GetComponent<CMData>().GetData<int>(storyIndexKey);
            GameObject item = imageGroup.Items.Find(o => o.GetComponent<CMData>().GetData<int>(storyIndexKey) == correspondingIndex);

            yield return DOTween.Sequence()
                .Join(AnimationHelper.Pop(dropSpot))
                .Join(AnimationHelper.Pop(item))
                .WaitForCompletion();

            StopHintPlaying(true);
        }

        protected override void ReadSettings(XmlElement settingsNode)
        {
            numberPresentation = GamePieceHelper.ParseNumberPresentation(settingsNode.GetAttribute("presentation"));
        }

        public override IEnumerator Setup()
        {
            GameObject imageContainer = GetGameObject("images");
            imageGroup = imageContainer.AddComponent<CMGroup>();
            imageGroup.SortBehaviour = new CMRandomSort();
            imageZone = LayoutHelper.AddZone(imageContainer)
                .SetFullWidth(0.05f)
                .SetRelativeHeight(VerticalAnchor.CenterBottom, 0.35f, 0.1f);


            GameObject dropTarget = GetGameObject("drop zone");
            dropTargetGroup = dropTarget.AddComponent<CMGroup>();

            dropTargetZone = LayoutHelper.AddZone(dropTarget)
                .SetFullWidth(0.05f)
                .SetRelativeHeight(VerticalAnchor.CenterTop, 0.35f, -0.05f);

            // One layout instance serves both zones, so slots and tiles are laid out with the same
            // direction, spacing and size limits.
            CMLinearLayout layout = new()
            {
                Direction = CMLinearLayout.LinearDirection.Right,
                RelativeSpacing = 0.1f,
                MaxRelativeSize = 0.25f,
                Rescale = true,
                FitImages = true
            };

            imageZone.LayoutBehaviour = layout;
            dropTargetZone.LayoutBehaviour = layout;

            validateButton = CreateValidationButton();
            validateButton.gameObject.SetActive(false);

            // A drop that lands on no slot is caught here, sending the tile back and counting a
            // mistake.
            GamePieceHelper.CreateCatchAllDropTarget(Scene).OnDropped.AddListener((draggable, _) =>
                WrongDrop(draggable.gameObject)
            );

            yield break;
        }

        protected override IEnumerator StartAssignmentRoutine()
        {
            // Each child of the assignment's image-list element is one asset path, kept in
            // document order; that order defines the correct story sequence.
            XmlNodeList imagesList = GetRandomAssignment()["image-list"]?.ChildNodes;

            if (imagesList == null)
            {
                // A missing image-list element stops the assignment here rather than later in
                // StartRoundRoutine.
                throw new NullReferenceException("No images available");
            }

            storyAssetPaths = new List<string>(imagesList.Count);

            foreach (XmlNode item in imagesList)
            {
                storyAssetPaths.Add(item.InnerText);
            }

            yield break;
        }

        protected override IEnumerator StartRoundRoutine()
        {
            int index = 0;
            // Each path yields a tile and a slot with the same index; for three paths, indices 0,
            // 1 and 2 are used and the slots show the numbers 1, 2 and 3.
            foreach (string imageFile in storyAssetPaths)
            {
                AssetRequest<Sprite> visualRequest = Bundle.LoadAsset<Sprite>(imageFile);
                yield return visualRequest;

                Sprite visualSprite = visualRequest.Asset;
                imageGroup.Add(CreateDragTile(visualSprite, index));

                CMDropTarget dropTarget = CreateDropTarget(Scene, index);
                dropTarget.OnDropped.AddListener(ImageDropped);
                dropTargetGroup.Add(dropTarget.gameObject);

                index++;
            }

            // Only the tile group has a random sort, so tiles are shuffled while slots stay in
            // story order.
            imageGroup.Sort();

            imageZone.Layout();
            dropTargetZone.Layout();

            // Start positions are registered after layout, so a returned tile goes back to its
            // laid-out spot in the lower row.
            foreach (GameObject item in imageGroup)
            {
                dragHelper.AddDragItem(item);
                DragHelper.RegisterStartPosition(item);
            }
            
            // Slots pop in one after another first, then all tiles slide up together from one
            // screen height below.
            Sequence anim = AnimationHelper
                .AppendCustomAnimation(DOTween.Sequence(), dropTargetGroup,
                    new PopAnimation(0f, AnimationSequence.Sequential, AnimationType.In)
                    {
                        OnPlay = () => AudioManager.Instance.PlayAudio(Audio.Sounds.Instance.PopIn)
                    });

            yield return AnimationHelper
                .AppendCustomAnimation(anim, imageGroup,
                    new MoveAnimation(0f, AnimationSequence.Simultaneous,
                        Vector3.down * LayoutHelper.GetGameHeight(), MoveAnimation.MoveMode.From)
                    {
                        OnMove = () => AudioManager.Instance.PlayAudio(Audio.Sounds.Instance.SlideIn)
                    })
                .WaitForCompletion();

            LayoutHelper.SetRelativeSize(validateButton.gameObject, 0.1f);
            // Called once after the intro so the button starts hidden and the hint enabled while
            // slots are empty.
            ValidateValidationVisibility();
        }

        protected override IEnumerator CompleteRoundRoutine()
        {
            AnimationHelper.PopOut(validateButton.gameObject, true);
            Sequence sequence = DOTween.Sequence();
            float interval = 0f;
            // Each slot is hidden and the tile it holds gets positive feedback, with starts
            // staggered by AnimationHelper.RandomOffset; one extra second is appended before the
            // tiles pop out.
            foreach (GameObject target in dropTargetGroup)
            {
                target.SetActive(false);

                GameObject item = target.GetComponent<CMData>().GetData(droppedObjectKey) as GameObject;
                sequence.Insert(interval, ShowPositiveFeedback(item));
                interval += AnimationHelper.RandomOffset;
            }

            sequence.AppendInterval(1f);

            yield return sequence.WaitForCompletion();

            yield return AnimationHelper
                .AppendCustomAnimation(DOTween.Sequence(),
                    imageGroup, new PopAnimation(0f, AnimationSequence.Sequential, AnimationType.Out)
                    {
                        OnPlay = () => AudioManager.Instance.PlayAudio(Audio.Sounds.Instance.PopOut)
                    })
                .WaitForCompletion();

            // Both groups are destroyed and the drag helper is cleared so the next round builds
            // fresh tiles and slots.
            imageGroup.DestroyAndClear();
            dropTargetGroup.DestroyAndClear();

            dragHelper.Clear();
        }

        /// <summary>
        /// Shows the validate button only when every slot holds a tile, otherwise hides it and
        /// turns the hint back on.
        /// </summary>
        private void ValidateValidationVisibility()
        {
            bool shouldBeEnabled = true;
            foreach (GameObject target in dropTargetGroup)
            {
                object droppedObject =
                    target.GetComponent<CMData>().GetData(droppedObjectKey);
                if (droppedObject == null)
                    shouldBeEnabled = false;
            }

            // Running tweens on the button are killed first so a pop-in and a pop-out started
            // close together cannot run over each other.
            DOTween.Kill(validateButton.gameObject);
            DOTween.Kill(validateButton.transform);
            if (shouldBeEnabled)
            {
                DisableHint();
                validateButton.gameObject.SetActive(true);
                AnimationHelper.PopIn(validateButton.gameObject, false)
                    .OnComplete(() =>
                    {
                        // The button becomes clickable only after the pop-in finishes.
                        validateButton.Interactable = true;
                        AnimationHelper.StartPulsate(validateButton.gameObject);
                    });
            }
            else
            {
                EnableHint();
                AnimationHelper.StopPulsate(validateButton.gameObject);
                DOTween.Sequence()
                    .Append(AnimationHelper.PopOut(validateButton.gameObject, false))
                    .AppendCallback(() =>
                    {
                        validateButton.gameObject.SetActive(false);
                        validateButton.Interactable = false;
                        // Scale is reset because the pop-out leaves the button shrunk.
                        validateButton.transform.localScale = buttonSize;
                    });
            }
        }

        /// <summary>
        /// Checks every slot: a correct pair is locked in place, a wrong tile is sent back and its
        /// slot emptied, and an empty slot also fails the round.
        /// </summary>
        private void ValidateDrops()
        {
            bool didAllMatch = true;
            AnimationHelper.StopPulsate(validateButton.gameObject);
            // Clicks are blocked during the check; on failure they are allowed again 0.6 seconds
            // later.
            validateButton.Interactable = false;
            foreach (GameObject target in dropTargetGroup)
            {
                CMData dropTargetData = target.GetComponent<CMData>();

                GameObject item =
                    dropTargetData.GetData(droppedObjectKey) as GameObject;

                if (item == null)
                {
                    didAllMatch = false;
                }
                else if ((int)dropTargetData.GetData(storyIndexKey) ==
                         (int)item.GetComponent<CMData>().GetData(storyIndexKey))
                {
                    //Correct data
                    target.GetComponent<Collider2D>().enabled = false;
                    // With the colliders off the tile can no longer be picked up or hit, and the
                    // slot can no longer receive drops or be chosen by the hint.
                    item.GetComponent<Collider2D>().enabled = false;
                    item.GetComponent<CMInteractable>().Interactable = false;
                }
                else
                {
                    //Incorrect
                    WrongDrop(item);
                    didAllMatch = false;
                    // The slot is cleared after WrongDrop so the button visibility check below
                    // sees it as empty.
                    ResetDropTarget(target);
                }
            }

            if (didAllMatch)
            {
                CompleteRound();
            }
            else
            {
                ValidateValidationVisibility();
                CallLater(() => validateButton.Interactable = true, 0.6f);
                AudioManager.Instance.PlayAudio(Audio.Sounds.Instance.GameFeedbackNegative);
            }
        }

        /// <summary>
        /// Places a tile on a slot; a tile already in that slot is returned and counted as a
        /// mistake.
        /// </summary>
        private void ImageDropped(CMDraggable draggable, CMDropTarget target)
        {
            CMData targetData = target.GetComponent<CMData>();
            GameObject prevItem = (GameObject)targetData.GetData(droppedObjectKey);
            if (prevItem != null)
            {
                WrongDrop(prevItem);
            }

            targetData.SetData(droppedObjectKey, draggable.gameObject);

            CMData draggableData = draggable.GetComponent<CMData>();
            draggableData.SetData(droppedObjectKey, target.gameObject);

            // If the placed tile is picked up again, this listener empties its slot before the new
            // drop is handled.
            draggable.OnBeginDrag.AddListener(ResetDropTargetOnDrag);
            // The tile stays non-interactive until its short move onto the slot finishes, see
            // MoveGameObjectToPosition.
            draggable.GetComponent<CMInteractable>().Interactable = false;

            MoveGameObjectToPosition(draggable.gameObject, target.transform.position);
            draggable.GetComponent<SortingGroup>().sortingLayerName = "Default";
            
            ValidateValidationVisibility();
        }

        private static void MoveGameObjectToPosition(GameObject draggable, Vector3 targetPosition)
        {
            AnimationHelper.DoShortMove(draggable, targetPosition)
                .OnComplete(() =>
                    draggable.GetComponent<CMInteractable>().Interactable = true);
        }

        /// <summary>
        /// Runs once when a placed tile is dragged away: it empties the slot the tile was in, then
        /// removes itself.
        /// </summary>
        private void ResetDropTargetOnDrag(GameObject draggable)
        {
            ResetDropTarget(draggable.GetComponent<CMData>().GetData(droppedObjectKey) as GameObject);

            draggable.GetComponent<CMDraggable>().OnBeginDrag.RemoveListener(ResetDropTargetOnDrag);
            ValidateValidationVisibility();
        }

        private void ResetDropTarget(GameObject target)
        {
            if (target == null)
            {
                return;
            }

            target.GetComponent<CMData>().SetData(droppedObjectKey, null);
            // The collider is switched back on, which also puts the slot back among the hint
            // candidates.
            target.GetComponent<Collider2D>().enabled = true;
        }

        /// <summary>
        /// Sends a tile back to its start position, drops its slot reference and its re-drag
        /// listener, and counts one mistake.
        /// </summary>
        private void WrongDrop(GameObject item)
        {
            item.GetComponent<CMData>().SetData(droppedObjectKey, null);
            item.GetComponent<CMDraggable>().OnBeginDrag.RemoveListener(ResetDropTargetOnDrag);
            DragHelper.ReturnToStartPosition(item);

            RegisterMistake();
        }

        private GameObject CreateDragTile(Sprite visualSprite, int index)
        {
            // The base square has its renderer disabled, so only the outline and the picture are
            // drawn; the outline uses order 21 so it sits above the picture at 20, which fills 92
            // percent of the tile.
            GameObject result = GamePieceFactory.Create(Scene, $"tile_{index}")
                .AddImage(ContentFlags.Square | ContentFlags.Big, 10,
                    renderer => renderer.enabled = false)
                .FitChild(GamePieceFactory.Create(Scene, "outline")
                    .AddImage(ContentFlags.Square | ContentFlags.Big | ContentFlags.Outline, 21, null), 1f)
                .FitChild(GamePieceFactory.Create(Scene,
                    "image").AddImage(visualSprite, 20, null), .92f)
                .AddCollider()
                .SetSortingOrder(10)
                .Complete();

            result.AddComponent<CMInteractable>();
            result.AddComponent<CMDraggable>();

            // The index stored here is compared against the slot's index in ValidateDrops and
            // ShowHintRoutine.
            result.AddComponent<CMData>().SetData(storyIndexKey, index);

            return result;
        }

        private CMDropTarget CreateDropTarget(GameScene scene, int index)
        {
            Color baseColor = scene.Assets.StoryNumberRepresentationColorInactive.Value;
            // The number is drawn in the slot colour with its alpha doubled; for example an alpha
            // of 0.3 becomes 0.6.
            baseColor.a *= 2f;
            GameObject result = GamePieceFactory.Create(Scene, "drop zone")
                .AddImage(ContentFlags.Square | ContentFlags.Big | ContentFlags.Outline, 0, renderer =>
                    renderer.color = scene.Assets.StoryNumberRepresentationColorInactive)
                .FitChild(GamePieceHelper.CreateNumberVisual(scene, numberPresentation,
                    $"number_{index}", index + 1, 4, baseColor, 2, true), (numberPresentation == NumberPresentation.Grayscale) ? 0.5f : 0.825f)
                .AddCollider()
                .Complete();

            CMDropTarget dropTarget = result.AddComponent<CMDropTarget>();
            result.gameObject.AddComponent<CMData>().SetData(storyIndexKey, index);

            return dropTarget;
        }

        private CMInteractable CreateValidationButton()
        {
            CMInteractable button = null;
            // The helper hands the button back through the callback, and the next line uses it at
            // once, so the callback has to run before this call returns.
            GamePieceHelper.CreateValidationButton(Scene, (interactable) => button = interactable);
            button.transform.position = LayoutHelper.GetRelativePosition(0.5f, 0.1f);
            LayoutHelper.SetRelativeSize(button.gameObject, 0.1f);
            button.OnPointerClick.AddListener(item => ValidateDrops());

            buttonSize = button.transform.localScale;
            
            return button;
        }
    }
}
