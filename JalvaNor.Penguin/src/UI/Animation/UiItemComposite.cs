/*
 * A container with a serialized list of children. Its handlers stay subscribed to the children's
 * completion events only for a single transition. A guard count keeps the completion from firing
 * until every child has been started. With disableOnHide, the object is deactivated once the hide
 * is complete.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	public class UiItemComposite : UiItemBase
	{
		#region Variables

		[SerializeField] private bool disableOnHide;
		[SerializeField] private List<UiItemBase> children;

		private int currentCounter;

		#endregion

		public override bool Visible
		{
			// This is true when any child that is not ignored is visible. The setter writes the
			// base field, which this getter does not read.
			get => this.children.Find(uiItem => uiItem.Visible && !uiItem.IgnoreInSequence) != null;
			protected set => base.Visible = value;
		}

		protected override void SetVisibility(bool visibility, bool instant)
		{
			this.Animating = true;
			if (visibility)
			{
				this.gameObject.SetActive(true);
				this.OnShow?.Invoke();
			}
			else
			{
				this.OnHide?.Invoke();
			}

			// The counter is the list count plus 1 as a guard. Null and ignored children are
			// subtracted because they never report, and the call after the loop removes the guard.
			// Example: child A, an ignored child B and a null entry give 3 + 1 = 4; B drops it to
			// 3 and the null entry to 2; A's completion gives 1, and the final call gives 0. With
			// an empty list, the final call takes the counter to -1 and completes at once.
			this.currentCounter = this.children.Count;
			if (this.currentCounter > 0)
			{
				foreach (UiItemBase child in this.children)
				{
					if (child == null)
					{
						continue;
					}

					if (visibility)
					{
						child.OnShowComplete += this.ChildShowComplete;
					}
					else
					{
						child.OnHideComplete += this.ChildHideComplete;
					}
				}

				this.currentCounter += 1;
				foreach (UiItemBase child in this.children)
				{
					if (child == null || child.IgnoreInSequence)
					{
						this.currentCounter--;
						continue;
					}

					if (instant)
					{
						child.SetInstantVisibility(visibility);
						// With disableOnHide set, an instant hide deactivates this object inside
						// the loop, right after each child is set.
						if (this.disableOnHide && !visibility)
						{
							this.gameObject.SetActive(false);
						}
					}
					else
					{
						child.SetVisibility(visibility);
					}
				}
			}

			if (visibility)
			{
				this.ChildShowComplete();
			}
			else
			{
				this.ChildHideComplete();
			}
		}

		protected override void Reset()
		{

		}

		private void ChildShowComplete()
		{
			if (--this.currentCounter <= 0)
			{
				this.Visible = true;
				this.OnShowComplete?.Invoke();
				this.SetInteractable(true);
				this.Animating = false;
				// Unsubscribing here keeps later completions from the children from touching a
				// finished count. Add and Remove do not subscribe; this class subscribes to the
				// children only during a transition.
				foreach (UiItemBase child in this.children)
				{
					if (child == null)
					{
						continue;
					}

					child.OnShowComplete -= this.ChildShowComplete;
				}
			}
		}

		private void ChildHideComplete()
		{
			if (--this.currentCounter <= 0)
			{
				this.Visible = false;
				this.OnHideComplete?.Invoke();
				this.Animating = false;
				foreach (UiItemBase child in this.children)
				{
					if (child == null)
					{
						continue;
					}

					child.OnHideComplete -= this.ChildHideComplete;
				}

				if (this.disableOnHide)
				{
					this.gameObject.SetActive(false);
				}
			}
		}

		public void Add(UiItemBase item)
		{
			this.children.Add(item);
		}

		public void Remove(UiItemBase item)
		{
			this.children.Remove(item);
		}

		public void Clear()
		{
			for (int i = this.children.Count - 1; i >= 0; i--)
			{
				UiItemBase item = this.children[i];
				this.Remove(item);
			}

			this.children.Clear();
		}
	}
}
