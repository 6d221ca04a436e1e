/*
 * A card-matching round game. The assignment supplies a list of image paths from its XML. Each
 * round picks `answerCount` distinct images, builds one small card per image, and makes a large
 * twin of the first one. All cards are dealt in, and the big card is swapped for `showDuration`
 * seconds. The small cards are then swapped and made tappable. Tapping the small card marked
 * correct completes the round, while any other card registers a mistake. The hint reruns the swaps
 * briefly, with input blocked until it ends.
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
using static JalvaNor.Penguin.Scenes.Games.Helpers.Animation;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games {
    public class ObjectRecognitionGame : BaseGame {
        /// <summary>
        /// Key under which each card's `CMData` stores whether it matches the big card.
        /// `CardTapped` reads it.
        /// </summary>
        private const string cardCorrectKey = "objectrecognition.correct";
        /// <summary>
        /// Seconds the big card stays swapped before the small cards become tappable.
        /// </summary>
        private const float showDuration = 3f;
        private int answerCount;
        private CMGroup cardGroup;
        private CMZone cardZone;
        private List<string> assetPaths;
        /// <summary>
        /// Twin of the correct card, kept outside `cardGroup`, so every loop over the group skips
        /// it. It is destroyed separately.
        /// </summary>
        private GameObject bigCard;

        public ObjectRecognitionGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml) : base(view, scene, bundle, gameXml) {

        }

        public override void ShowHint() {
            base.ShowHint();
            StartCoroutine(ShowHintRoutine());
        }

        /// <summary>
        /// Cards are made non-interactable first, so taps during the two short waits are ignored.
        /// Each card is re-enabled only after its collider has been off for one frame.
        /// </summary>
        private IEnumerator ShowHintRoutine() {
            StartHintPlaying();
            bigCard.GetComponent<CMSwap>().Swap();
            foreach (GameObject card in cardGroup) {
                card.GetComponent<CMSwap>().Swap();
                card.GetComponent<CMInteractable>().Interactable = false;
            }
            yield return new WaitForSeconds(.3f);
            bigCard.GetComponent<CMSwap>().Swap();
            foreach (GameObject card in cardGroup) {
                card.GetComponent<CMSwap>().Swap();
            }
            yield return new WaitForSeconds(.2f);
            // This handles one card per frame, so with four cards the hint ends four frames after
            // the last wait.
            foreach (GameObject card in cardGroup) {
                var collider = card.GetComponent<Collider2D>();
                collider.enabled = false;
                yield return null;
                collider.enabled = true;
                card.GetComponent<CMInteractable>().Interactable = true;
            }
            StopHintPlaying();
        }

        protected override void ReadSettings(XmlElement settingsNode) {
            // Falls back to 1 when the `answers` attribute is absent.
            answerCount = XmlUtil.GetIntAttribute(settingsNode, "answers", 1);
        }

        public override IEnumerator Setup() {
            var cards = GetGameObject("cards");
            cardGroup = cards.AddComponent<CMGroup>();
            cardGroup.SortBehaviour = new CMRandomSort();
            cardZone = LayoutHelper.AddZone(cards)
                .SetFullWidth(margin: .05f)
                .SetRelativeHeight(VerticalAnchor.Bottom, 0.4f, 0.1f);
            cardZone.LayoutBehaviour = new CMLinearLayout {
                Direction = CMLinearLayout.LinearDirection.Right,
                Center = true,
                FitImages = true,
                MaxRelativeSize = 0.25f,
                RelativeSpacing = 0.05f,
                Rescale = true
            };
            yield break;
        }

        protected override IEnumerator StartAssignmentRoutine() {
            // The `?.` turns a missing `image-list` element into null, which the check below
            // reports.
            var list = GetRandomAssignment()["image-list"]?.ChildNodes;
            if (list == null) {
                throw new NullReferenceException("No images available");
            }
            assetPaths = new List<string>(list.Count);
            foreach (XmlNode img in list) {
                assetPaths.Add(img.InnerText);
            }
            // Guarantees the distinct-pick loop in `StartRoundRoutine` can finish. For example,
            // paths a, a, b with `answers` 3 give two distinct values, so the assignment is
            // rejected here.
            if (assetPaths.Distinct().Count() < answerCount) {
                throw new ArgumentException("Game needs more images than are provided");
            }
            yield break;
        }

        protected override IEnumerator StartRoundRoutine() {
            var images = new HashSet<string>();
            // Picks answerCount distinct paths, since the set ignores repeats. The check in
            // StartAssignmentRoutine ensures the list has at least answerCount distinct entries.
            while (images.Count < answerCount) {
                images.Add(assetPaths.GetRandom());
            }
            // Only the first image enumerated from the set becomes the correct card, and only it
            // gets a big twin.
            var correct = true;
            foreach (var img in images) {
                var request = Bundle.LoadAsset<Sprite>(img);
                yield return request;
                var sprite = request.Asset;
                var card = CreateCard(sprite, correct);
                var interactable = card.GetComponent<CMInteractable>();
                // Cards stay untappable through the deal and the show period. They are enabled
                // after the big card is swapped back.
                interactable.Interactable = false;
                interactable.OnPointerClick.AddListener(CardTapped);
                cardGroup.Add(card);
                if (correct) {
                    bigCard = CreateCard(sprite, true);
                    LayoutHelper.SetRelativeSize(bigCard, 0.4f);
                    correct = false;
                }
            }
            // Reorders the group with the sort behaviour set in `Setup`, so the correct card's
            // place in the row is not fixed by creation order.
            cardGroup.Sort();
            cardZone.Layout();
            bigCard.transform.position = LayoutHelper.GetRelativePosition(HorizontalAnchor.CenterLeft, VerticalAnchor.CenterBottom, 0f, .2f);
            // The big card goes first, so the sequential deal brings it in before the row, and
            // capacity covers it plus every group card.
            var cards = new List<GameObject>(cardGroup.Items.Count + 1) {bigCard};
            foreach (GameObject card in cardGroup) {
                cards.Add(card);
            }
            var dealAnim = new DealAnimation(delay: 0, sequence: AnimationSequence.Sequential, dealPosition: LayoutHelper.GetRelativePosition(0.5f, -0.5f), animationType: AnimationType.In);
            yield return AnimationHelper.AppendCustomAnimation(DOTween.Sequence(), cards, dealAnim).WaitForCompletion();
            bigCard.GetComponent<CMSwap>().Swap();
            yield return new WaitForSeconds(showDuration);
            bigCard.GetComponent<CMSwap>().Swap();
            foreach (GameObject card in cardGroup) {
                card.GetComponent<CMSwap>().Swap();
                card.GetComponent<CMInteractable>().Interactable = true;
            }
            yield return new WaitForSeconds(.2f);
            foreach (GameObject card in cardGroup) {
                var collider = card.GetComponent<Collider2D>();
                collider.enabled = false;
                yield return null;
                collider.enabled = true;
            }
            EnableHint();
        }

        protected override IEnumerator CompleteRoundRoutine() {
            // Collects the big card together with the group, because it is not a member and would
            // otherwise stay on screen.
            var cards = new List<GameObject>(cardGroup.Items.Count + 1) {bigCard};
            foreach (GameObject card in cardGroup) {
                cards.Add(card);
            }
            // All cards move together by one full game size downward before being destroyed.
            var shrinkAnim = new MoveAnimation(mode: MoveAnimation.MoveMode.To, delay: 0, sequence: AnimationSequence.Simultaneous, positionOffset: Vector2.down * LayoutHelper.GetGameSize());
            yield return AnimationHelper.AppendCustomAnimation(DOTween.Sequence(), cards, shrinkAnim).WaitForCompletion();
            Destroy(bigCard);
            cardGroup.DestroyAndClear();
        }

        private void CardTapped(GameObject tappedCard) {
            // Blocks further taps while feedback plays. Only the wrong-answer path turns input
            // back on.
            foreach (GameObject card in cardGroup) {
                card.GetComponent<CMInteractable>().Interactable = false;
            }
            if (tappedCard.GetComponent<CMData>().GetData<bool>(cardCorrectKey)) {
                ShowPositiveFeedback(tappedCard).OnComplete(CompleteRound);
            }
            else {
                // Cards are re-enabled only when the negative feedback finishes, while
                // `RegisterMistake` runs at once.
                AnimationHelper.ShowNegativeFeedback(tappedCard).OnComplete(() => {
                    foreach (GameObject card in cardGroup) {
                        card.GetComponent<CMInteractable>().Interactable = true;
                    }
                });
                RegisterMistake();
            }
        }

        private GameObject CreateCard(Sprite s, bool correct) {
            // The sprite's name is passed along with the sprite to build the tile.
            var card = GamePieceHelper.CreateFlipTile(Scene, s.name, s);
            // Each card starts on its back side, which the later `Swap` calls toggle.
            card.GetComponent<CMSwapCard>().SetBack();
            card.GetComponent<CMData>().SetData(cardCorrectKey, correct);
            return card;
        }
    }
}
