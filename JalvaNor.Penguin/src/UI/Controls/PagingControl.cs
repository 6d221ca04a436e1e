/*
 * Draws a row of page indicator items, one per page, and colours the selected one differently; a
 * tap can optionally select an item. UpdateControl rebuilds every item from scratch, and the
 * setters for size, selection and interaction call it after any change. ExecuteInEditMode makes
 * Awake, and with it the rebuild, run in the editor too.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Controls
{
	[ExecuteInEditMode]
	public class PagingControl : MonoBehaviour
	{
		[System.Serializable]
		public class IndexChangedEvent : UnityEvent<int>
		{
		}

		[Header("Controls")]
		[SerializeField]
		private RectTransform pageControlItemPrefab;
		[SerializeField]
		private Color colorActive;
		[SerializeField]
		private Color colorInactive;

		[Header("Settings")]
		[SerializeField]
		private int size = 4;
		[SerializeField]
		private int selectedIndex;
		[SerializeField]
		private bool allowInteraction = true;

		public IndexChangedEvent OnSelectedIndexChanged;

		void Awake()
		{
			UpdateControl();
		}

		public void UpdateControl()
		{
			// Delete all childs
			this.transform.DestroyAllChildren();

			// Add new items to the widget
			for(int i = 0; i < size; i++)
			{
				// Passing false for worldPositionStays keeps the prefab's local layout under this
				// parent.
				var itemNew = Instantiate(pageControlItemPrefab, transform, false);
				var imageNew =  itemNew.GetComponentInChildren<Image>();
				if (imageNew != null)
				{
					// An index outside 0..size-1 leaves every item inactive.
					imageNew.color = (i == selectedIndex) ? colorActive : colorInactive;
				}

				if (allowInteraction)
				{
					var buttonNew = itemNew.GetComponent<Button>();
					if (buttonNew != null)
					{
						// Copying the loop variable gives each listener its own index instead of
						// the final loop value.
						int index = i;
						buttonNew.onClick.AddListener(() =>
						{
							// Setting SelectedIndex rebuilds all items, including this button,
							// before the event is raised with the new index.
							if (SelectedIndex != index)
							{
								SelectedIndex = index;
								OnSelectedIndexChanged?.Invoke(selectedIndex);
							}
						});
					}
				}
			}
		}

		public bool AllowInteraction
		{
			get
			{
				return allowInteraction;
			}

			set
			{
				if (allowInteraction == value) return;
				allowInteraction = value;
				this.UpdateControl();
			}
		}

		public int SelectedIndex
		{
			get
			{
				return selectedIndex;
			}

			set
			{
				if (selectedIndex == value) return;
				selectedIndex = value;
				this.UpdateControl();
			}
		}

		public int Size
		{
			get
			{
				return size;
			}

			set
			{
				if (size == value) return;
				size = value;
				// Selection goes back to the first page because the old index may be past the new
				// count.
				this.selectedIndex = 0;
				this.UpdateControl();
			}
		}
	}
}
