/*
 * A status view whose OK button closes the view and then runs an optional callback passed in
 * ViewData metadata.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Selmerex.Status
{
	public class SelmerexStatusView : SimpleView
	{
		public const string VIEWDATA_KEY_OK_ON_CLICK = "ok_on_click";

		[SerializeField]
		private UIPenguinTextButtonAnchor btnOk;

		protected override IEnumerator Load()
		{
			// Stays null when there is no ViewData, so OK then only closes.
			Action okOnClickAction = null;
			if (ViewData != null)
			{
				okOnClickAction = ViewData.GetMeta(VIEWDATA_KEY_OK_ON_CLICK, okOnClickAction);
			}
			btnOk.GetPrefabObject().SetOnClick(delegate
			{
				Close();
				okOnClickAction?.Invoke();
			});
			yield break;
		}

		/// <summary>
		/// Empty, so the back button is ignored and only OK dismisses the view.
		/// </summary>
		public override void OnBackPressed()
		{
		}
	}
}
