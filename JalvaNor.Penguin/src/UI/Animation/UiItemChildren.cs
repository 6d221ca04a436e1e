/*
 * Gathers every UiItemBase below this object, including inactive ones, and forwards show and hide
 * to each of them. It raises its own completion once all of them have reported. Its subscriptions
 * to the children last from Add until Remove or OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	public class UiItemChildren : UiItemBase
	{
		#region Variables

		private readonly List<UiItemBase> children = new List<UiItemBase>();
		private int currentCounter;

		#endregion

		private void Start()
		{
			this.UpdateChildren();
		}

		private void OnDestroy()
		{
			foreach (UiItemBase uiItem in this.children)
			{
				uiItem.OnShowComplete -= this.ChildShowComplete;
				uiItem.OnHideComplete -= this.ChildHideComplete;
			}
		}

		[ContextMenu("Update Children")]
		public void UpdateChildren()
		{
			// Existing children are removed first, which also unsubscribes them, so running this
			// again from the context menu does not double the handlers.
			for (int i = this.children.Count - 1; i >= 0; i--)
			{
				UiItemBase uiItem = this.children[i];
				this.Remove(uiItem);
			}

			// GetComponentsInChildren returns this component and all deeper descendants as well.
			// Items under a nested container are therefore added here directly.
			UiItemBase[] uiItems = this.GetComponentsInChildren<UiItemBase>(true);
			
			foreach (UiItemBase uiItem in uiItems)
			{
				if (uiItem == this)
				{
					continue;
				}

				this.Add(uiItem);
			}
		}

		protected override void SetVisibility(bool visibility, bool instant)
		{
			if (visibility)
			{
				this.gameObject.SetActive(true);
				this.OnShow?.Invoke();
			}
			else
			{
				this.OnHide?.Invoke();
			}

			// Counts every child, including null entries, which report completion at once below.
			this.currentCounter = this.children.Count;
			if (this.currentCounter > 0)
			{
				foreach (UiItemBase child in this.children)
				{
					if (child == null)
					{
						if (visibility)
						{
							this.ChildShowComplete();
						}
						else
						{
							this.ChildHideComplete();
						}

						continue;
					}

					if (instant)
					{
						child.SetInstantVisibility(visibility);
					}
					else
					{
						child.SetVisibility(visibility);
					}
				}
			}
			else
			{
				if (visibility)
				{
					this.ChildShowComplete();
				}
				else
				{
					this.ChildHideComplete();
				}
			}
		}

		protected override void Reset()
		{
		}

		private void ChildShowComplete()
		{
			if (--this.currentCounter <= 0)
			{
				this.OnShowComplete?.Invoke();
				// A completed show also turns raycast blocking back on through SetInteractable.
				this.SetInteractable(true);
				this.Animating = false;
			}
		}

		private void ChildHideComplete()
		{
			if (--this.currentCounter <= 0)
			{
				this.OnHideComplete?.Invoke();
				this.Animating = false;
			}
		}

		public void Add(UiItemBase item)
		{
			this.children.Add(item);
			item.OnShowComplete += this.ChildShowComplete;
			item.OnHideComplete += this.ChildHideComplete;
		}

		public void Remove(UiItemBase item)
		{
			this.children.Remove(item);
			item.OnShowComplete -= this.ChildShowComplete;
			item.OnHideComplete -= this.ChildHideComplete;
		}

		public void Clear()
		{
			// The loop runs backwards so the index stays valid while Remove shrinks the list.
			for (int i = this.children.Count - 1; i >= 0; i--)
			{
				this.Remove(this.children[i]);
			}

			this.children.Clear();
		}
	}
}
