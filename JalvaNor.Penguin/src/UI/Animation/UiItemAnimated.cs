using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	/// <summary>
	/// Visibility is driven through two animator bools, so the animation clips decide how showing
	/// and hiding look.
	/// </summary>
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
			}
			
			// Animator parameters are only set while its object is active and initialized.
			if (this.animator.gameObject.activeSelf && this.animator.isInitialized)
			{
				this.animator.SetBool(this.animatorInstantBool, instant);
				this.animator.SetBool(this.animatorVisibilityBool, visibility);	
			}

			// Only an instant hide deactivates here; an animated hide leaves the object active so
			// the hide animation can play.
			if (!visibility && instant)
			{
				gameObject.SetActive(false);
			}
		}

		protected override void Reset()
		{
		}
	}
}
