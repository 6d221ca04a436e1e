/*
 * Starts each child at its own delay, measured from the start of the transition. Delays are sorted
 * in ascending order, and by default a hide walks them in reverse. Completions are counted through
 * handlers that stay subscribed only for a single transition. When the count reaches zero, this
 * item raises its own completion and, if set, deactivates on hide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	public class UiItemTimed : UiItemBase
	{
		#region Variables

		[SerializeField]
		private bool reverseOrderWhenDeactivating = true;
		[SerializeField]
		private bool deactivateOnHide;
		[SerializeField]
		private List<TimedUiItem> children = new List<TimedUiItem>();
		private int currentCounter;

		#endregion

		public override bool Visible
		{
			get => this.children.Find(item => item != null && item.UIItem != null && item.UIItem.Visible) != null;
			protected set => base.Visible = value;
		}

		protected override void SetVisibility(bool visibility, bool instant)
		{
			this.Animating = true;

			if (visibility)
			{
				this.gameObject.SetActive(true);
				if (!this.gameObject.activeSelf)
				{
					instant = true;
				}
				
				this.OnShow?.Invoke();
			}
			else
			{
				this.OnHide?.Invoke();
			}

			// The counter counts only entries with an item, since null entries never report.
			this.currentCounter = this.children.FindAll(child => child != null && child.UIItem != null).Count;
			if (this.currentCounter > 0)
			{
				foreach (TimedUiItem child in this.children)
				{
					if (child == null || child.UIItem == null)
					{
						continue;
					}

					// Handlers are added before any child is started, so completions a child
					// raises synchronously, including on the instant path, are still counted.
					if (visibility)
					{
						child.UIItem.OnShowComplete += this.ChildShowComplete;
					}
					else
					{
						child.UIItem.OnHideComplete += this.ChildHideComplete;
					}

				}

				if (instant || !this.gameObject.activeInHierarchy)
				{
					this.SetVisibilityInstantAll(visibility);
					return;
				}
				
				this.StartCoroutine(StartIntervalRoutine(visibility));
			}
			else
			{
				// With no usable entries, the counter goes from 0 to -1 and the completion is
				// raised immediately.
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
		
		private IEnumerator StartIntervalRoutine(bool visible)
		{
			int index = 0;
			int step = 1;
			// The start index for a hide uses only Count, so it is unaffected by the sort that
			// follows.
			if (this.reverseOrderWhenDeactivating && !visible)
			{
				index = this.children.Count - 1;
				step = -1;
			}
			
			// The sort runs on every transition and reorders the serialized list in place.
			this.children.Sort((first, second) => first.Delay.CompareTo(second.Delay));
			
			float interval = 0;
			while (index >= 0 && index < this.children.Count)
			{
				TimedUiItem child = this.children[index];
				if (child == null || child.UIItem == null)
				{
					index += step;
					continue;
				}

				// Each wait is the gap between this entry's delay and the previous entry's delay,
				// so children start at their own offsets. With delays 0.2, 0.5 and 1.0, a show
				// waits 0.2, 0.3 and 0.5, starting the children at 0.2, 0.5 and 1.0. A hide starts
				// at the last entry with no wait, then waits 0.5 and 0.3, starting the children at
				// 0, 0.5 and 0.8. If the previous entry is null, interval keeps its last value.
				if (index - step >= 0 && index - step < this.children.Count)
				{
					TimedUiItem prev = this.children[index - step];
					if (prev != null)
					{
						interval = Mathf.Abs(child.Delay - prev.Delay);
					}
				}
				else if (!(this.reverseOrderWhenDeactivating && !visible))
				{
					interval = child.Delay;
				}
				else
				{
					interval = 0;
				}

				yield return new WaitForSeconds(interval);

				// Ignored children were counted in currentCounter, so each one is reported
				// complete here to balance the count.
				if (child.UIItem.IgnoreInSequence)
				{
					if (visible)
					{
						this.ChildShowComplete();
					}
					else
					{
						this.ChildHideComplete();
					}

					index += step;
					continue;
				}
				
				child.UIItem.SetVisibility(visible);

				index += step;
			}
		}

		private void SetVisibilityInstantAll(bool visible)
		{
			foreach (TimedUiItem child in this.children)
			{
				if (child == null || child.UIItem == null)
				{
					continue;
				}

				if (child.UIItem.IgnoreInSequence)
				{
					if (visible)
					{
						this.ChildShowComplete();
					}
					else
					{
						this.ChildHideComplete();
					}

					continue;
				}

				child.UIItem.SetInstantVisibility(visible);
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
				this.SetInteractable(true);
				this.Animating = false;

				// Unsubscribing when the count reaches zero keeps later completions from these
				// children from affecting a finished transition.
				foreach (TimedUiItem child in this.children)
				{
					if (child != null && child.UIItem != null)
					{
						child.UIItem.OnShowComplete -= this.ChildShowComplete;
					}
				}
			}
		}
		private void ChildHideComplete()
		{
			if (--this.currentCounter <= 0)
			{
				this.OnHideComplete?.Invoke();
				this.Animating = false;
				foreach (TimedUiItem child in this.children)
				{
					if (child != null && child.UIItem != null)
					{
						child.UIItem.OnHideComplete -= this.ChildHideComplete;
					}
				}

				if (this.deactivateOnHide)
				{
					this.gameObject.SetActive(false);
				}
			}
		}

		public void Add(UiItemBase item, float delay)
		{
			this.children.Add(new TimedUiItem(item, delay));
		}

		public void Remove(UiItemBase item)
		{
			if (item == null)
			{
				return;
			}

			// Every entry that wraps the item is removed, whatever its delay.
			this.children.RemoveAll(uiItem => uiItem.UIItem == item);
		}

		public void Clear()
		{
			for (int i = this.children.Count - 1; i >= 0; i--)
			{
				TimedUiItem child = this.children[i];
				this.Remove(child.UIItem);
			}

			this.children.Clear();
		}
		
		/// <summary>
		/// Pairs a child with its delay in seconds, the value the coroutine passes to
		/// WaitForSeconds. The constructor serves runtime calls to Add.
		/// </summary>
		[Serializable]
		private class TimedUiItem
		{
			#region Variables

			[SerializeField] 
			private float delay;
			[SerializeField] 
			private UiItemBase uiItem;

			#endregion

			#region Accessors

			public float Delay => this.delay;
			public UiItemBase UIItem => this.uiItem;
			#endregion
			
			public TimedUiItem(UiItemBase uiItem, float delay)
			{
				this.uiItem = uiItem;
				this.delay = delay;
			}
		}
	}
}
