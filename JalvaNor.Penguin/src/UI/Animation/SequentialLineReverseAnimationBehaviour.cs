/*
 * Shows or hides the items one at a time from the last to the first, skipping null items, ignored
 * items and items already in the requested state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace JalvaNor.Penguin.UI.Animation
{
	[CreateAssetMenu(menuName = "Animation behaviour/Line (Reverse)", fileName = "Line animation (reverse)")]
	public class SequentialLineReverseAnimationBehaviour : SequentialAnimationBehaviour
	{
		public override IEnumerator Animate(List<UiItemBase> children, bool visible)
		{
			if (children == null || children.Count == 0)
			{
				yield break;
			}

			// Starts at the last index, so the final item changes first; skipped items add no wait
			// or interval.
			for (int i = children.Count - 1; i >= 0; i--)
			{
				UiItemBase child = children[i];

				if (child == null ||
					child.IgnoreInSequence ||
					child.Visible == visible)
				{
					continue;
				}

				child.SetVisibility(visible);

				if (waitForAnimation)
				{
					yield return new WaitWhile(() => child.Animating);
				}

				if (interval > 0)
				{
					yield return new WaitForSeconds(interval);
				}
			}
		}
	}
}
