/*
 * Runs a picture-to-silhouette matching game: one picture is shown on the left and a grid of dark
 * silhouettes on the right, and the player taps the silhouette that matches it. Setup builds the
 * two groups and their layouts, StartAssignmentRoutine reads the candidate images, and each round
 * StartRoundRoutine builds silhouettes tagged with an id under shadowIdKey, where id 0 is the
 * correct one. ShadowButtonClicked and the hint routine both find the answer through that id.
 * CompleteRoundRoutine pops everything out and destroys it before the next round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Audio;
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
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Games
{
    public sealed class MatchShadowGame : BaseGame
    {
        /// <summary>
        /// One candidate picture; as a HashSet element it compares by all three fields, so the same
        /// path with different flip flags counts as a different option.
        /// </summary>
        private struct ImageData
        {
            public string AssetPath;
            public bool FlipX;
            public bool FlipY;
        }

        /// <summary>
        /// Key of the per-shadow id stored in CMData; id 0 marks the matching silhouette, every
        /// other id marks a wrong one.
        /// </summary>
        private const string shadowIdKey = "matchshadow.shadow.id";

        /// <summary>
        /// Number of silhouettes shown per round, including the correct one; it also sets the grid
        /// row count.
        /// </summary>
        private int shadowCount;
        private CMGroup shadowGroup;
        private CMZone shadowZone;
        private CMGroup imageGroup;
        private CMZone imageZone;

        /// <summary>
        /// Filled once per assignment and sampled each round for the correct image and the wrong
        /// options.
        /// </summary>
        private List<ImageData> assetData;

        public MatchShadowGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml)
            : base(view, scene, bundle, gameXml)
        {
        }

        protected override void ReadSettings(XmlElement settingsNode)
        {
            // A missing or non-numeric "shadows" attribute makes int.Parse throw.
            shadowCount = int.Parse(settingsNode.GetAttribute("shadows"));
        }

        public override void ShowHint()
        {
            base.ShowHint();

            StartCoroutine(ShowHintRoutine());
        }

        /// <summary>
        /// With more than two silhouettes left, each hint removes one wrong silhouette, so repeated
        /// hints narrow the grid down to two; after that the hint flashes the correct one instead.
        /// </summary>
        private IEnumerator ShowHintRoutine()
        {
            StartHintPlaying();

            if (shadowGroup.Items.Count > 2)
            {
                // GetData returns an object, so Equals(0) compares against a boxed int; this keeps
                // every silhouette except the correct one.
                List<GameObject> options = shadowGroup.Items.FindAll(
                    (GameObject shadow) => !shadow.GetComponent<CMData>().GetData(shadowIdKey).Equals(0));
                GameObject wrongShadow = options.GetRandom();
                shadowGroup.Remove(wrongShadow);
                // Removed from the group before the pop-out so later layout, hints and clicks no
                // longer see it.
                yield return AnimationHelper.PopOut(wrongShadow, true).OnComplete(() => Destroy(wrongShadow)).WaitForCompletion();
            }
            else
            {
                // The correct silhouette's first child is tinted white for 0.3s, held for 0.3s,
                // then returned to its stored color, so the hint leaves no lasting change.
                SpriteRenderer connector = shadowGroup.Items
                    .Find((GameObject shadow) => shadow.GetComponent<CMData>().GetData(shadowIdKey).Equals(0))
                    .transform.GetChild(0)
                    .GetComponent<SpriteRenderer>();
                Color baseColor = connector.color;
                yield return DOTween.Sequence()
                    .Append(connector.DOColor(Color.white, 0.3f).SetEase(Ease.InSine))
                    .AppendInterval(0.3f)
                    .Append(connector.DOColor(baseColor, 0.3f).SetEase(Ease.OutSine))
                    .WaitForCompletion();
            }

            StopHintPlaying(true);
        }

        public override IEnumerator Setup()
        {
            GameObject images = GetGameObject("image");
            imageGroup = images.AddComponent<CMGroup>();
            imageZone = images.AddZone()
                .SetRelativeWidth(HorizontalAnchor.Left, 0.2f, 0.05f)
                .SetFullHeight(0.05f);
            imageZone.LayoutBehaviour = new CMLinearLayout() { Rescale = true };

            GameObject shadows = GetGameObject("shadows");
            shadowGroup = shadows.AddComponent<CMGroup>();
            shadowGroup.SortBehaviour = new CMRandomSort();
            shadowZone = shadows.AddZone()
                .SetRelativeWidth(HorizontalAnchor.Right, 0.7f, 0.05f)
                .SetFullHeight(0.05f);
            // Rows uses ceiling division by three columns, e.g. 7 shadows gives (7 + 2) / 3 = 3
            // rows and 6 gives 2.
            shadowZone.LayoutBehaviour = new CMGridLayout()
            {
                Columns = 3,
                Rows = (shadowCount + 2) / 3,
                Rescale = true,
                RelativeSpacing = 0.05f,
                FitImages = true,
                MaxRelativeSize = 0.25f,
            };

            yield break;
        }

        protected override IEnumerator StartAssignmentRoutine()
        {
            // A missing "image-list" element yields null here and is turned into an exception
            // instead of failing later in the round.
            XmlNodeList imageList = GetRandomAssignment()["image-list"]?.ChildNodes;
            if (imageList == null)
            {
                throw new NullReferenceException("No images available");
            }
            assetData = new List<ImageData>(imageList.Count);
            foreach (XmlNode xmlImage in imageList)
            {
                assetData.Add(new ImageData
                {
                    AssetPath = xmlImage.InnerText,
                    FlipX = XmlUtil.GetBoolAttribute(xmlImage, "mirror-horizontal", false),
                    FlipY = XmlUtil.GetBoolAttribute(xmlImage, "mirror-vertical", false)
                });
            }
            // Each round needs shadowCount - 1 distinct other options, so fewer distinct image
            // paths than shadowCount cannot fill the grid.
            if (new HashSet<string>(assetData.ConvertAll(data => data.AssetPath)).Count < shadowCount)
            {
                throw new ArgumentException("Game needs more images than are provided");
            }
            yield break;
        }

        protected override IEnumerator StartRoundRoutine()
        {
            // The correct image is drawn at random from all entries each round, so rounds can
            // repeat.
            ImageData correctImage = assetData[UnityEngine.Random.Range(0, assetData.Count)];
            HashSet<ImageData> options = new HashSet<ImageData>();
            // If the entry allows mirroring, its mirrored version becomes a wrong option; the
            // picture and the correct silhouette are always shown unmirrored, so the player has to
            // spot the flip.
            if (correctImage.FlipX)
            {
                options.Add(new ImageData
                {
                    AssetPath = correctImage.AssetPath,
                    FlipX = true,
                    FlipY = false
                });
            }
            if (correctImage.FlipY)
            {
                options.Add(new ImageData
                {
                    AssetPath = correctImage.AssetPath,
                    FlipX = false,
                    FlipY = true
                });
            }
            // Fills up with unflipped other images; the HashSet drops repeats, and the
            // distinct-path check in StartAssignmentRoutine leaves enough other paths for this
            // loop to finish. Example: shadowCount 6 and a correct image with FlipX gives 1
            // mirrored option plus 4 random others, 5 in all.
            while (options.Count < shadowCount - 1)
            {
                ImageData rndImage = assetData[UnityEngine.Random.Range(0, assetData.Count)];
                if (!rndImage.Equals(correctImage))
                {
                    options.Add(new ImageData()
                    {
                        AssetPath = rndImage.AssetPath,
                        FlipX = false,
                        FlipY = false
                    });
                }
            }
            int id = 0;
            // With both flips set and a small shadowCount, options can exceed shadowCount - 1;
            // shuffling first makes the options cut off by the loop below random ones.
            List<ImageData> imageOptions = new List<ImageData>(options);
            imageOptions.Shuffle();
            // The correct option is put at index 0 so it receives id 0 in the loop below.
            imageOptions.Insert(0, new ImageData()
            {
                AssetPath = correctImage.AssetPath,
                FlipX = false,
                FlipY = false
            });

            // Each sprite is loaded from the bundle and awaited before its silhouette is built, in
            // list order, so ids follow imageOptions.
            for (int i = 0; i < shadowCount; ++i)
            {
                ImageData imageData = imageOptions[i];
                AssetRequest<Sprite> request = Bundle.LoadAsset<Sprite>(imageData.AssetPath);
                yield return request;
                Sprite image = request.Asset;
                shadowGroup.Add(CreateShadow(image, id, imageData.FlipX, imageData.FlipY));
                // The single picture on the left reuses the sprite loaded for id 0, so it always
                // matches the correct silhouette.
                if (id == 0)
                {
                    imageGroup.Add(CreateImage(image, imageData));
                }
                ++id;
            }
            // The random sort shuffles the on-screen order, which otherwise would always put the
            // correct silhouette first.
            shadowGroup.Sort();
            shadowZone.Layout();
            imageZone.Layout();
            // Order: pop in the picture, wait 0.6s, color it in from its silhouette, then pop in
            // the silhouettes; the hint is enabled only after all of this finishes.
            yield return DOTween.Sequence()
                .AppendCustomAnimation(imageGroup, AnimationHelper.PlayAudioForEachPop(
                    new PopAnimation(0f, Helpers.Animation.AnimationSequence.Sequential, Helpers.Animation.AnimationType.In),
                    Sounds.Instance.PopIn,
                    null))
                .AppendInterval(0.6f)
                .Append(AnimateImage(imageGroup.Items[0]))
                .AppendCustomAnimation(shadowGroup, AnimationHelper.PlayAudioForEachPop(
                    new PopAnimation(0f, Helpers.Animation.AnimationSequence.Sequential, Helpers.Animation.AnimationType.In),
                    Sounds.Instance.PopIn,
                    null))
                .WaitForCompletion();
            EnableHint();
        }

        protected override IEnumerator CompleteRoundRoutine()
        {
            yield return DOTween.Sequence()
                .AppendCustomAnimation(shadowGroup, AnimationHelper.PlayAudioForEachPop(
                    new PopAnimation(0f, Helpers.Animation.AnimationSequence.Sequential, Helpers.Animation.AnimationType.Out),
                    Sounds.Instance.PopOut,
                    null))
                .AppendCustomAnimation(imageGroup, AnimationHelper.PlayAudioForEachPop(
                    new PopAnimation(0f, Helpers.Animation.AnimationSequence.Sequential, Helpers.Animation.AnimationType.Out),
                    Sounds.Instance.PopOut,
                    null))
                .WaitForCompletion();
            // Both groups are cleared only after the pop-out completes, leaving them empty for the
            // next StartRoundRoutine.
            imageGroup.DestroyAndClear();
            shadowGroup.DestroyAndClear();
        }

        private void ShadowButtonClicked(GameObject shadowButton)
        {
            // Disabled at once so a second tap cannot register during the feedback animation.
            shadowButton.GetComponent<CMInteractable>().Interactable = false;
            // Correct pick: all silhouettes are locked and the round completes after 2s; a wrong
            // pick counts a mistake and re-enables only that button once its feedback animation
            // ends.
            if ((int)shadowButton.GetComponent<CMData>().GetData(shadowIdKey) == 0)
            {
                foreach (GameObject shadow in shadowGroup)
                {
                    shadow.GetComponent<CMInteractable>().Interactable = false;
                }
                // Tinting the first child white removes the dark shadow tint, since a
                // SpriteRenderer multiplies the sprite by its color, revealing the picture's real
                // colors.
                SpriteRenderer connector = shadowButton.transform.GetChild(0).GetComponent<SpriteRenderer>();
                if (connector != null)
                {
                    connector.DOColor(Color.white, 0.5f);
                }
                Scene.Player.transform.localScale = Vector3.one * 1.5f;
                ShowPositiveFeedback(shadowButton);
                foreach (GameObject oneImage in imageGroup)
                {
                    ShowPositiveFeedback(oneImage);
                }
                CompleteRoundDelayed(2f);
            }
            else
            {
                AnimationHelper.ShowNegativeFeedback(shadowButton).OnComplete(
                    () =>
                    {
                        shadowButton.GetComponent<CMInteractable>().Interactable = true;
                    });
                RegisterMistake();
            }
        }

        private GameObject CreateShadow(Sprite sprite, int id, bool flipX, bool flipY)
        {
            // Builds a round backing image at order 10 with the sprite as a child at order 20
            // scaled to 0.8 of it, tinted with the shadow color and flipped as requested, and
            // wired as a button that calls ShadowButtonClicked.
            GameObject shadow = Scene
                .Create($"shadow{id}")
                .AddImage(ContentFlags.Round, 10, null)
                .FitChild(
                    Scene.Create("visual")
                        .AddImage(sprite, 20, image =>
                        {
                            image.color = ShadowObject.ShadowColor;
                            image.flipX = flipX;
                            image.flipY = flipY;
                        })
                        .Complete(),
                    0.8f)
                .AddShadow()
                .MakeButton(interactable =>
                {
                    interactable.OnPointerClick.AddListener(ShadowButtonClicked);
                }, false)
                .SetSortingOrder(10)
                .Complete();
            // The id stored here is what ShadowButtonClicked and ShowHintRoutine read back to tell
            // the correct silhouette from the others.
            shadow.gameObject.AddComponent<CMData>().SetData(shadowIdKey, id);
            return shadow;
        }

        private GameObject CreateImage(Sprite sprite, ImageData imageData)
        {
            return Scene.Create("image")
                .AddImage(ContentFlags.Round, 10, image =>
                {
                    // The backing uses the spot color, and the child sprite keeps its own colors,
                    // unlike the tinted silhouettes.
                    image.color = ShadowObject.SpotColor;
                })
                .FitChild(
                    Scene.Create("visual")
                        .AddImage(sprite, 20, image =>
                        {
                            image.flipX = imageData.FlipX;
                            image.flipY = imageData.FlipY;
                        })
                        .Complete(),
                    0.8f)
                .SetSortingOrder(10)
                .Complete();
        }

        private Tween AnimateImage(GameObject image)
        {
            // Both tweens use From(): the picture starts shadow-colored over a fully transparent
            // backing and over 0.6s reaches its real colors and full opacity.
            SpriteRenderer spotlight = image.GetComponent<SpriteRenderer>();
            SpriteRenderer connector = image.transform.GetChild(0).GetComponent<SpriteRenderer>();
            return DOTween.Sequence()
                .Insert(
                    0.0f,
                    connector.DOColor(ShadowObject.ShadowColor, 0.6f).SetEase(Ease.InOutSine).From())
                .Insert(
                    0.0f,
                    spotlight.DOFade(0.0f, 0.6f).SetEase(Ease.InOutSine).From());
        }
    }
}
