/*
 * Deactivates this object in Awake unless the running platform is listed in SupportedPlatforms,
 * and tells an attached UiItemBase to skip it in sequences when deactivated. An empty list always
 * deactivates the object.
 */
using System.Collections.Generic;

using JalvaNor.Penguin.UI.Animation;

using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls
{
	public class PenguinPlatformGameObject : MonoBehaviour
	{
		public List<RuntimePlatform> SupportedPlatforms = new List<RuntimePlatform>();

		private void Awake()
		{
			bool isEnabled = SupportedPlatforms.Contains(Application.platform);
			gameObject.SetActive(isEnabled);

			var animator = GetComponent<UiItemBase>();
			if (animator != null)
			{
				// Lets a sequence skip the hidden item, as it would otherwise wait on an object
				// that never shows.
				animator.IgnoreInSequence = !isEnabled;
			}
		}
	}
}
