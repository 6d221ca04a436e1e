/*
 * An abstract base for UI items that animate between shown and hidden. The public entry points all
 * route to the protected SetVisibility(visibility, instant). Subclasses raise OnShow or OnHide
 * when a transition starts, and OnShowComplete or OnHideComplete when it ends; the helpers and
 * container items count these completion events.
 */
using System;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	[RequireComponent(typeof(RectTransform))]
	[DisallowMultipleComponent]
	public abstract class UiItemBase : MonoBehaviour
	{
		public class WaitForAnimationToComplete : CustomYieldInstruction
		{
			private readonly UiItemBase uiItem;

			public WaitForAnimationToComplete(UiItemBase uiItem)
			{
				this.uiItem = uiItem;
			}

			/// <summary>
			/// Used as a coroutine yield, this resumes as soon as Animating is false, which is
			/// immediately if the item is not animating.
			/// </summary>
			public override bool keepWaiting => this.uiItem.Animating;
		}

		#region Variables

		[UnityEngine.Serialization.FormerlySerializedAs("ignore")]
		[SerializeField, Tooltip("Only used in sequences for now")]
		private bool ignoreInSequence;

		/// <summary>
		/// These are public Action fields, so any code can add handlers with += or replace them
		/// with assignment.
		/// </summary>
		public Action OnShow;
		public Action OnHide;
		public Action OnShowComplete;
		public Action OnHideComplete;

		[SerializeField]
		private bool visible;

		public bool IgnoreInSequence
		{
			get => ignoreInSequence;
			set => ignoreInSequence = value;
		}

		/// <summary>
		/// It is virtual because container items derive it from their children, so ToggleVisibility
		/// uses that derived value.
		/// </summary>
		public virtual bool Visible { get => visible; protected set => visible = value; }

		public bool Animating { get; protected set; }

		#endregion

		public void SetVisibility(bool visibility)
		{
			SetVisibility(visibility, false);
		}

		public void ToggleVisibility()
		{
			SetVisibility(!Visible);
		}

		public void SetInstantVisibility(bool visibility)
		{
			SetVisibility(visibility, true);
		}

		protected abstract void SetVisibility(bool visibility, bool instant);
		protected abstract void Reset();

		protected virtual void SetInteractable(bool interactable)
		{
			// GetComponent with the extra argument is from JalvaNor.Platypus.Util, not Unity.
			gameObject.GetComponent<CanvasGroup>(true).blocksRaycasts = interactable;
		}
	}
}
