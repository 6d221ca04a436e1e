/*
 * Shows or hides an item by setting two Animator bool parameters. It activates the object first
 * when showing and deactivates it at once on an instant hide.
 */
using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	[RequireComponent(typeof(Animator))]
	public class UiItemAnimated : UiItemBase
	{
		[SerializeField] private string animatorInstantBool = "instant";
		[SerializeField] private string animatorVisibilityBool = "visible";
		[SerializeField] private Animator animator;

		protected override void SetVisibility(bool visibility, bool instant)
		{
			if (visibility)
			{
				gameObject.SetActive(visibility);
				this.OnShow?.Invoke();
			}
			else
			{
				this.OnHide?.Invoke();
			}
			
			// The parameters are written only while the animator's object is active and
			// initialized. Otherwise only activation and the events happen.
			if (this.animator.gameObject.activeSelf && this.animator.isInitialized)
			{
				this.animator.SetBool(this.animatorInstantBool, instant);
				this.animator.SetBool(this.animatorVisibilityBool, visibility);	
			}

			// A hide that is not instant leaves the object active, so the animator's hide state
			// can play.
			if (!visibility && instant)
			{
				gameObject.SetActive(false);
			}

			// The clips are the animator's, so completion is reported once it has been told.
			this.Visible = visibility;
			if (visibility)
			{
				this.OnShowComplete?.Invoke();
			}
			else
			{
				this.OnHideComplete?.Invoke();
			}
		}

		protected override void Reset()
		{
		}
	}
}
