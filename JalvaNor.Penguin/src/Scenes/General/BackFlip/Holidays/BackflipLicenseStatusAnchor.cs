/*
 * An anchor that returns its spawned prefab as a BackflipLicenseStatus, with a Refresh
 * context-menu entry that runs SpawnPrefab.
 */
using JalvaNor.Penguin.UI.Controls;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.BackFlip.Holidays
{
	public class BackflipLicenseStatusAnchor : UIAnchor
	{
		[ContextMenu("Refresh")]
		public override void SpawnPrefab()
		{
			base.SpawnPrefab();
		}

		public BackflipLicenseStatus GetPrefabObject()
		{
			return GetPrefabObject<BackflipLicenseStatus>();
		}
	}
}
