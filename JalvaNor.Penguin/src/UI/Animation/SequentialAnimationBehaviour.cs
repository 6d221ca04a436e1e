/*
 * Base asset for coroutine strategies that show or hide a list of UI items, sharing wait and
 * interval settings.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	public abstract class SequentialAnimationBehaviour : ScriptableObject
	{
		[SerializeField]
		protected bool waitForAnimation;

		[SerializeField]
		protected float interval;

		public abstract IEnumerator Animate(List<UiItemBase> children, bool visible);
	}
}
