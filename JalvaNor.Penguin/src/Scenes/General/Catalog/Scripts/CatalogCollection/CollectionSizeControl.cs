/*
 * Resizes a catalog section to fit the item count its sibling collection reports, and centers or
 * left-aligns the grid. Each count is turned into one or two rows, which set the grid's row
 * constraint. The content height and the layout's minimum height then tween over 0.8 seconds, and
 * SizeUpdated is raised on every tween step. In the editor outside play mode the sizes are set
 * directly.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts.CatalogCollection {
	[RequireComponent(typeof(ICatalogCollection))]
	public class CollectionSizeControl : MonoBehaviour {
		[SerializeField]
		private GridLayoutGroup grid = default;

		[SerializeField]
		private LayoutElement layout = default;

		[SerializeField]
		private float headerSize = 204;

		[SerializeField]
		private float minimumContentSize = 50f;

		[SerializeField]
		private RectTransform contentContainer = default;

		public UnityEvent SizeUpdated;

		public void Awake() {
			ICatalogCollection collection = GetComponent<ICatalogCollection>();
			if(collection == null) {
				return;
			}

			collection.OnUpdate += CollectionUpdated;
		}

		private void OnDestroy() {
			ICatalogCollection collection = GetComponent<ICatalogCollection>();
			if(collection == null) {
				return;
			}

			collection.OnUpdate -= CollectionUpdated;
		}

		private void CollectionUpdated(int count) {
			// An empty collection collapses to minimumContentSize and centers the grid.
			if(count <= 0) {
				UpdateSize(0);
				SetAlignment(true);
				return;
			}

			if(!(transform is RectTransform rectTransform)) {
				return;
			}

			float itemWidth = grid.cellSize.x + grid.spacing.x;
			// Partial columns count as whole ones. Example: width 1000 with 200 per item gives 5,
			// and width 1010 gives 6. Max keeps the result at least 1, so the later divisions
			// never divide by zero.
			int maxColumns = Mathf.Max(1, Mathf.CeilToInt(rectTransform.rect.width / itemWidth));
			// Examples with maxColumns 5: 3 items give 0, clamped up to 1 row; 7 items give 1 row;
			// 12 items give 2 rows.
			int rows = Mathf.Clamp(count / maxColumns, 1, 2);

			int columns = count / rows;

			UpdateSize(rows);
			// Example: 3 items in 1 row are 3 columns, fewer than 5, so the grid centers. 12 items
			// in 2 rows are 6 columns, so it aligns left.
			SetAlignment(columns < maxColumns);
		}

		private void UpdateSize(int rowCount) {
			float contentSize;
			if(rowCount <= 0) {
				contentSize = minimumContentSize;
			} else {
				// Example: 2 rows with cell height 300 and spacing 20 give 620, and the default
				// header size makes the minimum height 824.
				int visibleRows = Mathf.Max(Mathf.Min(3, rowCount), 1);

				grid.constraintCount = visibleRows;
				contentSize = visibleRows * grid.cellSize.y + (visibleRows - 1) * grid.spacing.y;
			}

			Vector2 sizeDelta = contentContainer.sizeDelta;
			sizeDelta.y = contentSize;

			if(Application.isEditor && !Application.isPlaying) {
				layout.minHeight = headerSize + contentSize;
				contentContainer.sizeDelta = sizeDelta;
			} else {
				DOTween.Sequence().Join(contentContainer.DOSizeDelta(sizeDelta, 0.8f))
					.Join(layout.DOMinSize(new Vector2(-1, headerSize + contentSize), 0.8f)).OnUpdate(() => {
						SizeUpdated?.Invoke();
					});
			}
		}

		private void SetAlignment(bool center) {
			RectTransform rectTransform = grid.GetComponent<RectTransform>();
			if(rectTransform != null) {
				// A pivot x of 0.5 centers the grid in its parent, and 0 pins its left edge.
				rectTransform.pivot = center ? new Vector2(0.5f, 0.5f) : new Vector2(0f, 0.5f);
			}
		}
	}
}
