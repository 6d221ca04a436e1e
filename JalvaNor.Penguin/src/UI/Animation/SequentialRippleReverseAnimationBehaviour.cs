/*
 * Shows or hides items from the outer ends toward the middle, one pair per step, with each step's
 * pair getting its optional wait and interval.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace JalvaNor.Penguin.UI.Animation
{
	[CreateAssetMenu(menuName = "Animation behaviour/Ripple (Reverse)", fileName = "Ripple animation (reverse)")]
	public class SequentialRippleReverseAnimationBehaviour : SequentialAnimationBehaviour
	{
		public override IEnumerator Animate(List<UiItemBase> children, bool visible)
		{
			if (children == null || children.Count == 0)
			{
				yield break;
			}

			float middleIndex = Mathf.Clamp((children.Count - 1) / 2f, 0f, children.Count - 1);

			//keep previous items visible (staggered)
			for (int i = children.Count - (int)middleIndex; i >= 0; i--)
			{
				UiItemBase child1 = null;
				UiItemBase child2 = null;

				int index1 = Mathf.FloorToInt(middleIndex - i);
				int index2 = Mathf.CeilToInt(middleIndex + i);

				child1 = index1 >= 0 ? children[index1] : null;
				child2 = index2 < children.Count ? children[index2] : null;

				// animate visible on show, animate invisible on close

				if (child1 != null &&
					child1.IgnoreInSequence == false &&
					child1.Visible != visible)
				{
					child1.SetVisibility(visible);
				}
				// On odd counts both indices meet on the middle item at i = 0; this check keeps
				// that item from being changed twice.
				if (child2 != null &&
					child1 != child2 &&
					child2.IgnoreInSequence == false &&
					child2.Visible != visible)
				{
					child2.SetVisibility(visible);
				}

				if (waitForAnimation && child1 != null)
				{
					yield return new WaitWhile(() => child1.Animating);
				}

				if (waitForAnimation && child2 != null)
				{
					yield return new WaitWhile(() => child2.Animating);
				}

				if (interval > 0)
				{
					yield return new WaitForSeconds(interval);
				}
			}
		}
	}
}
