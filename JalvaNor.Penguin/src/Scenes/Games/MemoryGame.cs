/*
 * Runs a pairs-matching card game: settings give the card count, each assignment supplies a list
 * of image paths, and each round deals two face-down tiles per chosen image in a shuffled grid.
 * Taps and finished flips from the cards are forwarded to the current GameState object, which
 * decides what they mean. DefaultState collects two flipped cards, EvaluateState compares them and
 * either keeps a match or flips both back, and EmptyState and HintState ignore taps. Setup has to
 * run before StartRoundRoutine, because the round adds its cards to the group and zone that Setup
 * creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using DG.Tweening;
using UnityEngine;

using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Components.Layouts;
using JalvaNor.Penguin.Scenes.Games.Components.Sorts;
using JalvaNor.Penguin.Scenes.Games.Helpers;
using static JalvaNor.Penguin.Scenes.Games.Helpers.Animation;
using JalvaNor.Penguin.Scenes.Games.View;
using JalvaNor.Penguin.Source.Assets;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Games
{
    public sealed class MemoryGame : BaseGame
    {
        private const string CARD_ID_KEY = "memory.card.id";
        /// <summary>
        /// Upper bound on the ids kept in lastFlippedCards; RememberFlippedCard drops the oldest
        /// entries to stay within it.
        /// </summary>
        private const int LAST_FLIPPED_CARD_MAX_COUNT = 5;
        
        /// <summary>
        /// Number of pairs per round, half the "cards" setting; the round completes when
        /// matchedPairs reaches it.
        /// </summary>
        private int pairCount;
        private CMZone zone;
        private CMGroup cardGroup;
        /// <summary>
        /// Distinct image paths from the current assignment, filled by StartAssignmentRoutine and
        /// drawn from by each round.
        /// </summary>
        private List<string> assetPaths;
        private int matchedPairs;
        private Queue<string> lastFlippedCards;
        /// <summary>
        /// Receives every tap and finished flip. It is replaced through SetState, except during a
        /// hint, where HintRoutine swaps it directly and StartState is not run again on restore.
        /// </summary>
        private GameState state;
        
        /// <summary>
        /// One phase of a turn. Subclasses decide what a card tap or a completed flip means in that
        /// phase, and StartState runs when SetState makes the phase current.
        /// </summary>
        private abstract class GameState
        {
            protected readonly MemoryGame Game;
            
            public abstract void CardTapped(GameObject card);
            public abstract void CardSwapped(GameObject card);
            
            protected GameState(MemoryGame game)
            {
                Game = game;
            }
            
            public virtual void StartState()
            {
            }
        }
        
        private class EmptyState : GameState
        {
            public EmptyState(MemoryGame game) : base(game)
            {
            }

            public override void StartState()
            {
                base.StartState();
                Game.DisableHint();
            }

            public override void CardTapped(GameObject card)
            {
            }

            public override void CardSwapped(GameObject card)
            {
            }
        }
        
        /// <summary>
        /// Active only while a hint plays. It records flips of cards other than the hint card so
        /// that HintRoutine can replay them into the state that was interrupted.
        /// </summary>
        private class HintState : GameState
        {
            public GameObject HintCard;
            public readonly List<GameObject> SwappedCards = new List<GameObject>();

            public HintState(MemoryGame game) : base(game)
            {
            }

            public override void CardTapped(GameObject card)
            {
            }

            public override void CardSwapped(GameObject card)
            {
                if (card != HintCard)
                {
                    SwappedCards.Add(card);
                }
            }
        }
        
        /// <summary>
        /// Starts a new turn. Each turn gets a fresh instance, so card1 starts empty and cardSwaps
        /// starts at 2.
        /// </summary>
        private class DefaultState : GameState
        {
            private GameObject card1;
            private GameObject card2;
            
            /// <summary>
            /// Tap budget for the turn: the first two taps flip a card, and any later tap in the
            /// same turn only decrements it.
            /// </summary>
            private int cardSwaps = 2;
            
            public DefaultState(MemoryGame game) : base(game)
            {
            }

            public override void StartState()
            {
                base.StartState();
                Game.EnableHint();
            }

            public override void CardTapped(GameObject card)
            {
                if (--cardSwaps >= 0)
                {
                    card.GetComponent<CMSwap>().Swap();
                    // The tapped card is locked, so tapping it again cannot count as the second
                    // card of the pair.
                    card.GetComponent<CMInteractable>().Interactable = false;
                }
            }

            public override void CardSwapped(GameObject card)
            {
                Game.RememberFlippedCard(card.GetComponent<CMData>().GetData(CARD_ID_KEY) as string);
                // The first finished flip is held. The second hands both cards to EvaluateState,
                // which ends this turn.
                if (card1 == null)
                {
                    card1 = card;
                }
                else
                {
                    card2 = card;
                    Game.SetState(new EvaluateState(Game, card1, card2));
                }
            }
        }
        
        /// <summary>
        /// Compares the two face-up cards of a turn. Taps and flips are ignored and the hint is
        /// disabled until it installs the next DefaultState.
        /// </summary>
        private class EvaluateState : GameState
        {
            private readonly GameObject card1;
            private readonly GameObject card2;
            
            public EvaluateState(MemoryGame game, GameObject card1, GameObject card2) : base(game)
            {
                this.card1 = card1;
                this.card2 = card2;
            }

            public override void StartState()
            {
                base.StartState();
                Game.DisableHint();
                Game.StartCoroutine(EvaluationRoutine());
            }

            public override void CardTapped(GameObject card)
            {
            }

            public override void CardSwapped(GameObject card)
            {
            }

            private IEnumerator EvaluationRoutine()
            {
                // Waits one frame before comparing the two cards.
                yield return null;
                
                // The different fallbacks -1 and -2 keep two cards that both lack an id from ever
                // comparing equal.
                if (card1.GetComponent<CMData>(true).GetData(CARD_ID_KEY, -1) == card2.GetComponent<CMData>(true).GetData(CARD_ID_KEY, -2))
                {
                    Game.ShowPositiveFeedback(card1);
                    Game.ShowPositiveFeedback(card2);
                    // Matched cards stay locked for the rest of the round.
                    card1.GetComponent<CMInteractable>().Interactable = false;
                    card2.GetComponent<CMInteractable>().Interactable = false;
                    // For example, with pairCount 6 the sixth match reaches 6, waits two seconds
                    // and completes the round, and no new DefaultState is set.
                    if (++Game.matchedPairs >= Game.pairCount)
                    {
                        yield return new WaitForSeconds(2f);
                        Game.CompleteRound();
                    }
                    else
                    {
                        Game.SetState(new DefaultState(Game));
                    }
                }
                else
                {
                    AnimationHelper.ShowNegativeFeedback(card1);
                    AnimationHelper.ShowNegativeFeedback(card2);
                    Game.RegisterMistake();
                    yield return new WaitForSeconds(1f);
                    // The cards are flipped back one frame apart. Interactivity and the next turn
                    // are restored only in card2's flip callback, after both cards have turned.
                    card1.GetComponent<CMSwap>().Swap();
                    yield return null;
                    card2.GetComponent<CMSwap>().Swap(() =>
                    {
                        card1.GetComponent<CMInteractable>().Interactable = true;
                        card2.GetComponent<CMInteractable>().Interactable = true;
                        Game.SetState(new DefaultState(Game));
                    });
                }
            }
        }

        public MemoryGame(GameView view, GameScene scene, ContentBundle bundle, XmlDocument gameXml) : base(view, scene, bundle, gameXml)
        {
            state = new EmptyState(this);
        }

        protected override void ReadSettings(XmlElement settingsNode)
        {
            // Integer division, so a "cards" value of 7 gives 3 pairs. A missing or non-numeric
            // attribute makes int.Parse throw.
            pairCount = int.Parse(settingsNode.GetAttribute("cards")) / 2;
        }

        public override void ShowHint()
        {
            base.ShowHint();
            StartCoroutine(HintRoutine());
        }

        private IEnumerator HintRoutine()
        {
            StartHintPlaying();
            // While the hint card is showing, state is replaced with HintState so taps are
            // ignored. The saved state is restored afterwards, so a turn in progress resumes with
            // its own first card and remaining tap budget.
            var savedState = state;
            var hintState = new HintState(this);
            state = hintState;
            CMSwapCard hintCard;
            // Picks random cards until it finds one that is not showing its front, so an already
            // revealed card is never used as the hint.
            do
            {
                hintCard = cardGroup.Items[UnityEngine.Random.Range(0, cardGroup.Items.Count)].GetComponent<CMSwapCard>();
            } while (hintCard.GetComponent<CMSwapCard>().IsFront);
            hintState.HintCard = hintCard.gameObject;
            // Two swaps of the hint card are awaited, so it returns to the back it started on
            // before play resumes.
            yield return hintCard.WaitForSwap();
            yield return hintCard.WaitForSwap();
            state = savedState;
            // Flips that other cards finished during the hint are passed on to the restored state,
            // so a turn in progress still counts them.
            foreach (var swappedCard in hintState.SwappedCards)
            {
                state?.CardSwapped(swappedCard);
            }
            StopHintPlaying(true);
        }

        public override IEnumerator Setup()
        {
            var container = GetGameObject("Group");

            cardGroup = container.AddComponent<CMGroup>();
            cardGroup.SortBehaviour = new CMRandomSort();
            zone = LayoutHelper
                .SetFullHeight(
                    LayoutHelper
                        .SetFullWidth(
                            LayoutHelper.AddZone(container), 0.05f),
                    0.05f);
            zone.transform.position = LayoutHelper.GetRelativePosition(HorizontalAnchor.CenterLeft, VerticalAnchor.CenterTop, 0f, -0.06f);
            
            // Finds the smallest column count with columns >= rows that divides the pieces evenly.
            // For 12 pieces the loop tries 1x12, 2x6 and 3x4, then stops at 4 columns by 3 rows.
            // For 10 pieces it skips 3 and 4, because they leave a remainder, and stops at 5 by 2.
            // At worst it ends with one row.
            var pieceCount = pairCount * 2;
            var columns = 0;
            var rows = 0;
            do
            {
                columns++;
                rows = pieceCount / columns;
                if (pieceCount % columns > 0)
                {
                    rows++;
                }
            } while (columns < rows || pieceCount % columns != 0);
            
            var layout = new CMGridLayout
            {
                StartAxis = CMGridLayout.Axis.Horizontal,
                StartCorner = CMGridLayout.Corner.UpperLeft,
                Columns = columns,
                Rows = rows,
                Rescale = true,
                RelativeSpacing = 0.025f,
                MaxRelativeSize = 0.2f
            };
            zone.LayoutBehaviour = layout;

            yield return null;
        }

        protected override IEnumerator StartAssignmentRoutine()
        {
            var images = GetRandomAssignment()["image-list"]?.ChildNodes;
            if (images == null)
            {
                GameFailed("No images available");
                yield break;
            }
            assetPaths = new List<string>(images.Count);
            // Duplicate paths are dropped, so the count check below measures distinct images.
            foreach (XmlNode node in images)
            {
                if (!assetPaths.Contains(node.InnerText))
                {
                    assetPaths.Add(node.InnerText);
                }
            }
            if (assetPaths.Count < pairCount)
            {
                GameFailed("Game needs more images than are provided");
            }
            yield break;
        }

        protected override IEnumerator StartRoundRoutine()
        {
            matchedPairs = 0;
            lastFlippedCards = new Queue<string>(LAST_FLIPPED_CARD_MAX_COUNT);
            
            if (assetPaths.Count < pairCount)
            {
                GameFailed("Game needs more round assets then are provided");
            }
            else
            {
                // The HashSet keeps drawing random paths until pairCount distinct ones are chosen.
                // The count check above guarantees that enough distinct paths exist for this loop
                // to finish.
                var selectedAssets = new HashSet<string>();
                while (selectedAssets.Count < pairCount)
                {
                    selectedAssets.Add(assetPaths[UnityEngine.Random.Range(0, assetPaths.Count)]);
                }

                var index = 0;
                foreach (string path in selectedAssets)
                {
                    var handle = Bundle.LoadAsset<Sprite>(path);
                    yield return handle;
                    var img = handle.Asset;
                    // Both tiles of a pair share the same index. The post-increment on the second
                    // call moves to the next index for the next image.
                    var card = CreateTile(img, index);
                    cardGroup.Add(card);
                    card = CreateTile(img, index++);
                    cardGroup.Add(card);
                }

                foreach (var card in cardGroup.Items)
                {
                    var interactable = card.GetComponent<CMInteractable>();
                    var swap = card.GetComponent<CMSwap>();
                    // Listeners are added each round to freshly created cards, because
                    // CompleteRoundRoutine destroys the previous round's cards.
                    interactable.OnPointerClick.AddListener(CardTapped);
                    swap.OnSwap.AddListener(CardSwapped);
                }

                // Shuffles the card order with the group's random sort, then lays the cards out in
                // the grid built by Setup.
                cardGroup.Sort();
                zone.Layout();
                
                yield return AnimationHelper.Animate(cardGroup.Items, new DealAnimation(
                    0f,
                    AnimationSequence.Sequential,
                    LayoutHelper.GetGameCenter() + Vector3.down * LayoutHelper.GetGameHeight() * 0.75f,
                    AnimationType.In)).WaitForCompletion();
                // Play is enabled only after the deal animation finishes. Until then the state
                // remains the EmptyState from the constructor or from the previous round's
                // completion.
                SetState(new DefaultState(this));
            }
        }

        protected override IEnumerator CompleteRoundRoutine()
        {
            // Switching to EmptyState first makes taps during the deal-out animation do nothing
            // and disables the hint.
            SetState(new EmptyState(this));
            
            yield return AnimationHelper.Animate(cardGroup.Items, new DealAnimation(
                0f,
                AnimationSequence.Simultaneous,
                LayoutHelper.GetGameCenter() + Vector3.down * LayoutHelper.GetGameHeight() * 0.75f,
                AnimationType.Out)).WaitForCompletion();
            // Each card object is destroyed and then the group is emptied, so the next round
            // starts with no items.
            foreach (GameObject card in cardGroup)
            {
                Destroy(card);
            }
            cardGroup.Clear();
        }

        private void SetState(GameState newState)
        {
            // The new state is made current before StartState runs, so anything StartState
            // triggers already goes to it.
            state = newState;
            newState.StartState();
        }

        private void CardTapped(GameObject card)
        {
            state?.CardTapped(card);
        }
        
        private void CardSwapped(GameObject card)
        {
            state?.CardSwapped(card);
        }

        private GameObject CreateTile(Sprite s, int index)
        {
            var piece = GamePieceHelper.CreateFlipTile(Scene, s.name, s, 2);
            // Tiles start face down, which the hint's search for a back-facing card relies on.
            piece.GetComponent<CMSwapCard>().SetBack();
            piece.GetComponent<CMData>().SetData(CARD_ID_KEY, index);
            return piece;
        }

        private void RememberFlippedCard(string id)
        {
            // Drops the oldest ids until there is room. With five ids stored, the sixth call
            // dequeues the first one and then enqueues the new id.
            while (lastFlippedCards.Count >= LAST_FLIPPED_CARD_MAX_COUNT)
            {
                lastFlippedCards.Dequeue();
            }
            lastFlippedCards.Enqueue(id);
        }
        
    }
}
