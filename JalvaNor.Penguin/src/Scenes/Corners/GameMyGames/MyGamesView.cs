/*
 * Shows a horizontally scrolling grid with one button per available game type; each button opens
 * GameDifficultySelectView with that type and its colour. Load clears the old buttons, rebuilds
 * them, chooses one or two rows, and then resets the scroll to the left edge after a frame. The
 * grid container stays hidden until ShowComplete fades it in. The arrow buttons move two cells at
 * a time through one shared coroutine, and OnScroll shows or hides the arrows from the scroll
 * position.
 */
using System.Collections;
using JalvaNor.Penguin.Scenes.Corners.GameCorner.Scripts;
using JalvaNor.Penguin.Scenes.Corners.GameDifficultySelect;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Views;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.GameMyGames {
    public class MyGamesView : SimpleView {

        [SerializeField] private GridLayoutGroup grid;

        [SerializeField] private ScrollRect scrollRect;

        [SerializeField] private PenguinImageButton gameButtonPrefab;
        [SerializeField] private GameButtonCollection gameButtonCollection;

        [SerializeField] private UiItemBase gameCollectionView;

        [SerializeField] private UiItemBase arrowLeft;
        [SerializeField] private UiItemBase arrowRight;

        private Coroutine scrollRoutine;

        protected override void Awake() {
            base.Awake();
            // Registered once here, so the arrows follow every scroll change, whether from
            // dragging or from ScrollTo.
            scrollRect.onValueChanged.AddListener(OnScroll);
        }

        protected override IEnumerator Load() {
            yield return base.Load();

            for (int i = 0; i < grid.transform.childCount; i++) {
                Destroy(grid.transform.GetChild(i).gameObject);
            }

            var gameTypes = CatalogView.GetAvailableGameTypes();
            foreach (string gameType in gameTypes) {
                AddGameButton(gameType);
            }

            CalculateRows();

            // Waits for layout to size the content, then writes 0.1 and 0, so the final 0 is a
            // real change of value and the grid ends at the left edge.
            yield return new WaitForEndOfFrame();
            scrollRect.horizontalNormalizedPosition = 0.1f;
            scrollRect.horizontalNormalizedPosition = 0;

            // Hidden instantly here, then faded in by ShowComplete after the view's own show
            // finishes.
            gameCollectionView.SetInstantVisibility(false);
        }

        protected override void ShowComplete() {
            base.ShowComplete();
            gameCollectionView.SetVisibility(true);
        }

        public void ScrollRight() {
            // Any running scroll is stopped first, so two lerps cannot fight over the position.
            if (scrollRoutine != null) {
                StopCoroutine(scrollRoutine);
            }

            scrollRoutine = StartCoroutine(ScrollTo(scrollRect.horizontalNormalizedPosition + GetOffset()));
        }

        public void ScrollLeft() {
            if (scrollRoutine != null) {
                StopCoroutine(scrollRoutine);
            }

            scrollRoutine = StartCoroutine(ScrollTo(scrollRect.horizontalNormalizedPosition - GetOffset()));
        }

        /// <summary>
        /// Converts two cells into normalised scroll units. Example: content 2000 and viewport 800
        /// leave 1200 to scroll; one cell plus spacing is 200 + 40 = 240, which is 0.2, so the step
        /// is 0.4.
        /// </summary>
        private float GetOffset() {
            float totalSpaceToInvoke = scrollRect.content.rect.width - scrollRect.viewport.rect.width;
            float offset = grid.cellSize.x + grid.spacing.x;

            float oneCellPercent = offset / totalSpaceToInvoke;
            return oneCellPercent * 2;
        }

        /// <summary>
        /// Eases the position over half a second. The target is clamped to 0..1 first, so steps
        /// past either end stop at the edge.
        /// </summary>
        private IEnumerator ScrollTo(float position) {
            const float time = 0.5f;

            position = Mathf.Clamp01(position);

            float startPosition = scrollRect.horizontalNormalizedPosition;
            for (float progress = 0; progress <= 1; progress += Time.deltaTime / time) {
                scrollRect.horizontalNormalizedPosition = Mathf.Lerp(startPosition, position, progress);
                yield return null;
            }

            // The loop can end with progress just under 1, so the exact target is set at the end.
            scrollRect.horizontalNormalizedPosition = position;
        }

        private void AddGameButton(string gameType) {
            PenguinImageButton btn = Instantiate(gameButtonPrefab, grid.transform, false);
            GameButtonData gameData = gameButtonCollection.FindButtonData(gameType);
            btn.SetImage(gameData.Image);
            btn.SetOnClick(() => GameButtonClicked(gameType, gameData.GameColor));
        }
        
        private void CalculateRows() {
            // Fewer than 8 buttons fit on one row; 8 or more use two rows.
            grid.constraintCount = grid.transform.childCount < 8 ? 1 : 2;
        }

        private void OnScroll(Vector2 scroll) {
            // If the content fits inside the viewport, there is nothing to scroll and both arrows
            // hide.
            if (scrollRect.content.rect.width <= scrollRect.viewport.rect.width) {
                arrowLeft.SetVisibility(false);
                arrowRight.SetVisibility(false);
                return;
            }

            // The arrows hide within 0.1 of their end; for example, at 0.95 only the left arrow
            // shows.
            arrowLeft.SetVisibility(scroll.x > 0.1f);
            arrowRight.SetVisibility(scroll.x < 0.9f);
        }

        /// <summary>
        /// The keys are the ones GameDifficultySelectView.Load reads back.
        /// </summary>
        private static void GameButtonClicked(string gameType, Color gameColor) {
            ViewData viewData = new ViewData();
            viewData.SetMeta(GameDifficultySelectView.ARG_GAME_TYPE, gameType);
            viewData.SetMeta(GameDifficultySelectView.ARG_GAME_COLOR, gameColor);
            ViewController.Instance.OpenView<GameDifficultySelectView>(viewData);
        }

    }
}
