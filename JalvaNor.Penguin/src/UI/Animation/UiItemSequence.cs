/*
 * Shows or hides its children one after another from a coroutine, waiting interval seconds after
 * each child whose state actually changes. It then waits until no child is still Animating before
 * raising its own completion. By default, hiding runs in reverse order. The instant path, and the
 * path taken when the object is inactive in the hierarchy, set every child at once in a single
 * call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	public class UiItemSequence : UiItemBase
	{
		#region Variables
		
		[SerializeField] private float interval = 0.1f;
		[SerializeField] private bool reverseOrderWhenDeactivating = true;
		[SerializeField] private bool deactivateOnHide;
		[SerializeField] private List<UiItemBase> children = new List<UiItemBase>();

		public Action OnEachShowInSequence;

		#endregion

		public override bool Visible
		{
			get => this.children.Find(uiItem => uiItem != null && uiItem.Visible) != null;
			protected set => base.Visible = value;
		}

		#region Unity

		protected override void SetVisibility(bool visibility, bool instant)
		{
			this.Animating = true;
			if (visibility)
			{
				this.gameObject.SetActive(true);
				// If the object is still not active after SetActive(true), the instant path is
				// used instead.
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
			
			// A coroutine cannot be started on an inactive object, so this case also sets
			// everything instantly.
			if (instant || !this.gameObject.activeInHierarchy)
			{
				this.SetVisibilityInstantAll(visibility);
				return;
			}
			
			this.StartCoroutine(this.StartIntervalRoutine(visibility));
		}

		private IEnumerator StartIntervalRoutine(bool visible)
		{
			this.Animating = true;
			
			for (int i = 0; i < this.children.Count; i++)
			{
				int index = i;
				
				if (this.reverseOrderWhenDeactivating && !visible)
				{
					// Reversal maps the loop index backwards: with three children, i = 0, 1, 2
					// gives index = 2, 1, 0.
					index = this.children.Count - 1 - i;
				}
				
				UiItemBase child = this.children[index];
				if (child == null || child.IgnoreInSequence)
				{
					continue;
				}

				// A child that is already in the target state is only set instantly. It costs no
				// interval time and does not raise OnEachShowInSequence.
				if (child.Visible == visible)
				{
					child.SetInstantVisibility(visible);
					continue;
				}
				
				child.SetVisibility(visible);
				
				// This is raised for every child that is started, including during a hide.
				this.OnEachShowInSequence?.Invoke();
				
				if (this.interval > 0)
				{
					yield return new WaitForSeconds(this.interval);
				}
			}

			// Only children whose Animating flag is set are waited on. A child type that never
			// sets it, as UiItemAnimated does, counts as finished.
			for (int i = 0; i < this.children.Count; i++)
			{
				UiItemBase child = this.children[i];
				if (child == null || child.IgnoreInSequence || !child.Animating)
				{
					continue;
				}
				
				yield return new WaitUntil(() => !child.Animating);
			}
			
			if (visible)
            {
	            this.InternalShowComplete();
            }
            else
            {
	            this.InternalHideComplete();
            }

			// Animating is cleared only after the completion events have run.
			this.Animating = false;
		}

		private void SetVisibilityInstantAll(bool visible)
		{
			this.Animating = true;
			foreach (UiItemBase child in this.children)
			{
				if (child == null || child.IgnoreInSequence)
				{
					continue;
				}

				child.SetInstantVisibility(visible);
			}

			if (visible)
			{
				this.InternalShowComplete();
			}
			else
			{
				this.InternalHideComplete();
			}
			this.Animating = false;
		}

		#endregion

		protected override void Reset()
		{
		}

		protected void InternalShowComplete()
		{
			this.OnShowComplete?.Invoke();
			this.SetInteractable(true);
		}

		protected void InternalHideComplete()
		{
			this.OnHideComplete?.Invoke();
			if (this.deactivateOnHide)
			{
				this.gameObject.SetActive(false);
			}
		}

		public void Add(UiItemBase child)
		{
			if (this.children.Contains(child))
			{
				return;
			}
			
			this.children.Add(child);
		}

		public void Remove(UiItemBase child)
		{
			if (child == null || !this.children.Contains(child))
			{
				return;
			}
			
			this.children.Remove(child);
		}
	
		public void Clear()
		{
			this.children.Clear();
		}
	}
}
