/*
 * Works like a sequenced container, but the order and timing of the children are left to a
 * SequentialAnimationBehaviour. Its Animate result is yielded from this object's coroutine, and
 * this object's completion runs only after that yield resumes. The instant path, and the path
 * taken when the object is inactive in the hierarchy, set all children at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	public class UiItemSequential : UiItemBase
	{
		#region Variables

		[SerializeField] 
		protected bool deactivateOnHide;
		[SerializeField] 
		protected bool reverseOrderWhenDeactivating = true;
		[SerializeField] 
		protected SequentialAnimationBehaviour sequentialAnimationBehaviour;
		[SerializeField] 
		protected SequentialAnimationBehaviour reverseSequentialAnimationBehaviour;
		[SerializeField]
		protected List<UiItemBase> children = new List<UiItemBase>();
		
		#endregion

		public override bool Visible
		{
			get => this.children.Find(uiItem => uiItem != null && uiItem.Visible) != null;
			protected set => base.Visible = value;
		}

		protected override void SetVisibility(bool visibility, bool instant)
		{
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

			if (instant || !this.gameObject.activeInHierarchy)
			{
				SetInstantVisibilityAll(visibility);
				return;
			}

			this.StartCoroutine(this.StartIntervalRoutine(visibility));
		}

		/// <summary>
		/// This is virtual, so a subclass can replace the timed path; the instant path is not
		/// affected.
		/// </summary>
		protected virtual IEnumerator StartIntervalRoutine(bool visible)
		{
			this.Animating = true;

			// The reverse behaviour is used only for a hide with reverseOrderWhenDeactivating set
			// and a reverse behaviour assigned. Otherwise the main behaviour is used. If no
			// behaviour applies, the completion below runs without touching the children.
			if (this.reverseOrderWhenDeactivating && !visible && reverseSequentialAnimationBehaviour != null)
			{
				yield return reverseSequentialAnimationBehaviour.Animate(this.children, visible);
			}
			else if (sequentialAnimationBehaviour != null)
			{
				yield return sequentialAnimationBehaviour.Animate(this.children, visible);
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

		private void SetInstantVisibilityAll(bool visible)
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

		protected void InternalShowComplete()
		{
			this.OnShowComplete?.Invoke();
			// A completed show also turns raycast blocking back on.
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

		protected override void Reset()
		{
		}

		public void Add(UiItemBase child)
		{
			// Duplicates are ignored, and so are null or absent items in Remove.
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
