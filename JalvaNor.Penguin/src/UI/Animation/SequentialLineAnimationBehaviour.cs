/*
 * Shows or hides the items in list order, one at a time, skipping null items, ignored items and
 * items already in the requested state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace JalvaNor.Penguin.UI.Animation
{
	[CreateAssetMenu(menuName = "Animation behaviour/Line", fileName = "Line animation")]
	public class SequentialLineAnimationBehaviour : SequentialAnimationBehaviour
	{
		public override IEnumerator Animate(List<UiItemBase> children, bool visible)
		{
			if (children == null || children.Count == 0)
			{
				yield break;
			}

			for (int i = 0; i < children.Count; i++)
			{
				UiItemBase child = children[i];

				if (child == null ||
					child.IgnoreInSequence ||
					child.Visible == visible)
				{
					continue;
				}

				child.SetVisibility(visible);

				// Waiting makes each item finish before the next one starts; the interval is then
				// added on top, and skipped items add no delay.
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
