/*
 * Starts every eligible item's show or hide in one pass, then optionally waits for all of them to
 * finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace JalvaNor.Penguin.UI.Animation
{
	[CreateAssetMenu(menuName = "Animation behaviour/Simultaneous", fileName = "Simultaneous animation")]
	public class SequentialSimultaneousAnimationBehaviour : SequentialAnimationBehaviour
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
			}

			// All items were started together, so waiting on each in turn ends once the slowest
			// one finishes; items that are no longer animating are passed over.
			if (waitForAnimation)
			{
				for (int i = 0; i < children.Count; i++)
				{
					UiItemBase child = children[i];

					if (child == null ||
						child.IgnoreInSequence ||
						child.Animating == false)
					{
						continue;
					}

					yield return new WaitWhile(() => child.Animating);
				}
			}
		}
	}
}
