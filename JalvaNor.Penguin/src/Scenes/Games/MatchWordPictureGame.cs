/*
 * A word-to-picture matching round: pictures sit in a top row, empty slots in the middle and
 * shuffled word tiles at the bottom, and the player drags each word onto a slot. ReadSettings
 * supplies the picture count, Setup builds the zones and the validation button once,
 * StartAssignmentRoutine parses the item list, and StartRoundRoutine picks entries, builds one
 * picture, slot and tile per entry and animates them in. Slots and tiles are linked both ways
 * through CMData under a shared key. Filling every slot shows the validation button; ValidateDrops
 * locks correct pairs, returns wrong tiles, and ends the round with CompleteRoundRoutine once all
 * pairs are correct.
 */
namespace JalvaNor.Penguin.Scenes.Games {
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;
    using Audio;
    using DG.Tweening;
    using Helpers;
    using static Helpers.Animation;
    using Platypus.Util;
    using Source.Assets;
    using Source.Managers;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.Rendering;
    using Components;
    using Components.Layouts;
    using Components.Sorts;
    using Util;
    using View;

    public class MatchWordPictureGame : BaseGame {
        /// <summary>
        /// CMData key for the audio clip, stored on pictures, their audio buttons and word tiles so
        /// PlaySoundButton can read it from whichever object was clicked.
        /// </summary>
        private const string audioKey = "matchwordpicturegame.audioclip.id";
        /// <summary>
        /// CMData key for the entry's text, stored on both slots and tiles; ValidateDrops counts a
        /// pair as correct when these two strings are equal.
        /// </summary>
        private const string gameIdKey = "matchwordpicturegame.id";
        /// <summary>
        /// CMData key for a tile's world position captured after layout, which OnWrongDrop sends
        /// the tile back to.
        /// </summary>
        private const string startPositionKey = "matchwordpicturegame.start.position";
        /// <summary>
        /// CMData key used on both sides of a link: a slot stores the tile dropped on it, and the
        /// tile stores that slot.
        /// </summary>
        private const string droppedObjectKey = "matchwordpicture.drop.object";

        /// <summary>
        /// Upper bound on entries per round, read from the "pictures" attribute; fewer are used
        /// when the assignment has fewer items.
        /// </summary>
        private int pictureCount;

        private CMInteractable validationButton;
        /// <summary>
        /// Local scale captured when the button is created, restored after each pop-out so the next
        /// pop-in starts from the original size.
        /// </summary>
        private Vector3 buttonSize;

        private CMGroup dragGroup;
        private CMZone dragZone;
        private CMGroup imageGroup;
        private CMZone imageZone;
        /// <summary>
        /// Every collider on the round's pictures and their children, rebuilt in StartRoundRoutine
        /// and toggled by the drag handlers below.
        /// </summary>
        private List<Collider2D> imageGroupColliders;

        private CMGroup dropTargetGroup;
        private CMZone dropTargetZone;
        private List<MatchWordPictureData> assignmentData;
        private List<GameObject> dragItems;
        private readonly DragHelper dragHelper = new DragHelper();

        /// <summary>
        /// Drag start stops the view's UI from blocking raycasts and switches picture colliders
        /// off; drag end restores both. These handlers rely on StartRoundRoutine having filled
        /// imageGroupColliders.
        /// </summary>
        public MatchWordPictureGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml) : base(view, scene, bundle, gameXml) {
            dragHelper.OnDragStart += () => view.UIBlockRayCast(false);
            dragHelper.OnDragEnd += () => view.UIBlockRayCast(true);
            dragHelper.OnDragStart += () => EnableImageRaycastTargets(true);
            dragHelper.OnDragEnd += () => EnableImageRaycastTargets(false);
        }

        /// <summary>
        /// The flag is inverted: passing true turns the colliders off and false turns them back on.
        /// </summary>
        private void EnableImageRaycastTargets(bool enable) {
            for (var i = 0; i < imageGroupColliders.Count; ++i) {
                imageGroupColliders[i].enabled = !enable;
            }
        }

        public override void ShowHint() {
            base.ShowHint();

            // Only tiles that are interactable and still have an enabled collider are candidates,
            // which leaves out tiles locked by a correct validation and tiles in the middle of a
            // move.
            var wordObject = dragGroup.Items.FindAll(s => s.GetComponent<CMInteractable>().Interactable && s.GetComponent<Collider2D>().enabled).GetRandom();
            // Scale is read before the rise so StopRise can return the tile to it.
            var scale = wordObject.transform.localScale;
            // Rise, play the tile's clip, hold for the clip's length, then settle; the hint state
            // is set at the start and cleared on completion.
            DOTween.Sequence()
                .Append(wordObject.StartRise())
                .AppendCallback(() => PlaySoundButton(wordObject))
                .AppendInterval(wordObject.GetComponent<CMData>().GetData<AudioClip>(audioKey).length)
                .Append(wordObject.StopRise(scale))
                .OnStart(StartHintPlaying)
                .OnComplete(() => StopHintPlaying(true));
        }

        protected override void ReadSettings(XmlElement settingsNode) {
            // int.Parse throws if the attribute is missing or not a number.
            pictureCount = int.Parse(settingsNode.GetAttribute("pictures"));
        }

        public override IEnumerator Setup() {
            // Image zone settings
            var imageLayout = new CMLinearLayout() {
                Center = true,
                Direction = CMLinearLayout.LinearDirection.Right,
                FitImages = false,
                RelativeSpacing = 0.05f,
                Rescale = true
            };
            var imageGroupObject = GetGameObject("image group");
            imageGroup = imageGroupObject.AddComponent<CMGroup>();
            imageGroup.SortBehaviour = new CMRandomSort();
            imageZone = imageGroupObject
                .AddZone()
                .SetFullWidth()
                .SetRelativeHeight(VerticalAnchor.Top, 0.275f, 0.1f);
            // The same layout instance also drives the slot zone, so pictures and slots share
            // spacing and centring.
            imageZone.LayoutBehaviour = imageLayout;

            // Drop target zone settings
            var dropTargetGroupObject = GetGameObject("drop target group");
            dropTargetGroup = dropTargetGroupObject.AddComponent<CMGroup>();
            dropTargetZone = dropTargetGroupObject
                .AddZone()
                .SetFullWidth()
                .SetRelativeHeight(VerticalAnchor.CenterBottom, 0.315f, -0.15f);
            dropTargetZone.LayoutBehaviour = imageLayout;

            // Drag zone settings
            var dragGroupObject = GetGameObject("drag group");
            dragGroup = dragGroupObject.AddComponent<CMGroup>();
            dragGroup.SortBehaviour = new CMRandomSort();
            dragZone = dragGroupObject
                .AddZone()
                .SetFullWidth()
                .SetRelativeHeight(VerticalAnchor.Bottom, 0.225f, 0.15f);
            dragZone.LayoutBehaviour = new CMLinearLayout {
                Center = true,
                Direction = CMLinearLayout.LinearDirection.Right,
                FitImages = false,
                RelativeSpacing = 0.05f,
                Rescale = true
            };

            validationButton = CreateValidationButton();
            // Hidden until ValidateValidationVisibility finds every slot filled.
            validationButton.gameObject.SetActive(false);

            // Tiles released anywhere that is not a slot land on this target and are handled as
            // wrong drops, which sends them back and registers a mistake.
            GamePieceHelper.CreateCatchAllDropTarget(Scene).OnDropped.AddListener(OnWrongDrop);

            yield break;
        }

        protected override IEnumerator StartAssignmentRoutine() {
            // Each child of "item-list" becomes one entry; the foreach cast to XmlElement throws
            // if the list holds non-element children such as comments.
            var data = GetRandomAssignment()["item-list"].ChildNodes;
            if (data == null) {
                throw new System.NullReferenceException("No data available");
            }

            assignmentData = new List<MatchWordPictureData>(data.Count);
            foreach (XmlElement node in data) {
                assignmentData.Add(new MatchWordPictureData(node));
            }

            yield break;
        }

        protected override IEnumerator StartRoundRoutine() {
            var subAssignmentData = new HashSet<MatchWordPictureData>();
            // The HashSet keeps picked entries distinct, and because this data class does not
            // override equality, two entries only collide when they are the same object. The loop
            // ends at pictureCount entries or once every assignment entry is picked.
            while (subAssignmentData.Count < pictureCount && subAssignmentData.Count < assignmentData.Count) {
                // For example, pictureCount 3 with 5 items yields 3 distinct entries; pictureCount
                // 4 with 2 items stops at 2.
                subAssignmentData.Add(assignmentData.GetRandom());
            }

            imageGroupColliders = new List<Collider2D>();
            foreach (var wordPictureData in subAssignmentData) {
                // Image and audio load
                var spriteLoad = Bundle.LoadAsset<Sprite>(wordPictureData.ImagePath);
                var audioLoad = Bundle.LoadAsset<AudioClip>(wordPictureData.AudioPath);
                yield return spriteLoad;
                yield return audioLoad;

                // Create image
                var image = CreateImage(spriteLoad.Asset, audioLoad.Asset);
                imageGroup.Add(image);

                // Colliders of the picture and its children, including the audio button, go into
                // the list the drag handlers toggle.
                var colliderComponents = image.GetComponentsInChildren<Collider2D>();
                for (var i = 0; i < colliderComponents.Length; ++i) {
                    imageGroupColliders.Add(colliderComponents[i]);
                }

                // Slot and tile get the same text, which is what makes them a match in
                // ValidateDrops.
                dropTargetGroup.Add(CreateDropTarget(wordPictureData.Text));
                dragGroup.Add(CreateDragTile(wordPictureData.Text, audioLoad.Asset));
            }

            // Only the tile group is shuffled here, so tiles do not simply follow the picture
            // order.
            dragGroup.Sort();
            dragZone.Layout();
            imageZone.Layout();
            dropTargetZone.Layout();
            validationButton.gameObject.SetActive(false);

            // Start positions are taken after dragZone.Layout so they are the tiles' resting
            // places.
            dragItems = new List<GameObject>(imageGroup.Items.Count);
            foreach (GameObject gameObject in dragGroup) {
                gameObject.GetComponent<CMData>().SetData(startPositionKey, gameObject.transform.position);
                dragItems.Add(gameObject);
                dragHelper.AddDragItem(gameObject);
            }

            // Hide drop targets
            var hideDropTargetGroup = DOTween.Sequence();
            foreach (GameObject dropTargetGameObject in dropTargetGroup) {
                hideDropTargetGroup
                    .Insert(
                        0.0f,
                        dropTargetGameObject.transform
                            .DOMove(dropTargetGameObject.transform.position + Vector3.up * LayoutHelper.GetGameHeight() * 0.3f, 0.3f)
                            .SetEase(Ease.InOutSine)
                            .From())
                    .Insert(
                        0.15f,
                        dropTargetGameObject.transform.DOScale(0.75f, 0.3f).SetEase(Ease.InSine).From());
                dropTargetGameObject.SetActive(false);
            }

            // Pictures pop in one by one with a sound, then slots are activated and slide in, then
            // tiles are dealt up from a full game height below; hints are enabled only after all
            // of it finishes.
            yield return DOTween.Sequence()
                .InsertCustomAnimation(imageGroup, new PopAnimation(0.0f, AnimationSequence.Sequential, AnimationType.In).PlayAudioForEachPop(Sounds.Instance.PopIn))
                .AppendCallback(() => {
                    foreach (GameObject dropTargetGameObject in dropTargetGroup) {
                        dropTargetGameObject.SetActive(true);
                    }
                })
                .Append(hideDropTargetGroup)
                .AppendCustomAnimation(dragGroup, new DealAnimation(0.0f, AnimationSequence.Sequential, Vector3.down * LayoutHelper.GetGameHeight(), AnimationType.In))
                .WaitForCompletion();

            EnableHint();
        }

        protected override IEnumerator CompleteRoundRoutine() {
            // The button is dismissed first so it cannot be pressed again during the outro.
            validationButton.gameObject.PopOut(true);

            var wait = DOTween.Sequence();
            wait.AppendInterval(1.0f);
            yield return wait.WaitForCompletion();
            AudioManager.Instance.PlayAudio(Sounds.Instance.GameFeedbackPositive);

            foreach (GameObject dragObject in dragGroup) {
                // Each tile is parented to the slot it is linked to, so moving the slots carries
                // the tiles; this relies on every tile holding a link when the round completes.
                dragObject.transform.SetParent(dragObject.GetComponent<CMData>().GetData<GameObject>(droppedObjectKey).transform);
            }

            // Slots move up 0.3 game heights while shrinking to 0.75, the reverse of their
            // entrance.
            var downwardMove = DOTween.Sequence();
            foreach (GameObject dropTargetGameObject in dropTargetGroup) {
                downwardMove
                    .Insert(
                        0.0f,
                        dropTargetGameObject.transform
                            .DOMove(dropTargetGameObject.transform.position + Vector3.up * LayoutHelper.GetGameHeight() * 0.3f, 0.3f)
                            .SetEase(Ease.InOutSine))
                    .Insert(
                        0.0f,
                        dropTargetGameObject.transform.DOScale(0.75f, 0.3f).SetEase(Ease.InSine));
            }

            yield return DOTween.Sequence()
                .Append(downwardMove)
                .AppendCallback(() => {
                    foreach (GameObject dropTargetGameObject in dropTargetGroup) {
                        dropTargetGameObject.SetActive(false);
                    }
                })
                .AppendCustomAnimation(imageGroup, new PopAnimation(0.0f, AnimationSequence.Simultaneous, AnimationType.Out))
                .InsertAudio(Sounds.Instance.PopOut)
                .WaitForCompletion();

            // All pieces are destroyed and the drag helper emptied so the next round rebuilds from
            // nothing.
            imageGroup.DestroyAndClear();
            dropTargetGroup.DestroyAndClear();
            dragGroup.DestroyAndClear();
            dragHelper.Clear();
        }

        /// <summary>
        /// A slot's collider is off only while it holds a tile, so the button is shown exactly when
        /// no slot collider is enabled. Running tweens on the button are killed first so a pop-in
        /// and pop-out cannot overlap; hints are off while the button is visible.
        /// </summary>
        private void ValidateValidationVisibility() {
            var allInteractablesUsed = true;
            foreach (GameObject dropTarget in dropTargetGroup) {
                if (dropTarget.GetComponent<Collider2D>().enabled) {
                    allInteractablesUsed = false;
                }
            }

            DOTween.Kill(validationButton.gameObject);
            DOTween.Kill(validationButton.transform);

            if (allInteractablesUsed) {
                DisableHint();
                validationButton.gameObject.SetActive(true);
                validationButton.gameObject.PopIn(true).OnComplete(() => {
                    validationButton.Interactable = true;
                    validationButton.gameObject.StartPulsate();
                });
            } else {
                EnableHint();
                validationButton.gameObject.StopPulsate();
                validationButton.gameObject.PopOut(true).OnComplete(() => {
                    validationButton.gameObject.SetActive(false);
                    validationButton.Interactable = false;
                    // Restores the scale saved in buttonSize after the pop-out shrank the button.
                    validationButton.transform.localScale = buttonSize;
                });
            }
        }

        /// <summary>
        /// Walks every slot: an empty slot means not done, a matching text locks slot and tile for
        /// good, and a mismatch shakes the tile, sends it back as a wrong drop and frees the slot.
        /// If all pass the round completes; otherwise after 0.6 s the button is made interactable
        /// and visibility is rechecked, which hides it because the freed slots have enabled
        /// colliders again.
        /// </summary>
        private void ValidateDrops() {
            var nothingWrong = true;

            validationButton.gameObject.StopPulsate();
            validationButton.Interactable = false;
            foreach (GameObject dropTarget in dropTargetGroup) {
                var data = dropTarget.GetComponent<CMData>();
                var word = data.GetData(droppedObjectKey) as GameObject;
                if (word == null) {
                    nothingWrong = false;
                } else if (data.GetData<string>(gameIdKey) == word.GetComponent<CMData>().GetData<string>(gameIdKey)) {
                    dropTarget.GetComponent<Collider2D>().enabled = false;
                    word.GetComponent<Collider2D>().enabled = false;
                    word.GetComponent<CMInteractable>().Interactable = false;
                } else {
                    // OnWrongDrop accepts a null target here because it only uses the draggable.
                    word.ShowNegativeFeedback().OnComplete(() => OnWrongDrop(word.GetComponent<CMDraggable>(), null));
                    nothingWrong = false;
                    ResetDropTarget(dropTarget);
                }
            }

            if (nothingWrong) {
                CompleteRound();
            } else {
                CallLater(() => {
                    validationButton.Interactable = true;
                    ValidateValidationVisibility();
                }, 0.6f);
            }
        }

        private void SoundButtonClicked(GameObject soundButton) {
            PlaySoundButton(soundButton);
        }

        private AudioSource PlaySoundButton(GameObject soundButton) {
            var audioClip = soundButton.GetComponent<CMData>().GetData<AudioClip>(audioKey);
            var source = AudioManager.Instance.PlayAudio(audioClip);
            return source;
        }

        /// <summary>
        /// The slot is closed and linked at once, and UnlinkDraggable is subscribed so picking the
        /// tile up again frees the slot. The tile stays non-interactable until its short move onto
        /// the slot ends, while button visibility is rechecked immediately.
        /// </summary>
        private void OnDrop(CMDraggable draggable, CMDropTarget target) {
            target.GetComponent<Collider2D>().enabled = false;
            LinkDraggable(draggable.gameObject, target.gameObject);
            draggable.OnBeginDrag.AddListener(UnlinkDraggable);
            draggable.GetComponent<CMInteractable>().Interactable = false;

            draggable.gameObject
                .DoShortMove(target.transform.position)
                .OnComplete(() => {
                    draggable.GetComponent<CMInteractable>().Interactable = true;
                });
            ValidateValidationVisibility();
        }

        /// <summary>
        /// The tile returns to its recorded start position and stays non-interactable until it
        /// arrives; the unlink listener is removed since it no longer sits on a slot.
        /// </summary>
        private void OnWrongDrop(CMDraggable draggable, CMDropTarget target) {
            draggable.GetComponent<CMInteractable>().Interactable = false;
            draggable.gameObject.DoDefaultMove(draggable.GetComponent<CMData>().GetData<Vector3>(startPositionKey), true).OnComplete(() => {
                draggable.GetComponent<CMInteractable>().Interactable = true;
            });
            draggable.GetComponent<CMDraggable>().OnBeginDrag.RemoveListener(UnlinkDraggable);
            RegisterMistake();
        }

        /// <summary>
        /// The dragged tile moves to the "Front" sorting layer to draw above everything, and every
        /// tile's collider, the dragged one included, is switched off until StopDrag.
        /// </summary>
        private void StartDrag(GameObject image) {
            image.GetComponent<SortingGroup>().sortingLayerName = "Front";
            foreach (GameObject dragItem in dragItems) {
                dragItem.GetComponent<Collider2D>().enabled = false;
            }
        }

        private void StopDrag(GameObject image) {
            image.GetComponent<SortingGroup>().sortingLayerName = "Default";
            foreach (GameObject dragItem in dragItems) {
                dragItem.GetComponent<Collider2D>().enabled = true;
            }
        }

        /// <summary>
        /// Writing both directions lets ValidateDrops read the tile from a slot and UnlinkDraggable
        /// read the slot from a tile.
        /// </summary>
        private void LinkDraggable(GameObject draggable, GameObject target) {
            target.GetComponent<CMData>().SetData(droppedObjectKey, draggable);
            draggable.GetComponent<CMData>().SetData(droppedObjectKey, target);
            target.GetComponent<Collider2D>().enabled = false;
        }

        /// <summary>
        /// Runs when a placed tile is picked up again: frees its slot, clears the tile's own link
        /// and removes itself so it fires once per placement, then rechecks the button, which hides
        /// it.
        /// </summary>
        private void UnlinkDraggable(GameObject draggable) {
            ResetDropTarget(draggable.GetComponent<CMData>().GetData(droppedObjectKey) as GameObject);
            draggable.GetComponent<CMData>().SetData(droppedObjectKey, null);
            draggable.GetComponent<CMDraggable>().OnBeginDrag.RemoveListener(UnlinkDraggable);
            ValidateValidationVisibility();
        }

        /// <summary>
        /// Null is ignored so tiles without a linked slot can pass through harmlessly.
        /// </summary>
        private void ResetDropTarget(GameObject dropTarget) {
            if (dropTarget == null) {
                return;
            }
            dropTarget.GetComponent<CMData>().SetData(droppedObjectKey, null);
            dropTarget.GetComponent<Collider2D>().enabled = true;
        }

        /// <summary>
        /// A round framed picture with the sprite fitted at 0.8 of the frame and an audio button;
        /// clicking either the picture or the button plays the entry's clip, so both store it under
        /// audioKey.
        /// </summary>
        private GameObject CreateImage(Sprite visualSprite, AudioClip audioClip) {
            var gameObject = GamePieceFactory.Create(Scene, "image")
                .AddImage(ContentFlags.Round | ContentFlags.Big)
                .AddCollider()
                .SetSortingOrder(10)
                .FitChild(GamePieceFactory.Create(Scene, "visual")
                    .AddImage(visualSprite, 20)
                    .Complete(), 0.8f)
                .AddShadow()
                .AddAudioButton(audioClip, audioButton => {
                    audioButton.GetComponent<CMInteractable>(true).OnPointerClick.AddListener(SoundButtonClicked);
                    audioButton.GetComponent<CMData>(true).SetData(audioKey, audioClip);
                })
                .Complete();

            gameObject.GetComponent<CMData>(true).SetData(audioKey, audioClip);
            gameObject.GetComponent<CMInteractable>(true).OnPointerClick.AddListener(SoundButtonClicked);
            return gameObject;
        }

        /// <summary>
        /// A transparent, outlined slot at sorting order 0 so tiles at order 20 draw on top of it.
        /// </summary>
        private GameObject CreateDropTarget(string word) {
            var target = GamePieceFactory.Create(Scene, "drop target " + word)
                .AddImage(ContentFlags.Square | ContentFlags.Sliced | ContentFlags.Big | ContentFlags.Outline, renderer => {
                    renderer.color = Scene.Assets.TransparentColor;
                    SetTileSize(renderer);
                })
                .SetSortingOrder(0)
                .AddCollider()
                .Complete();
            target.AddComponent<CMDropTarget>().OnDropped.AddListener(OnDrop);
            target.AddComponent<CMData>().SetData(gameIdKey, word);
            return target;
        }

        /// <summary>
        /// A draggable word tile whose drag callbacks change its sorting layer and toggle all tile
        /// colliders; it carries the text for matching and the clip for hints.
        /// </summary>
        private GameObject CreateDragTile(string word, AudioClip audioClip) {
            var tile = GamePieceFactory.Create(Scene, "drag tile " + word)
                                       .AddImage(ContentFlags.Square | ContentFlags.Sliced | ContentFlags.Big, SetTileSize)
                                       .SetSortingOrder(20)
                                       .AddCollider()
                                       .Complete();
            GamePieceHelper.CreateWordVisual(Scene, tile.GetComponent<SpriteRenderer>(), "text", word, 20);
            tile.AddComponent<CMInteractable>();
            var draggable = tile.AddComponent<CMDraggable>();
            draggable.OnBeginDrag.AddListener(StartDrag);
            draggable.OnEndDrag.AddListener(StopDrag);
            var cmData = tile.AddComponent<CMData>();
            cmData.SetData(gameIdKey, word);
            cmData.SetData(audioKey, audioClip);
            return tile;
        }

        /// <summary>
        /// Height is a third of the width; a width of 3 gives a height of 1.
        /// </summary>
        private void SetTileSize(SpriteRenderer spriteRenderer) {
            var size = spriteRenderer.size;
            size.y = size.x / 3f; // Aspect ratio
            spriteRenderer.size = size;
        }

        /// <summary>
        /// The helper hands the button back through the callback, which sets the local before it is
        /// positioned at half the width and a tenth of the height and sized to 0.1; its click runs
        /// ValidateDrops.
        /// </summary>
        private CMInteractable CreateValidationButton() {
            CMInteractable button = null;
            GamePieceHelper.CreateValidationButton(Scene, interactable => button = interactable);
            button.transform.position = LayoutHelper.GetRelativePosition(0.5f, 0.1f);
            LayoutHelper.SetRelativeSize(button.gameObject, 0.1f);
            button.OnPointerClick.AddListener(item => ValidateDrops());
            buttonSize = button.transform.localScale;
            return button;
        }

        /// <summary>
        /// One item of the list; any missing audio, image or text child leaves that field null.
        /// </summary>
        private class MatchWordPictureData {
            public readonly string AudioPath;
            public readonly string ImagePath;
            public readonly string Text;

            public MatchWordPictureData(XmlElement node) {
                AudioPath = node.SelectSingleNode("audio")?.InnerText;
                ImagePath = node.SelectSingleNode("image")?.InnerText;
                Text = node.SelectSingleNode("text")?.InnerText;
            }
        }
    }
}
