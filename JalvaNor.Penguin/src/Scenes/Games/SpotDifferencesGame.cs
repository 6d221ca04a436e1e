/*
 * Runs one spot-the-differences round: an assignment from the game XML supplies two images plus a
 * list of areas, and invisible tappable areas are laid over both images at positions scaled from a
 * reference size. Setup builds the image containers, borders, area groups, a catch-all wrong-tap
 * target and two hint particle systems. StartAssignmentRoutine parses the areas into
 * DifferenceData. StartRoundRoutine then loads the sprites, sizes the zones to the fitted images
 * and couples each left/right area pair in a MatchPair. A tap on either area of a pair marks both
 * as found and reports to MatchFound, which advances progress and completes the round once no
 * hidden pair remains; taps that reach the catch-all target count as mistakes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Components.Layouts;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games
{
    public sealed class SpotDifferencesGame: BaseGame
    {
        /// <summary>
        /// Key under which each area's CMData stores its DifferenceData; DifferenceLayout reads it
        /// back to place and size the area.
        /// </summary>
        private const string DIFFERENCE_DATA_KEY =  "spotdifferences.data";
        /// <summary>
        /// Key under which each area's CMData stores its MatchPair; ShowHintRoutine reads it to go
        /// from a random area to its pair.
        /// </summary>
        private const string MATCH_PAIR_KEY =       "spotdifferences.pair";
        
        /// <summary>
        /// Created once in the constructor, sized to the area count at round start, and advanced
        /// once per MatchFound call.
        /// </summary>
        private readonly SpotDifferences.SpotDifferencesProgress progress;

        private SpriteRenderer leftImage;
        private SpriteRenderer rightImage;
        private SpriteRenderer leftBorder;
        private SpriteRenderer rightBorder;
        private CMGroup leftDifferenceGroup;
        private CMZone leftDifferenceZone;
        private CMGroup rightDifferenceGroup;
        private CMZone rightDifferenceZone;
        private ParticleSystem circleParticlesLeft;
        private ParticleSystem circleParticlesRight;
        private Assignment assignment;
        /// <summary>
        /// Pairs not yet found in the current round. It is rebuilt in StartRoundRoutine, and the
        /// round completes when it becomes empty.
        /// </summary>
        private List<MatchPair> hiddenDifferences;
        
        public SpotDifferencesGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml) : base(view, scene, bundle, gameXml)
        {
            // Replaces the base progress display with the spot-differences prefab, so the game can
            // set it up with the area count and step it per match.
            progress = SetCustomProgress<Games.SpotDifferences.SpotDifferencesProgress>(Scene.Assets.SpotDifferencesProgressPrefab);
        }
        
        public override void ShowHint()
        {
            base.ShowHint();
            StartCoroutine(ShowHintRoutine());
        }
        
        /// <summary>
        /// Draws random left-side areas until one belongs to an unfound pair, then plays a circle
        /// effect on both areas of that pair. It needs at least one unfound pair to stop drawing.
        /// </summary>
        private IEnumerator ShowHintRoutine()
        {
            StartHintPlaying();
            
            MatchPair pair;
            do
            {
            	pair = leftDifferenceGroup.Items.GetRandom().GetComponent<CMData>().GetData(MATCH_PAIR_KEY) as MatchPair;
            } while (pair.Found);
            circleParticlesLeft.transform.position = pair.LeftDifference.transform.position;
            circleParticlesRight.transform.position = pair.RightDifference.transform.position;
            circleParticlesLeft.Play();
            circleParticlesRight.Play();
            // Waits 1.1 times the particle duration so the circles finish before hint playback
            // ends; for example, a 2 second effect holds the hint for 2.2 seconds.
            yield return new WaitForSeconds(circleParticlesLeft.main.duration*1.1f);
            
            StopHintPlaying();
        }

        /// <summary>
        /// No game-specific settings are read; every round's data comes from the assignment node
        /// instead.
        /// </summary>
        protected override void ReadSettings(XmlElement settingsNode)
        {
            
        }

        public override IEnumerator Setup()
        {
            GameObject leftDifferencesContainer = GetGameObject("left");
            leftImage = leftDifferencesContainer.AddComponent<SpriteRenderer>();
            // Order -1 keeps each image above its border (-2) and shadow (-3) but below the check
            // and cross pieces at order 20.
            leftImage.sortingOrder = -1;
            GameObject rightDifferencesContainer = GetGameObject("right");
            rightImage = rightDifferencesContainer.AddComponent<SpriteRenderer>();
            rightImage.sortingOrder = -1;
            
            GamePieceFactory.Create(Scene,"leftBorder")
                .AddImage(ContentFlags.Sliced | ContentFlags.Big | ContentFlags.Block, 0, renderer =>
                {
                    leftBorder = renderer;
                    // The border starts as a 20 by 20 sliced block; the shadow below it is drawn
                    // 0.22 units larger and one order further back.
                    renderer.size = Vector2.one*20f;
                })
                .SetSortingOrder(-2)
                .AddShadow(renderer =>
                {
                    renderer.sortingOrder = -3;
                    renderer.size = Vector2.one*20.22f;
                })
                .Complete();
            // Parenting the border to the image's container makes it travel with the image when
            // the container slides in and out.
            leftBorder.transform.SetParent(leftDifferencesContainer.transform);
            
            GamePieceFactory.Create(Scene,"rightBorder")
                .AddImage(ContentFlags.Sliced | ContentFlags.Big | ContentFlags.Block, 0,  renderer =>
                {
                    rightBorder = renderer;
                    renderer.size = Vector2.one*20f;
                })
                .SetSortingOrder(-2)
                .AddShadow(renderer =>
                {
                    renderer.sortingOrder = -3;
                    renderer.size = Vector2.one*20.22f;
                })
                .Complete();
            rightBorder.transform.SetParent(rightDifferencesContainer.transform);

            GameObject leftDifferences = GetGameObject("leftDifferences");
            leftDifferenceGroup = leftDifferences.AddComponent<CMGroup>();
            // The zone starts as the full height of the left half. StartRoundRoutine later
            // overwrites its width, height and position to match the fitted left image.
            leftDifferenceZone = leftDifferences.AddZone().SetFullHeight().SetRelativeWidth(HorizontalAnchor.CenterLeft,0.5f);
            leftDifferenceZone.LayoutBehaviour = new DifferenceLayout();
            
            GameObject rightDifferences = GetGameObject("rightDifferences");
            rightDifferenceGroup = rightDifferences.AddComponent<CMGroup>();
            rightDifferenceZone = rightDifferences.AddZone().SetFullHeight().SetRelativeWidth(HorizontalAnchor.CenterRight,0.5f);
            rightDifferenceZone.LayoutBehaviour = new DifferenceLayout();
            
            // Any click that reaches this catch-all target calls WrongTap with the click position
            // and counts as a mistake.
            GamePieceHelper.CreateCatchAllDropTarget(Scene).gameObject.AddComponent<CMInteractable>().OnPointerClickPosition.AddListener(WrongTap);
            
            // One particle instance per image, so a hint can circle the same difference on both
            // sides at once.
            circleParticlesLeft = Scene.GetInstance<ParticleSystem>(Scene.Assets.CircleParticles,Scene.transform);
            circleParticlesRight = Scene.GetInstance<ParticleSystem>(Scene.Assets.CircleParticles,Scene.transform);
            
            yield break;
        }

        protected override IEnumerator StartAssignmentRoutine()
        {
            XmlNode assignmentNode = GetRandomAssignment();
            XmlElement areaList = assignmentNode["area-list"];
            XmlNodeList areas= areaList?.ChildNodes;
            // A missing area-list element fails the game; an empty list still passes and yields an
            // assignment with no differences.
            if (areas == null)
            {
                GameFailed("No differences found");
                yield break;
            }

            assignment = new Assignment
            {
                CorrectImagePath = assignmentNode["correct"]?.InnerText,
                WrongImagePath = assignmentNode["wrong"]?.InnerText,
                Differences = new List<DifferenceData>(areas.Count)
            };

            // The reference size is the coordinate space the area attributes are measured in.
            // Invariant culture keeps a value such as "0.5" parsing the same on any device locale.
            float referenceWidth = float.Parse(areaList.GetAttribute("reference-width"), CultureInfo.InvariantCulture);
            float referenceHeight = float.Parse(areaList.GetAttribute("reference-height"), CultureInfo.InvariantCulture);
            foreach (XmlElement node in areas)
            {
                assignment.Differences.Add(new DifferenceData(referenceWidth,referenceHeight,node));
            }
        }

        protected override IEnumerator StartRoundRoutine()
        {
            AssetRequest<Sprite> spriteRequest = Bundle.LoadAsset<Sprite>(assignment.CorrectImagePath);
            yield return spriteRequest;
            Sprite correctSprite = spriteRequest.Asset;
            leftImage.sprite = correctSprite;
            // Each image takes 45% of the relative width and starts off-screen to the left, ready
            // for the slide-in.
            leftImage.gameObject.SetRelativeSize(0.45f, 1);
            leftImage.transform.position = GetLeftPositionOut();
            // Polls once per frame, logging each time, until the sprite renderer reports a width
            // of at least 0.1 units, so the letterbox fit below works from real bounds.
            while (leftImage.GetComponent<Renderer>().bounds.size.x < 0.1f)
            {
                Debug.Log("waiting");
                yield return null;
            }
            
            LayoutHelper.FitImageInParentLetterBox(leftImage,leftBorder,1.03f);
            
            spriteRequest = Bundle.LoadAsset<Sprite>(assignment.WrongImagePath);
            yield return spriteRequest;
            Sprite wrongSprite = spriteRequest.Asset;
            rightImage.sprite = wrongSprite;
            rightImage.gameObject.SetRelativeSize(0.45f, 1);
            rightImage.transform.position = GetRightPositionOut();
            // The right image waits a single frame before fitting instead of polling its bounds
            // the way the left one does.
            yield return null;
            
            LayoutHelper.FitImageInParentLetterBox(rightImage,rightBorder,1.03f);
            
            // The zones take the fitted image size and the final on-screen position right away.
            // Their areas are therefore laid out where the images will end up, while the images
            // are still off-screen; the areas stay invisible because their outline is disabled and
            // their checks are hidden.
            leftDifferenceZone.Width = leftImage.bounds.size.x;
            leftDifferenceZone.Height = leftImage.bounds.size.y;
            leftDifferenceZone.transform.position = GetLeftPosition();
            rightDifferenceZone.Width = rightImage.bounds.size.x;
            rightDifferenceZone.Height = rightImage.bounds.size.y;
            rightDifferenceZone.transform.position = GetRightPosition();

            // Each DifferenceData yields two identical areas, one per side. Because both carry the
            // same data, DifferenceLayout puts them at the same relative spot on each image.
            hiddenDifferences = new List<MatchPair>(assignment.Differences.Count);
            foreach (DifferenceData difference in assignment.Differences)
            {
                GameObject leftDifference = CreateDifference(difference);
                GameObject rightDifference = CreateDifference(difference);
                
                leftDifferenceGroup.Add(leftDifference);
                rightDifferenceGroup.Add(rightDifference);

                MatchPair match = new MatchPair(Scene, leftDifference, rightDifference);
                // MatchFound is the only subscriber. Tapped unregisters itself after the first
                // tap, so each pair reports once.
                match.OnMatch += MatchFound;
                hiddenDifferences.Add(match);
            }
            
            leftDifferenceZone.Layout();
            rightDifferenceZone.Layout();
            
            // The sound plays first, then Join makes both images slide in together; the routine
            // resumes only when the slide has finished.
            yield return DOTween.Sequence()
                .AppendCallback(()=>AudioManager.Instance.PlayAudio(Sounds.Instance.SlideIn))
                .Append(leftImage.gameObject.DoMove(GetLeftPosition()))
                .Join(rightImage.gameObject.DoMove(GetRightPosition()))
                .WaitForCompletion();
            
            // The hint and progress are enabled only after the images have arrived, so neither can
            // act on a half-built round.
            EnableHint();
            progress.Setup(assignment.Differences.Count);
            progress.Show();
        }

        protected override IEnumerator CompleteRoundRoutine()
        {
            progress.Hide();
            // Child 0 of every area is its check piece from CreateDifference. Both sides' checks
            // are collected so they pop together before the images slide out.
            List<GameObject> itemsToAnimate = new List<GameObject>(leftDifferenceGroup.Items.Count*2);
            foreach (GameObject item in leftDifferenceGroup)
            {
                itemsToAnimate.Add(item.transform.GetChild(0).gameObject);
            }
            foreach (GameObject item in rightDifferenceGroup)
            {
                itemsToAnimate.Add(item.transform.GetChild(0).gameObject);
            }
            
            yield return DOTween.Sequence()
                .Append(AnimationHelper.InsertCustomAnimation(DOTween.Sequence(),itemsToAnimate, new PopAnimation()))
                .AppendCallback(()=>AudioManager.Instance.PlayAudio(Sounds.Instance.SlideOut))
                .Append(leftImage.gameObject.DoDefaultMove(GetLeftPositionOut()))
                .Join(rightImage.gameObject.DoDefaultMove(GetRightPositionOut()))
                .WaitForCompletion();
            // The areas are destroyed only after the slide-out, which leaves both groups empty for
            // the next round's StartRoundRoutine and for hint picks.
            leftDifferenceGroup.DestroyAndClear();
            rightDifferenceGroup.DestroyAndClear();
        }

        /// <summary>
        /// The Contains guard removes a pair at most once, but progress advances on every call.
        /// Completion fires when the list reaches zero, so the last found pair ends the round after
        /// the delay passed to CompleteRoundDelayed.
        /// </summary>
        private void MatchFound(MatchPair pair)
        {
            if (hiddenDifferences.Contains(pair))
            {
                hiddenDifferences.Remove(pair);
            }

            progress.IncreaseProgress();
            
            if (hiddenDifferences.Count <= 0)
            {
                CompleteRoundDelayed(2);
            }
        }

        /// <summary>
        /// Places a cross at the tap point, plays negative feedback, pops it out and destroys it,
        /// then records a mistake for the game.
        /// </summary>
        private void WrongTap(GameObject go, Vector3 tapPos)
        {
            GameObject cross = CreateWrongFeedback();
            cross.transform.position = tapPos;
            DOTween.Sequence()
                .Append(AnimationHelper.ShowNegativeFeedback(cross))
                .Append(AnimationHelper.PopOut(cross,false).OnComplete(()=>Destroy(cross)));
            
            RegisterMistake();
        }

        /// <summary>
        /// Builds one tap area. The root's sliced outline stays disabled and only supplies a sized
        /// sprite for layout. Child 0 must be the check piece, because MatchPair, DifferenceLayout
        /// and CompleteRoundRoutine all reach it by that index. The collider receives taps, and
        /// CMData carries the DifferenceData.
        /// </summary>
        private GameObject CreateDifference(DifferenceData difference)
        {
            GameObject differenceObject = new GameObject("difference");
            SpriteRenderer outline = differenceObject.AddComponent<SpriteRenderer>();
            outline.sprite = Scene.Assets.CardSquareOutline;
            outline.drawMode = SpriteDrawMode.Sliced;
            outline.enabled = false;

            // A small round background at order 10 holds the check icon at order 11, fitted to 60%
            // of it; the whole piece is set to order 20 so it draws above both images.
            GamePieceFactory.Create(Scene,"check")
                .AddImage(ContentFlags.Round | ContentFlags.Small, 10, null)
                .FitChild(GamePieceFactory.Create(Scene,"image")
                    .AddImage(Scene.Assets.IconCheck, 11, renderer =>
                    {
                        renderer.color = Scene.Assets.CheckColor;
                    }), 0.6f)
                .SetRelativeSize(0.05f)
                .SetSortingOrder(20)
                .Complete().transform.SetParent(differenceObject.transform);

            // The collider size is provisional; DifferenceLayout resets it to the laid-out
            // renderer bounds.
            differenceObject.AddComponent<BoxCollider2D>().size = outline.bounds.size;
            differenceObject.AddComponent<CMInteractable>();
            differenceObject.AddComponent<CMData>().SetData(DIFFERENCE_DATA_KEY,difference);
            return differenceObject;
        }

        private GameObject CreateWrongFeedback()
        {
            return GamePieceFactory.Create(Scene,"wrong")
                .AddImage(Scene.Assets.IconCross, 11, renderer =>
                {
                    renderer.color = Scene.Assets.CrossColor;
                })
                .SetRelativeSize(0.05f)
                .SetSortingOrder(20)
                .Complete();
        }

        /// <summary>
        /// The final image centers sit 0.25 relative width from the center anchors on each side;
        /// the Out variants use -1 from the outer edges as both the slide-in start and the
        /// slide-out end.
        /// </summary>
        private static Vector3 GetLeftPosition()
        {
            return LayoutHelper.GetRelativePosition(HorizontalAnchor.CenterLeft, VerticalAnchor.CenterTop, 0.25f, 0f);
        }

        private static Vector3 GetRightPosition()
        {
            return LayoutHelper.GetRelativePosition(HorizontalAnchor.CenterRight, VerticalAnchor.CenterTop, 0.25f, 0f);
        }

        private static Vector3 GetLeftPositionOut()
        {
            return LayoutHelper.GetRelativePosition(HorizontalAnchor.Left, VerticalAnchor.CenterTop, -1f, 0f);
        }

        private static Vector3 GetRightPositionOut()
        {
            return LayoutHelper.GetRelativePosition(HorizontalAnchor.Right, VerticalAnchor.CenterTop, -1f, 0f);
        }
        
        /// <summary>
        /// Couples the two areas of one difference. The first tap on either side shows both checks,
        /// marks the pair found and raises OnMatch; later clicks only replay a pop on both checks.
        /// </summary>
        private class MatchPair
        {
            public Action<MatchPair> OnMatch;
            private readonly GameObject left;
            private readonly GameObject right;
            private readonly CMInteractable leftInteractable;
            private readonly CMInteractable rightInteractable;
            private readonly GameObject checkLeft;
            private readonly GameObject checkRight;
            private readonly GameScene scene;
            private bool found;

            public GameObject LeftDifference => left;
            public GameObject RightDifference => right;

            public bool Found => found;
            
            public MatchPair(GameScene scene,GameObject left, GameObject right)
            {
                this.scene = scene;
                this.left = left;
                this.right = right;
                // Both checks stay hidden until the pair is found, which also keeps unfound areas
                // invisible on screen.
                checkLeft = left.transform.GetChild(0).gameObject;
                checkRight = right.transform.GetChild(0).gameObject;
                checkLeft.gameObject.SetActive(false);
                checkRight.gameObject.SetActive(false);
                leftInteractable = left.GetComponent<CMInteractable>();
                rightInteractable = right.GetComponent<CMInteractable>();
                leftInteractable.OnPointerClickPosition.AddListener(Tapped);
                rightInteractable.OnPointerClickPosition.AddListener(Tapped);
                // Each area stores this pair so the hint routine can get from a randomly chosen
                // area back to its pair.
                left.GetComponent<CMData>().SetData(MATCH_PAIR_KEY,this);
                right.GetComponent<CMData>().SetData(MATCH_PAIR_KEY,this);
                found = false;
            }

            /// <summary>
            /// The listeners are removed first so a second tap cannot count twice. The tapped
            /// side's check pops in at the tap point and glides back to its place while the other
            /// side pops in where it belongs. Found and OnMatch are set at once, but AlreadyTapped
            /// is attached to OnPointerClick only when the animation completes.
            /// </summary>
            private void Tapped(GameObject go, Vector3 tapPos)
            {
                leftInteractable.OnPointerClickPosition.RemoveListener(Tapped);
                rightInteractable.OnPointerClickPosition.RemoveListener(Tapped);
                
                checkLeft.SetActive(true);
                checkRight.SetActive(true);
                GameObject tappedDifference, otherDifference;
                if (go == left)
                {
                    tappedDifference = checkLeft;
                    otherDifference = checkRight;
                }
                else
                {
                    tappedDifference = checkRight;
                    otherDifference = checkLeft;
                }
                Vector3 originalPos = tappedDifference.transform.position;
                tappedDifference.transform.position = tapPos;
                DOTween.Sequence()
                    .Append(AnimationHelper.PopIn(tappedDifference,false))
                    .Append(AnimationHelper.DoMove(tappedDifference,originalPos,0.3f))
                    .Join(AnimationHelper.PopIn(otherDifference,false))
                    .OnComplete(()=>
                    {
                        AnimationHelper.ShowPositiveFeedback(scene,tappedDifference);
                        AnimationHelper.ShowPositiveFeedback(scene,otherDifference);
                        
                        leftInteractable.OnPointerClick.AddListener(AlreadyTapped);
                        rightInteractable.OnPointerClick.AddListener(AlreadyTapped);
                    });
                
                found = true;
                OnMatch?.Invoke(this);
            }

            /// <summary>
            /// Disables both areas while the two checks pop, so rapid repeat taps do not stack
            /// animations, then re-enables them when the pop completes.
            /// </summary>
            private void AlreadyTapped(GameObject go)
            {
                leftInteractable.Interactable = false;
                rightInteractable.Interactable = false;
                
                DOTween.Sequence()
                    .Join(AnimationHelper.Pop(checkLeft))
                    .Join(AnimationHelper.Pop(checkRight))
                    .OnComplete(()=>
                    {
                        leftInteractable.Interactable = true;
                        rightInteractable.Interactable = true;
                    });
            }
        }
        
        /// <summary>
        /// Places every area relative to its zone from the area's fractional rect, then sizes its
        /// outline and collider and moves the check to the pivot.
        /// </summary>
        private class DifferenceLayout: CMLayout
        {
            public override void Layout(CMZone zone, IList<GameObject> items)
            {
                foreach (GameObject item in items)
                {
                    DifferenceData data = (DifferenceData) item.GetComponent<CMData>().GetData(DIFFERENCE_DATA_KEY);
                    // Rect fractions count from the zone's bottom-left corner. For a 10 by 6 zone,
                    // XPos 0.25 and YPos 0.75 give an offset of (2.5 − 5, 4.5 − 3) = (−2.5, 1.5)
                    // from the zone center.
                    item.transform.position = zone.transform.position + new Vector3(data.XPos * zone.Width,data.YPos * zone.Height)-new Vector3(zone.Width,zone.Height)*0.5f;
                    item.transform.localScale=Vector3.one;
                    SpriteRenderer renderer = item.GetComponent<SpriteRenderer>();
                    // The outline size is the zone size scaled by the fractional width and height;
                    // for a 10 by 6 zone, 0.1 by 0.2 gives 1 by 1.2.
                    renderer.size = Vector3.Scale(zone.Size,new Vector3(data.Width,data.Height,1));
                    item.GetComponent<BoxCollider2D>().size = renderer.bounds.size;
                    // Moves the check to the pivot, measured from the outline's bottom-left: a
                    // pivot of (0.5, 0.5) puts it at the center, and (0, 0) puts it at the
                    // bottom-left corner.
                    item.transform.GetChild(0).localPosition = Vector2.Scale(data.RelativePivot,renderer.bounds.size) - (Vector2)renderer.bounds.size*0.5f;
                }
            }
        }
        /// <summary>
        /// Converts one XML area, given in reference coordinates with y growing downward, into a
        /// fractional rect whose x and y are the area's center with y growing upward.
        /// </summary>
        private class DifferenceData
        {
            public readonly Vector2 RelativePivot;
            private readonly Rect rect;
            
            public float XPos => rect.x;
            public float YPos => rect.y;
            public float Width => rect.width;
            public float Height => rect.height;
            
            public DifferenceData(float referenceWidth, float referenceHeight, XmlElement node)
            {
                float areaWidth = float.Parse(node.GetAttribute("w"), CultureInfo.InvariantCulture);
                float areaHeight = float.Parse(node.GetAttribute("h"), CultureInfo.InvariantCulture);
                float width = areaWidth / referenceWidth;
                float height = areaHeight / referenceHeight;
                
                // Worked example with reference 1000 by 500 and x=100, y=50, w=200, h=100: width =
                // 0.2 and height = 0.2, so x = 0.1 + 0.1 = 0.2 and y = 1 − (0.1 + 0.1) = 0.8.
                rect = new Rect()
                {
                    width =  width,
                    height = height,
                    x = float.Parse(node.GetAttribute("x"), CultureInfo.InvariantCulture)/referenceWidth + width/2,
                    y = 1-(float.Parse(node.GetAttribute("y"), CultureInfo.InvariantCulture)/referenceHeight + height/2)
                };

                // The optional center-x and center-y attributes default to half the area, which
                // gives a pivot of (0.5, 0.5). Y is flipped like the rect: center-x 50 and
                // center-y 25 in a 200 by 100 area give (0.25, 0.75).
                RelativePivot = new Vector2(XmlUtil.GetFloatAttribute(node,"center-x",areaWidth/2)/areaWidth,
                    1-(XmlUtil.GetFloatAttribute(node,"center-y",areaHeight/2)/areaHeight));
            }
        }

        /// <summary>
        /// Holds the current assignment from StartAssignmentRoutine. An image path is null when its
        /// element is missing from the assignment node.
        /// </summary>
        private struct Assignment
        {
            public string CorrectImagePath;
            public string WrongImagePath;
            public List<DifferenceData> Differences;
        }
    }
}
