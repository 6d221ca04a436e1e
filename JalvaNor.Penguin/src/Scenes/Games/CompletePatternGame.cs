/*
 * Runs a "complete the pattern" round. A row of picture tiles repeats a cycle of images and hides
 * one slot behind a question mark. The player fills that slot by dragging or tapping one of
 * several answer tiles. Setup builds the two layout zones and the catch-all drop target once.
 * StartAssignmentRoutine splits the assignment's images into pattern candidates and extras. Each
 * round then spawns the row, the answers and the divider lines, and animates them in. OnDrop
 * checks a dropped tile's image ID against the gap's and either finishes the round or sends the
 * tile back. CompleteRoundRoutine animates everything out and destroys it so the next round starts
 * empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Components.Layouts;
using JalvaNor.Penguin.Scenes.Games.Components.Sorts;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JalvaNor.Penguin.Audio;

namespace JalvaNor.Penguin.Scenes.Games
{
    public class CompletePatternGame : BaseGame
    {
        /// <summary>
        /// Key in each tile's CMData for its image path; on pattern tiles it is set only for the
        /// gap, so the answer can be compared there.
        /// </summary>
        private const string IMAGE_ID_KEY     = "completepattern.image.id";
        private const string IMAGE_IS_GAP_KEY = "completepattern.image.gap";
        /// <summary>
        /// Holds the answer tile's shadow renderer so it can be faded once the tile is placed in
        /// the gap.
        /// </summary>
        private const string IMAGE_SHADOW_KEY = "completepattern.image.shadow"; //Placeholders for references to shadow object

        /// <summary>
        /// Minimum number of tiles in the pattern row and one more than the number of divider lines
        /// drawn.
        /// </summary>
        private const int PATTERN_GROUP_LENGTH = 6;

        private int         answerCount;
        private int         patternSize;
        private bool        randomGapPosition;
        private CMGroup     patternGroup;
        private CMZone      patternZone;
        private CMGroup     answerGroup;
        private CMZone      answerZone;
        private List<GameObject> patternLines;

        private ManagedRandom   assignmentPatternRandom;
        /// <summary>
        /// Images whose allowed-in-pattern attribute is true; only these can appear in the row.
        /// </summary>
        private List<string>    patternImagePaths;
        /// <summary>
        /// Images that may only appear as distractors among the answers.
        /// </summary>
        private List<string>    additionalImagePaths;

        /// <summary>
        /// Image path shown at the gap slot in the current round; ShowHint uses it to pick a wrong
        /// answer to remove.
        /// </summary>
        private string answerKey;

        private readonly DragHelper dragHelper = new DragHelper();

        public CompletePatternGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml)
            : base(view, scene, bundle, gameXml)
        {
            // Calls view.UIBlockRayCast with false while a tile is dragged and with true once the
            // drag ends.
            dragHelper.OnDragStart += () => view.UIBlockRayCast(false);
            dragHelper.OnDragEnd   += () => view.UIBlockRayCast(true);
        }

        protected override void ReadSettings(XmlElement settingsNode)
        {
            // int.Parse and bool.Parse throw when an attribute is absent, because GetAttribute
            // then returns an empty string.
            answerCount       = int.Parse(settingsNode.GetAttribute("answers"));
            patternSize       = int.Parse(settingsNode.GetAttribute("pattern-size"));
            randomGapPosition = bool.Parse(settingsNode.GetAttribute("randomize-gap-in-pattern"));
        }

        /// <summary>
        /// Each hint removes exactly one wrong answer: the first non-matching tile after shuffling
        /// is disabled and popped out, and the return stops the loop.
        /// </summary>
        public override void ShowHint()
        {
            base.ShowHint();
            StartHintPlaying();

            // The items are copied so that shuffling does not reorder the group itself.
            List<GameObject> answers = new List<GameObject>(answerGroup.Items);
            answers.Shuffle();

            foreach (GameObject answer in answers.Where(answer => ((string) answer.GetComponent<CMData>().GetData(IMAGE_ID_KEY)) != answerKey))
            {
                answer.GetComponent<CMInteractable>().Interactable = false;
                AnimationHelper.PopOut(answer, true)
                    .OnComplete(() => StopHintPlaying(false));
                return;
            }
        }

        public override IEnumerator Setup()
        {
            //The pattern object (on top of the screen) is defined
            GameObject pattern = GetGameObject("pattern");
            // The row gets a linear left-to-right layout in the upper band of the screen, and
            // images are rescaled to fit.
            patternGroup = pattern.AddComponent<CMGroup>();

            patternZone = pattern
                .AddZone()
                .SetFullWidth(0.05f)
                .SetRelativeHeight(VerticalAnchor.CenterTop, 0.3f)
                ;
            patternZone.LayoutBehaviour = new CMLinearLayout
            {
                Direction        = CMLinearLayout.LinearDirection.Right,
                Rescale          = true,
                RelativeSpacing  = 0.05f,
                MaxRelativeSize  = 0.3f,
                FitImages        = true
            };

            //The objects to drag and drop to complete the pattern are defined
            GameObject images = GetGameObject("images");
            // CMRandomSort makes each later answerGroup.Sort call shuffle the answers.
            answerGroup = images.AddComponent<CMGroup>();

            answerGroup.SortBehaviour = new CMRandomSort();
            answerZone = images
                .AddZone()
                .SetFullWidth(0.05f)
                .SetRelativeHeight(VerticalAnchor.CenterBottom, 0.25f, 0.05f)
                ;
            answerZone.LayoutBehaviour = new CMLinearLayout
            {
                Direction        = CMLinearLayout.LinearDirection.Right,
                FitImages        = true,
                Rescale          = true,
                Center           = true,
                RelativeSpacing  = 0.05f,
                MaxRelativeSize  = 0.2f
            };

            // Drops that miss the gap land on this catch-all target and are sent back without
            // counting a mistake.
            Scene.CreateCatchAllDropTarget()
                .OnDropped.AddListener(OnWrongDrop);

            yield break;
        }

        protected override IEnumerator StartAssignmentRoutine()
        {
            // A missing image-list element makes the null-conditional yield null, which leads to
            // the exception below.
            XmlNodeList images = GetRandomAssignment()["image-list"]?.ChildNodes;
            if (images == null)
            {
                throw new NullReferenceException("No images available");
            }

            patternImagePaths = new List<string>();
            additionalImagePaths = new List<string>();
            // Each image element is routed by its allowed-in-pattern flag; its inner text is the
            // asset path.
            foreach (XmlElement e in images)
            {
                if (bool.Parse(e.GetAttribute("allowed-in-pattern")))
                {
                    patternImagePaths.Add(e.InnerText);
                }
                else
                {
                    additionalImagePaths.Add(e.InnerText);
                }
            }

            // The count covers all listed images, pattern and additional together.
            if (images.Count < patternSize)
            {
                throw new ArgumentException("Game needs more images than are provided");
            }           
		
            // Sized to the pattern candidates, so every GetRandom result here indexes
            // patternImagePaths.
            assignmentPatternRandom = new ManagedRandom(patternImagePaths.Count);

            yield break;
        }

        protected override IEnumerator StartRoundRoutine()
        {
            // By default the gap is the last of the six slots (index 5); when randomized, Unity's
            // integer Range excludes the upper bound, giving 0 to 5.
            int gapPosition = PATTERN_GROUP_LENGTH - 1;
            if (randomGapPosition)
            {
                gapPosition = UnityEngine.Random.Range(0, PATTERN_GROUP_LENGTH);
            }

            //Create pattern output: add images to pattern
            HashSet<string> patternImages = new HashSet<string>();
            // Draws go into a set, so repeats collapse. With pattern-size 3, draws A, B, A leave
            // the cycle {A, B}.
            for (int i = 0; i < patternSize; i++)
            {
                //image can occure multiple times in the pattern
                patternImages.Add(patternImagePaths[assignmentPatternRandom.GetRandom()]);
            }

            //Create answer output: all the pattern images are to be added to the answer as well, as also other random images
            HashSet<string> answerImages = new HashSet<string>(patternImages);
            List<string> randomAnswers = new List<string>(patternImagePaths);
            randomAnswers.AddRange(additionalImagePaths);
            ManagedRandom answerRandoms = new ManagedRandom(randomAnswers.Count);
            while (answerImages.Count < answerCount)
            {
                answerImages.Add(randomAnswers[answerRandoms.GetRandom()]);
            }

            //If there are less pictures in the answer then pictures in the pattern, the rest is filled with randoms.
            //Add to the pattern group. This arranges the images/answer with the right index in the group.
            int counter = 0;
            // Each outer pass adds every distinct image in set order. The row therefore grows in
            // whole cycles and can run past PATTERN_GROUP_LENGTH. With two images A and B, the
            // row is A B A B A B, and the default gap at index 5 makes B the answerKey.
            while (counter < PATTERN_GROUP_LENGTH)
            {
                foreach (string patternImage in patternImages)
                {
                    // Each sprite is loaded asynchronously, and the coroutine waits for it before
                    // spawning the tile.
                    AssetRequest<Sprite> request = Bundle.LoadAsset<Sprite>(patternImage);
                    yield return request;
                    Sprite sprite = request.Asset;

                    // The image that would have been at the gap slot becomes the answer the player
                    // must find.
                    if (counter == gapPosition)
                    {
                        answerKey = patternImage;
                    }

                    patternGroup.Add(SpawnPattern(patternImage, sprite, counter, counter == gapPosition));

                    counter++;
                }
            }

            //Add to the answer group. this starts shuffled. When the player is done, the answer is sorted (with sorting of the answer group)
            counter = 0;
            foreach (string answerImage in answerImages)
            {
                AssetRequest<Sprite> request = Bundle.LoadAsset<Sprite>(answerImage);
                yield return request;

                Sprite sprite = request.Asset;
                // The counter only gives each answer a distinct object name; the final order comes
                // from the random sort later.
                answerGroup.Add(SpawnDragImage(answerImage, sprite, counter));

                counter++;
            }

            // Laying out both zones first means tile positions and bounds are final before the
            // divider lines are measured from them.
            patternZone.Layout();
            answerZone.Layout();

            //Dividerlines between pattern objects
            float lineHeight = LayoutHelper.GetGameHeight() * 0.01f;
            // Five lines join items 0–5. The while loop above always spawns at least six items, so
            // Items[i + 1] is present; any tiles past the sixth get no line.
            patternLines = new List<GameObject>(PATTERN_GROUP_LENGTH - 1);
            for(int i = 0; i < PATTERN_GROUP_LENGTH - 1; i++)
            {
                SpriteRenderer lineRenderer = null;
                GameObject line = GamePieceFactory.Create(Scene, "line")
                    .AddImage(ContentFlags.Sliced | ContentFlags.Block, 9, r => lineRenderer = r)
                    .Complete()
                    ;

                GameObject leftObject = patternGroup.Items[i];
                GameObject rightObject = patternGroup.Items[i + 1];
                Renderer leftRenderer = leftObject.GetComponent<Renderer>();
                Renderer rightRenderer = rightObject.GetComponent<Renderer>();
                Vector3 leftPosition = leftObject.transform.position;
                Vector3 rightPosition = rightObject.transform.position;

                // Line length equals the distance between centres, minus both half-widths, plus
                // half the line thickness. Example: centres at x 0 and 3, half-widths 1 each and
                // thickness 0.2 give 3 − 2 + 0.1 = 1.1, centred at x 1.5.
                lineRenderer.size = new Vector2
                (
                    (rightPosition.x - leftPosition.x) - (leftRenderer.bounds.extents.x + rightRenderer.bounds.extents.x) + lineHeight / 2.0f,
                    lineHeight);
                lineRenderer.transform.position = (leftPosition + rightPosition) / 2.0f;
                patternLines.Add(line);
            }

			// A non-gap tile's scale is used as the drag scale, so a dragged answer matches the
			// size of the row's pictures.
			float answerElementScale = patternGroup.Items.First(pattern => pattern.GetComponent<CMDropTarget>() == null).transform.localScale.y;
            foreach (GameObject dragItem in answerGroup)
            {
                DragHelper.RegisterDragScale(dragItem, dragItem.transform.localScale, Vector3.one * answerElementScale);
            }

			//Interleave the pattern items with the divider lines
            List<GameObject> collectiveGroupGameObjects = new List<GameObject>();
            for (int i = 0; i < patternGroup.Items.Count; i++)
            {
                collectiveGroupGameObjects.Add(patternGroup.Items[i]);
                if (i < patternLines.Count)
                {
                    collectiveGroupGameObjects.Add(patternLines[i]);
                }
            }

            // Sorting reshuffles the answers and the second layout places them. Start positions
            // are recorded only afterwards, so wrong drops return tiles to these shuffled places.
            answerGroup.Sort();
            answerZone.Layout();

            foreach (GameObject go in answerGroup)
            {
                DragHelper.RegisterStartPosition(go);
            }

            // The row and its lines pop in with the pop-in sound, then all answers pop in
            // together; the hint is enabled only once this sequence finishes.
            yield return DOTween.Sequence().AppendCustomAnimation(collectiveGroupGameObjects, new PopAnimation().PlayAudioForEachPop<PopAnimation>(Sounds.Instance.PopIn, patternLines)) 
                                           .InsertAudio(Sounds.Instance.PopIn)
                                           .AppendCustomAnimation(answerGroup, new PopAnimation{Sequence = Helpers.Animation.AnimationSequence.Simultaneous})
                                           .WaitForCompletion()
								;

            EnableHint();
        }

        protected override IEnumerator CompleteRoundRoutine()
        {
            // Answers are locked first so no drop or tap can start during the exit animation.
            foreach (GameObject answerItem in answerGroup)
            {
                answerItem.GetComponent<CMInteractable>().Interactable = false;
            }

			//Attempt at placing the pattern lines on the back
			List<GameObject> collectiveGroupGameObjects = new List<GameObject>();
            for (int i = 0; i < patternGroup.Items.Count; i++)
            {
                collectiveGroupGameObjects.Add(patternGroup.Items[i]);
                if (i < patternLines.Count)
                {
                    collectiveGroupGameObjects.Add(patternLines[i]);
                }
            }
			
            // Answers pop out together with the pop-out sound, while the row items and lines
            // shrink one after another at the same time.
            Sequence sequence = DOTween.Sequence()
                                       .InsertAudio(Sounds.Instance.PopOut)
                                       .AppendCustomAnimation(answerGroup, new PopAnimation{Sequence = Helpers.Animation.AnimationSequence.Simultaneous, Type = Helpers.Animation.AnimationType.Out});

            float delay = 0;
            foreach (GameObject go in collectiveGroupGameObjects)
            {
                var duration = AnimationHelper.RandomDuration;
                sequence.Insert(delay, go.transform
                                         .DOScale(0, duration)
                                         .SetEase(Ease.InBack));

                // Each next shrink starts a third of the way into the previous one, minus a random
                // amount, so the shrinks overlap in a ripple.
                delay += duration * 0.33f - AnimationHelper.RandomDelay;
            }

            yield return sequence.WaitForCompletion();

            // The drag helper is cleared before the tiles are destroyed; it is refilled by
            // SpawnDragImage in the next round.
            dragHelper.Clear();

            answerGroup.DestroyAndClear();

            patternGroup.DestroyAndClear();

            // Lines are not in any group, so they must be destroyed by hand, and the list is
            // cleared for the next round.
            foreach (GameObject os in patternLines)
            {
                Destroy(os);
            }

            patternLines.Clear();
        }

        /// <summary>
        /// A tap acts like a drag to the gap: the tile is moved there in drag scale, and then
        /// OnDrop is called as if it had been dropped.
        /// </summary>
        private void OnItemTap(GameObject item)
        {
            item.GetComponent<CMInteractable>().Interactable = false;

            // Only the gap tile carries a CMDropTarget, so this finds the gap.
            CMDropTarget target = patternGroup.Items.Find(o => o.GetComponent<CMDropTarget>() != null)
                                                    .GetComponent<CMDropTarget>()
                                                    ;

            dragHelper.StartDrag(item);
            DragHelper.ToDragScale(item);

            DOTween.Sequence()
                   .Append(AnimationHelper.DoShortMove(item, target.transform.position))
                   .AppendCallback
                   (
                       () =>
                       {
                           dragHelper.StopDrag(item);
                           OnDrop(item.GetComponent<CMDraggable>(), target);
                       }
                   );
        }

        /// <summary>
        /// Decides a drop on the gap. A match ends the round; a mismatch counts a mistake and sends
        /// the tile back.
        /// </summary>
        private void OnDrop(CMDraggable image, CMDropTarget pattern)
        {
            image.GetComponent<CMInteractable>().Interactable = false;

            // Compares the dropped tile's image path with the gap's stored path (SpawnPattern
            // stores it only on the gap).
            if ((string) image.GetComponent<CMData>().GetData(IMAGE_ID_KEY) == (string) pattern.GetComponent<CMData>().GetData(IMAGE_ID_KEY)) /* Correct */
            {
                // Every answer is locked so no second answer can be dropped while the correct one
                // settles.
                foreach (GameObject item in answerGroup)
                {
                    item.GetComponent<CMInteractable>(true).Interactable = false;
                }

                AnimationHelper.DoShortMove(image.gameObject, pattern.transform.position)
                    .OnComplete
                (
                    () =>
                    {
                        answerGroup.Remove(image.gameObject);
                        // Parenting the tile to the gap makes it part of the row, so it shrinks
                        // with the row in CompleteRoundRoutine.
                        image.transform.SetParent(pattern.transform);
                        SpriteRenderer shadowRenderer = image.GetComponent<CMData>(true).GetData(IMAGE_SHADOW_KEY, (SpriteRenderer) null);
                        if (shadowRenderer != null)
                        {
                            shadowRenderer.DOFade(0, 0.3f);
                        }

                        // Scene.Player's local scale is set to the placed tile's world scale.
                        Scene.Player.transform.localScale = image.transform.lossyScale;

                        Sequence sequence = DOTween.Sequence();
                        float    delay    = 0;
                        // Positive feedback plays on every row item with small random offsets, and
                        // the round completes only after all of them end.
                        foreach (GameObject item in patternGroup.Items)
                        {
                            sequence.Insert(delay, ShowPositiveFeedback(item));
                            delay += AnimationHelper.RandomOffset;
                        }

                        sequence.OnComplete(CompleteRound);
                    }
                );

                // Removing the tile's collider and disabling the gap's collider and drop target
                // stop any further drops or taps on the solved gap.
                Destroy(image.GetComponent<Collider2D>());

                pattern.enabled = false;
                pattern.GetComponent<Collider2D>().enabled = false;

                DisableHint();
            }
            else /* Incorrect */
            {
                // A wrong tile flies to the gap, shows negative feedback, then returns to its
                // start position and scale together. It becomes usable again only at the end.
                DOTween.Sequence()
                    .Append(AnimationHelper.DoShortMove(image.gameObject, pattern.transform.position))
                    .Append(AnimationHelper.ShowNegativeFeedback(image.gameObject))
                    .Append(DragHelper.ReturnToStartPosition(image.gameObject))
                    .Join(DragHelper.ReturnToStartScale(image.gameObject))
                    .OnComplete(() => image.GetComponent<CMInteractable>().Interactable = true);

                RegisterMistake();
            }
        }

        /// <summary>
        /// Builds one row tile. The gap gets a hidden base image, a faint question mark, an
        /// outline, a collider and a drop target. The other tiles show the picture on a round base.
        /// </summary>
        private GameObject SpawnPattern(string id, Sprite sprite, int index, bool isGap)
        {
            GamePieceFactory pattern = GamePieceFactory.Create(Scene, $"pattern_{index}")
                .SetSortingOrder(10);

            if (isGap)
            {
                pattern.AddImage(ContentFlags.Round | ContentFlags.Fat, 10, renderer => renderer.enabled = false)
                       .FitChild(Scene.CreateLetterVisual("question", '?', new Color(1, 1, 1, 0.5f), 10, GamePieceHelper.Font.Number), 0.8f)
                       .AddOutline(null)
                       .AddCollider();
            }
            else
            {
                pattern.AddImage(ContentFlags.Round | ContentFlags.Big, 10)
                       .FitChild(GamePieceFactory.Create(Scene, "visual")
                                                 .AddImage(sprite, 20), 
                                 0.8f);
            }

            GameObject wrapper = pattern.Complete();

            CMData data = wrapper.AddComponent<CMData>();
            data.SetData(IMAGE_IS_GAP_KEY, isGap);
            // Only the gap stores its image ID, which is what OnDrop compares against.
            if (isGap)
            {
                wrapper.AddComponent<CMDropTarget>()
                    .OnDropped.AddListener(OnDrop);
                data.SetData(IMAGE_ID_KEY, id);
            }

            return wrapper;
        }

        /// <summary>
        /// Builds a draggable answer tile with a shadow. It registers the tile for dragging and for
        /// tap handling, and stores its image ID and shadow renderer for OnDrop.
        /// </summary>
        private GameObject SpawnDragImage(string id, Sprite sprite, int index)
        {
            SpriteRenderer shadowRenderer = null;
            GameObject wrapper = GamePieceFactory.Create(Scene, $"image_{index}")
                .AddImage(ContentFlags.Round | ContentFlags.Big, 10)
                .AddShadow(renderer => shadowRenderer = renderer)
                .MakeDragItem()
                .SetSortingOrder(20)
                .FitChild(GamePieceFactory.Create(Scene, "visual").AddImage(sprite, 10), 0.8f)
                .Complete();

            wrapper.GetComponent<CMInteractable>(true)
                .OnPointerClick.AddListener(OnItemTap);

            dragHelper.AddDragItem(wrapper);

            CMData data = wrapper.GetComponent<CMData>(true);
            data.SetData(IMAGE_ID_KEY,     id);
            data.SetData(IMAGE_SHADOW_KEY, shadowRenderer);

            return wrapper;
        }

        /// <summary>
        /// Handles drops on the catch-all target: the tile goes back to its start position and
        /// scale, with no feedback and no mistake counted.
        /// </summary>
        private static void OnWrongDrop(CMDraggable image, CMDropTarget backdrop)
        {
            DOTween.Sequence()
                   .Append(DragHelper.ReturnToStartPosition(image.gameObject))
                   .Join(DragHelper.ReturnToStartScale(image.gameObject));
        }
    }
}
