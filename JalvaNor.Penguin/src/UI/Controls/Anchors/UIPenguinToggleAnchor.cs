/*
 * After spawning its PenguinToggle prefab, applies the optional style instantly and the stored on
 * state, keeping the toggle's sound off during those changes and restoring it at the end of the
 * frame. IsOn writes through to the spawned toggle.
 */
using System.Collections;

using JalvaNor.Penguin.App;
using JalvaNor.Penguin.UI.Controls.Styles;

using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Anchors
{
	[ExecuteInEditMode]
	public class UIPenguinToggleAnchor : UIAnchor
	{
		[Header("Style (optional)")]
		[SerializeField]
		ToggleStyle style;
		[SerializeField]
		bool isOn;

		[ContextMenu("Refresh")]
		public override void SpawnPrefab()
		{
			base.SpawnPrefab();

			var toggle = GetPrefabObject<PenguinToggle>();

			bool useSound = toggle.UseSound;
			// The previous sound setting is saved so SetUseSound can restore it afterwards.
			toggle.UseSound = false; //disable sound while settings toggle attributes

			if (style != null)
			{
				toggle.SetStyleInstant(style);
			}

			toggle.isOn = isOn;

			// Runs on the app's coroutine host rather than on this component, and restores sound
			// only after WaitForEndOfFrame.
			AppController.Instance.CoroutineSlave.StartCoroutine(SetUseSound(toggle, useSound));
		}

		static IEnumerator SetUseSound(PenguinToggle toggle, bool use)
		{
			yield return new WaitForEndOfFrame();
			toggle.UseSound = use;
		}

		public bool IsOn
		{
			get => isOn;
			set
			{
				isOn = value;
				// Writes straight to the spawned toggle; unlike SpawnPrefab, this does not switch
				// off its sound.
				GetPrefabObject<PenguinToggle>().isOn = isOn;
			}
		}
	}
}
