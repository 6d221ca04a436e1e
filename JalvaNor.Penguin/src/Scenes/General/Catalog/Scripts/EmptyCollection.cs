/*
 * A dismissible panel whose visibility is stored as a boolean preference. ShouldShow reads the
 * preference and defaults to true. The hide button, wired in Start when its anchor is set, stores
 * false and destroys the panel.
 */
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Controls.Anchors;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Catalog.Scripts
{
	public class EmptyCollection : MonoBehaviour
	{
		[SerializeField]
		private UIPenguinTextButtonAnchor hideButtonAnchor;

		[SerializeField]
		private string showPreferenceKey;
		
		private void Start()
		{
			if (this.hideButtonAnchor != null)
			{
				this.hideButtonAnchor.GetPrefabObject().Button.onClick.AddListener(this.HideCollection);
			}
		}
		
		public bool ShouldShow()
		{
			return PreferenceManager.Instance.GetPreference(this.showPreferenceKey, true);
		}
		
		private void HideCollection()
		{
			PreferenceManager.Instance.SetPreference(this.showPreferenceKey, false);
			Destroy(this.gameObject);
		}
	}
}
