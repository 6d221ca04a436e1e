/*
 * Runs a picture-assembly round in which draggable pieces are matched to hidden targets over a
 * large picture. StartAssignmentRoutine reads a random assignment from the game XML into PartData
 * records. StartRoundRoutine loads the sprites, picks partCount distinct parts, and spawns one
 * piece and one invisible drop target per part; each pair shares an integer id stored in CMData.
 * PartLayout places the targets over the picture. Drops are judged by matching ids, and each
 * correct piece is destroyed, so the round completes once partGroup is empty. Setup must run
 * before any round because it creates the groups, zones, catch-all target and particle systems.
 */
#region

using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Components.Layouts;
using JalvaNor.Penguin.Scenes.Games.Components.Sorts;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using Animation = JalvaNor.Penguin.Scenes.Games.Helpers.Animation;
using Sounds = JalvaNor.Penguin.Audio.Sounds;

#endregion

namespace JalvaNor.Penguin.Scenes.Games
{
    /// <summary>
    ///     Game of building a picture with the right pieces
    /// </summary>
    public class PartOfPictureGame : BaseGame
    {
        /// <summary>
        /// CMData keys. PART_DATA_KEY holds the PartData and PART_KEY holds the int id that pairs a
        /// piece with its drop target. The START_ keys store where a piece sits in the column after
        /// layout, and REAL_SCALE_KEY stores the scale that matches the piece's size on the
        /// picture.
        /// </summary>
        private const string PART_DATA_KEY = "partofpicture.data";
        private const string PART_KEY = "partofpicture.id";
        private const string START_POSITION_KEY = "partofpicture.startpos";
        private const string START_SCALE_KEY = "partofpicture.startscale";
        private const string REAL_SCALE_KEY = "partofpicture.realscale";
        private const float IMAGE_RELATIVE_WIDTH = 0.6f;
        /// <summary>
        /// Drag audio is off here; the tap sound comes from the OnBeginDrag listener that
        /// StartRoundRoutine adds.
        /// </summary>
        private readonly DragHelper dragHelper = new DragHelper
        {
            UseAudio = false
        };
        /// <summary>
        /// Read from the "parts" setting; it must not exceed an assignment's part count, which
        /// StartAssignmentRoutine checks.
        /// </summary>
        private int partCount;
        private GameObject bigImage;
        private CMGroup partGroup;
        private CMZone partZone;
        private CMGroup dropGroup;
        private CMZone dropZone;
        private ParticleSystem circleParticles;
        private ParticleSystem circleParticlesImage;
        private Assignment assignment;

        /// <summary>
        ///     Creates the game
        /// </summary>
        public PartOfPictureGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml) : base(view, scene, bundle, gameXml)
        {
            // The two handlers turn view UI ray-cast blocking off for the length of each drag and
            // restore it when the drag ends.
            dragHelper.OnDragStart += () => { view.UIBlockRayCast(false); };
            dragHelper.OnDragEnd += () => { view.UIBlockRayCast(true); };
        }

        public override void ShowHint()
        {
            base.ShowHint();
            StartCoroutine(ShowHintRoutine());
        }

        /// <summary>
        /// Picks a random remaining piece and finds the target with the same id. Particles then
        /// play at both spots and the routine waits for them. If no target matches, the hint stops
        /// at once without particles.
        /// </summary>
        private IEnumerator ShowHintRoutine()
        {
            StartHintPlaying();
            var part = partGroup.Items.GetRandom();
            GameObject dropPart = null;
            var index = (int) part.GetComponent<CMData>().GetData(PART_KEY);
            foreach (var target in dropGroup)
            {
                if ((int) target.GetComponent<CMData>().GetData(PART_KEY) == index)
                {
                    dropPart = target;
                }
            }

            if (dropPart != null)
            {
                circleParticles.transform.position = part.transform.position;
                circleParticlesImage.transform.position = dropPart.transform.position;
                circleParticles.Play();
                circleParticlesImage.Play();

                // Waits 10% past the emitter duration so the effect has finished before
                // StopHintPlaying runs.
                yield return new WaitForSeconds(circleParticles.main.duration * 1.1f);
            }

            StopHintPlaying(true);
        }

        protected override void ReadSettings(XmlElement settingsNode)
        {
            // int.Parse throws if the attribute is missing or not an integer.
            partCount = int.Parse(settingsNode.GetAttribute("parts"));
        }

        public override IEnumerator Setup()
        {
            var parts = GetGameObject("parts");
            partGroup = parts.AddComponent<CMGroup>();
            partGroup.SortBehaviour = new CMRandomSort();

            // The pieces sit in a column down the left quarter of the screen with 5% margins.
            // Rescale is on, so the layout changes piece scales, which is why the start scale is
            // read only after partZone.Layout().
            partZone = LayoutHelper.AddZone(parts)
                                   .SetFullHeight(0.05f)
                                   .SetRelativeWidth(HorizontalAnchor.Left, 0.25f, 0.05f);
            partZone.LayoutBehaviour = new CMLinearLayout
            {
                Center = true,
                RelativeSpacing = 0.05f,
                FitImages = false,
                Direction = CMLinearLayout.LinearDirection.Down,
                Rescale = true
            };

            var dropZones = GetGameObject("drop zones");
            dropGroup = dropZones.AddComponent<CMGroup>();

            // PartLayout places targets by their normalized rects. The zone's size and position
            // are set per round from the picture.
            dropZone = LayoutHelper.AddZone(dropZones);
            dropZone.LayoutBehaviour = new PartLayout();

            // Takes drops that land on no specific target; InspectDrop then checks overlap with
            // the correct target itself.
            var catchAllTarget = GamePieceHelper.CreateCatchAllDropTarget(Scene);
            catchAllTarget.OnDropped.AddListener(InspectDrop);

            /*
             * Particle effects.
             */

            circleParticles = Scene.GetInstance<ParticleSystem>(
                Scene.Assets.CircleParticles,
                Scene.transform);

            circleParticlesImage = Scene.GetInstance<ParticleSystem>(
                Scene.Assets.CircleParticles,
                Scene.transform);

            if (circleParticles != null)
            {
                circleParticles.GetComponent<Renderer>().sortingLayerName = "Front";
            }

            if (circleParticlesImage != null)
            {
                circleParticlesImage.GetComponent<Renderer>().sortingLayerName = "Front";
            }

            yield break;
        }

        protected override IEnumerator StartAssignmentRoutine()
        {
            // Reference width and height are the pixel space that the part rectangles are given
            // in. They are parsed with the invariant culture so "." is the decimal separator; a
            // missing image-list makes float.Parse throw.
            var assignmentNode = GetRandomAssignment();
            assignment = new Assignment {ImagePath = assignmentNode["main-image"]?.InnerText};

            var imageList = assignmentNode["image-list"];
            var referenceWidth = float.Parse(imageList?.GetAttribute("reference-width"), CultureInfo.InvariantCulture);
            var referenceHeight = float.Parse(imageList?.GetAttribute("reference-height"), CultureInfo.InvariantCulture);

            // Each child node is cast to XmlElement, and each one becomes a PartData with its rect
            // normalized by the reference size.
            foreach (XmlElement element in imageList?.ChildNodes)
            {
                assignment.Parts.Add(new PartData(referenceWidth, referenceHeight, element));
            }

            // This guarantees enough distinct parts for the HashSet loop in StartRoundRoutine to
            // finish.
            if (assignment.Parts.Count < partCount)
            {
                throw new System.ArgumentException("Assignment needs more images than are provided");
            }

            yield break;
        }

        protected override IEnumerator StartRoundRoutine()
        {
            var mainImageRequest = Bundle.LoadAsset<Sprite>(assignment.ImagePath);
            yield return mainImageRequest;

            SpriteRenderer imageRenderer = null;
            // The picture gets a border child and a shadow in the "Back" layer at orders -2 and
            // -3, behind the image at -1. The image renderer is captured by the first callback so
            // both can use its aspect ratio. For example, an image size of (4,3) normalizes to
            // (0.8,0.6), giving (16,12).
            bigImage = GamePieceFactory.Create(Scene, "image")
                                       .AddImage(mainImageRequest.Asset, 0, renderer => imageRenderer = renderer)
                                       .SetSortingOrder(-1)
                                       .FitChild(GamePieceFactory.Create(Scene, "border")
                                                                 .AddImage(ContentFlags.Big | ContentFlags.Sliced | ContentFlags.Square,
                                                                           -2,
                                                                           renderer =>
                                                                           {
                                                                               renderer.sortingLayerName = "Back";
                                                                               renderer.size = imageRenderer.size.normalized * 20.0f;
                                                                           })
                                                                 .SetSortingOrder(-2)
                                                                 .AddShadow(renderer =>
                                                                 {
                                                                     renderer.sortingLayerName = "Back";
                                                                     renderer.sortingOrder = -3;
                                                                     renderer.size = imageRenderer.size.normalized * 20.0f;
                                                                 }),
                                                 1.03f)
                                       .Complete();
            // Scales the picture to letterbox-fit 60% of the game width by 90% of its height, then
            // parks it off screen for the slide-in.
            bigImage.transform.localScale = Vector3.one * LayoutHelper.GetImageFitSizeLetterBox(bigImage.GetComponent<SpriteRenderer>(),
                                                                                                Vector2.Scale(LayoutHelper.GetGameSize(),
                                                                                                              new Vector2(IMAGE_RELATIVE_WIDTH, 0.9f)));
            bigImage.transform.position = GetImagePositionOffscreen();

            // Uses the world bounds of the scaled image alone, without the border, so targets line
            // up with the visible picture.
            var referenceSize = (Vector2) imageRenderer.bounds.size;
            dropZone.Size = referenceSize;

            // GetRandom may repeat a part, but the set ignores repeats until partCount distinct
            // parts are held. PartData does not override equality, so records are compared by
            // reference.
            var parts = new HashSet<PartData>();
            while (parts.Count < partCount)
            {
                parts.Add(assignment.Parts.GetRandom());
            }

            var index = 0;
            foreach (var part in parts)
            {
                var partImageRequest = Bundle.LoadAsset<Sprite>(part.ImagePath);
                yield return partImageRequest;

                // The piece and its target get the same index, and that index is what later drop
                // checks compare.
                partGroup.Add(SpawnPart(part, partImageRequest.Asset, referenceSize, index));
                dropGroup.Add(SpawnDropZone(part, index));
                index++;
            }

            foreach (var part in partGroup)
            {
                // Recorded before partZone.Layout rescales the pieces. This is the
                // picture-matching scale from SpawnPart, which the drag-start listener restores so
                // a dragged piece shows its true size.
                part.GetComponent<CMData>().SetData(REAL_SCALE_KEY, part.transform.localScale);
                part.GetComponent<CMDraggable>().OnBeginDrag.AddListener(nope =>
                {
                    AudioManager.Instance.PlayAudio(Sounds.Instance.ButtonTap);
                });
            }

            // Layout must come before the START_ values are read, because they record the column
            // position and scale.
            partZone.Layout();
            dropZone.Layout();

            foreach (var part in partGroup)
            {
                part.GetComponent<CMData>().SetData(START_SCALE_KEY, part.transform.localScale);
                part.GetComponent<CMData>().SetData(START_POSITION_KEY, part.transform.position);

                dragHelper.AddDragItem(part);
            }

            // The picture slides to a right-anchored spot while all pieces pop in together, and
            // the routine waits for both.
            var destination = LayoutHelper.GetRelativePosition(HorizontalAnchor.Right, VerticalAnchor.CenterTop, 0.35f, 0.0f);
            yield return AnimationHelper.AppendCustomAnimation(DOTween.Sequence()
                                                                      .Append(AnimationHelper.DoDefaultMove(bigImage, destination)),
                                                               partGroup,
                                                               new PopAnimation(0.0f, Animation.AnimationSequence.Simultaneous, Animation.AnimationType.In))
                                        .WaitForCompletion();

            // Moves the drop zone to the picture's final position once the slide has ended.
            dropZone.transform.position = bigImage.transform.position;

            // Hints are enabled only after pieces and targets are in place.
            EnableHint();
        }

        protected override IEnumerator CompleteRoundRoutine()
        {
            // Slides the picture off screen and returns at once. The picture, pieces, targets and
            // drag items are destroyed only when the move completes.
            AnimationHelper.DoDefaultMove(bigImage, GetImagePositionOffscreen())
                           .OnComplete(() =>
                           {
                               Destroy(bigImage);
                               partGroup.DestroyAndClear();
                               dropGroup.DestroyAndClear();
                               dragHelper.Clear();
                           });
            yield break;
        }

        private Vector3 GetImagePositionOffscreen()
        {
            // Serves as both the start point of the slide-in and the end point of the slide-out.
            return LayoutHelper.GetRelativePosition(1.5f, 0.5f);
        }

        /// <summary>
        /// Handles drops on the catch-all target. A drop succeeds only if the piece's collider
        /// bounds intersect those of the target with the same id. Otherwise the piece is sent back
        /// and a mistake is counted.
        /// </summary>
        private void InspectDrop(CMDraggable part, CMDropTarget target)
        {
            var index = (int) part.GetComponent<CMData>().GetData(PART_KEY);
            var dropTarget = dropGroup.Items.FirstOrDefault(dg => (int) dg.GetComponent<CMData>().GetData(PART_KEY) == index)?.GetComponent<CMDropTarget>();

            if (dropTarget != null && part.Collider2D.bounds.Intersects(dropTarget.Collider2D.bounds))
            {
                DropSuccess(part, dropTarget);
            }
            else
            {
                WrongDrop(part, target);
                RegisterMistake();
            }
        }

        /// <summary>
        /// Handles drops on a specific target by comparing ids. For example, piece id 2 dropped on
        /// target id 3 fails.
        /// </summary>
        private void OnDrop(CMDraggable part, CMDropTarget target)
        {
            if ((int) part.GetComponent<CMData>().GetData(PART_KEY) == (int) target.GetComponent<CMData>().GetData(PART_KEY))
            {
                DropSuccess(part, target);
            }
            else
            {
                WrongDrop(part, target);
                RegisterMistake();
            }
        }

        /// <summary>
        /// Disables the target collider and the piece's interaction so neither can take part again.
        /// The piece then moves onto the target, gets positive feedback and fades over 0.3 s. It is
        /// removed from partGroup before CheckEndGame, so the count reflects this drop.
        /// </summary>
        private void DropSuccess(CMDraggable part, CMDropTarget target)
        {
            target.Collider2D.enabled = false;
            part.GetComponent<CMInteractable>().Interactable = false;
            var seq = DOTween.Sequence()
                             .Append(AnimationHelper.DoShortMove(part.gameObject, target.transform.position))
                             .Append(ShowPositiveFeedback(part.gameObject))
                             .Append(part.GetComponent<SpriteRenderer>().DOFade(0.0f, 0.3f));

            seq.OnComplete(() =>
            {
                dragHelper.RemoveDragItem(part.gameObject);
                partGroup.Remove(part.gameObject);
                Destroy(part.gameObject);
                CheckEndGame();
            });
        }

        /// <summary>
        /// Returns the piece to the "Default" layer it leaves when a drag begins in "Front".
        /// Interaction is blocked while it shakes and then moves back to its stored column
        /// position, with the rescale joined to the move.
        /// </summary>
        private static void WrongDrop(CMDraggable part, CMDropTarget target)
        {
            part.GetComponent<SpriteRenderer>().sortingLayerName = "Default";
            var seq = DOTween.Sequence()
                             .OnStart(() => { part.GetComponent<CMInteractable>().Interactable = false; })
                             .Append(AnimationHelper.ShowNegativeFeedback(part.gameObject))
                             .Append(AnimationHelper.DoShortMove(part.gameObject, (Vector3) part.GetComponent<CMData>().GetData(START_POSITION_KEY)))
                             .Join(part.transform.DOScale((Vector3) part.GetComponent<CMData>().GetData(START_SCALE_KEY), 0.3f));

            // Interaction comes back only after the return animation has finished.
            seq.OnComplete(() => { part.GetComponent<CMInteractable>().Interactable = true; });
        }

        private void CheckEndGame()
        {
            // When the last piece has been removed, the round completes after a 2 s delay.
            if (partGroup.Items.Count <= 0)
            {
                CompleteRoundDelayed(2.0f);
            }
        }

        #region Spawners

        /// <summary>
        /// The scale letterbox-fits the sprite into the part's share of the picture. For example, a
        /// picture size of (8,6) and a rect size of (0.25,0.5) give a box of (2,3).
        /// </summary>
        private GameObject SpawnPart(PartData partData, Sprite sprite, Vector2 referenceSize, int id)
        {
            var part = GamePieceFactory.Create(Scene, "part")
                                       .AddImage(sprite, 10)
                                       .AddCollider()
                                       .Complete();
            part.transform.localScale = Vector3.one *
                                        LayoutHelper.GetImageFitSizeLetterBox(part.GetComponent<SpriteRenderer>(), Vector2.Scale(referenceSize, partData.Rect.size));
            part.AddComponent<CMInteractable>();

            part.AddComponent<CMDraggable>().OnBeginDrag.AddListener(dragged =>
            {
                dragged.GetComponent<SpriteRenderer>().sortingLayerName = "Front";
                dragged.transform.DOScale((Vector3) dragged.GetComponent<CMData>().GetData(REAL_SCALE_KEY), 0.3f);
            });

            var data = part.AddComponent<CMData>();
            data.SetData(PART_DATA_KEY, partData);
            data.SetData(PART_KEY, id);

            return part;
        }

        /// <summary>
        /// Targets use a square sprite with its renderer disabled, so only the collider acts.
        /// PartLayout sets the size of both.
        /// </summary>
        private GameObject SpawnDropZone(PartData partData, int id)
        {
            var target = GamePieceFactory.Create(Scene, "drop zone")
                                         .AddImage(ContentFlags.Square, 10, renderer => renderer.enabled = false)
                                         .AddCollider()
                                         .Complete();
            target.AddComponent<CMDropTarget>().OnDropped.AddListener(OnDrop);

            var data = target.AddComponent<CMData>();
            data.SetData(PART_DATA_KEY, partData);
            data.SetData(PART_KEY, id);

            return target;
        }

        #endregion

        #region Assignment Classes

        /// <summary>
        /// Holds the main image path and every part the assignment lists; rounds draw their subset
        /// from Parts.
        /// </summary>
        private class Assignment
        {
            public string ImagePath;
            public readonly List<PartData> Parts = new List<PartData>();
        }

        private class PartData
        {
            public readonly string ImagePath;
            public readonly Rect Rect;

            /// <summary>
            /// Converts a pixel rectangle into a normalized centre with y flipped, treating x,y as
            /// the top-left corner in y-down pixels. For example, with a reference of 800x600 and
            /// x=200, y=150, w=200, h=300, width is 0.25 and height is 0.5. The centre x is then
            /// 0.25+0.125=0.375, and the centre y is 1-(0.25+0.25)=0.5.
            /// </summary>
            public PartData(float referenceWidth, float referenceHeight, XmlElement node)
            {
                var width = float.Parse(node.GetAttribute("w"), CultureInfo.InvariantCulture) / referenceWidth;
                var height = float.Parse(node.GetAttribute("h"), CultureInfo.InvariantCulture) / referenceHeight;
                Rect = new Rect
                {
                    width = width,
                    height = height,
                    x = float.Parse(node.GetAttribute("x"), CultureInfo.InvariantCulture) / referenceWidth + width / 2.0f,
                    y = 1.0f - (float.Parse(node.GetAttribute("y"), CultureInfo.InvariantCulture) / referenceHeight + height / 2.0f)
                };
                ImagePath = node.InnerText;
            }
        }

        /// <summary>
        /// Puts each target at the zone position plus rect centre times zone size, minus half the
        /// zone size. For example, a zone of 8x6 at the origin with a centre of (0.375,0.5) gives
        /// (3,3)-(4,3)=(-1,0). The scale resets to one, the renderer size becomes the zone size
        /// times the rect size, and the collider copies the renderer bounds.
        /// </summary>
        private class PartLayout : CMLayout
        {
            public override void Layout(CMZone zone, IList<GameObject> items)
            {
                foreach (var part in items)
                {
                    var data = (PartData) part.GetComponent<CMData>().GetData(PART_DATA_KEY);
                    part.transform.position = zone.transform.position + new Vector3(data.Rect.x * zone.Width, data.Rect.y * zone.Height) -
                                              new Vector3(zone.Width, zone.Height) * 0.5f;
                    part.transform.localScale = Vector3.one;

                    var imageRenderer = part.GetComponent<SpriteRenderer>();
                    imageRenderer.size = Vector3.Scale(zone.Size, data.Rect.size);
                    part.GetComponent<BoxCollider2D>().size = imageRenderer.bounds.size;
                }
            }
        }

        #endregion
    }
}
