/*
 * Runs in edit mode too, spawning the status panel prefab and setting its own LayoutElement's
 * preferred height to the panel's height. The height is applied at once and again shortly after
 * spawning.
 */
using JalvaNor.Penguin.UI.Controls;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Selmerex.Status
{
	[ExecuteInEditMode]
	public class SelmerexStatusPanelAnchor : UIAnchor
	{
		[SerializeField]
		private LayoutElement layout;

		[ContextMenu("Refresh")]
		public override void SpawnPrefab()
		{
			base.SpawnPrefab();
			UpdateLayout();
			// Runs the same update again after a short delay so the height is taken once layout
			// has settled.
			Invoke("UpdateLayout", 0.001f);
		}

		public SelmerexStatusPanel GetPrefabObject()
		{
			return GetPrefabObject<SelmerexStatusPanel>();
		}

		private void UpdateLayout()
		{
			RectTransform rectTransform = GetPrefabObject().transform as RectTransform;
			// The panel is rebuilt before this anchor so its rect height is current when copied.
			LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
			LayoutRebuilder.ForceRebuildLayoutImmediate(base.transform as RectTransform);
			layout.preferredHeight = rectTransform.rect.height;
		}
	}
}
