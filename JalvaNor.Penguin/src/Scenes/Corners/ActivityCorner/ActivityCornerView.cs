/*
 * After the base view has loaded its asset bundle, loads "index.xml" from it as a text asset and
 * parses it as XML while the loading state shows. A missing asset or malformed XML raises an
 * exception that goes to the exception dialog. Either way, the loading state is cleared
 * afterwards.
 */
using System;
using System.Collections;
using System.Xml;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.UI.Views;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.ActivityCorner
{
	public class ActivityCornerView : AssetBundleView
	{
		protected override IEnumerator Load()
		{
			yield return base.Load();
			ShowLoadingState(true);
			AssetBundleRequest request = assetBundle.LoadAssetAsync<TextAsset>("index.xml");
			yield return request;
			try
			{
				string text = (request.asset as TextAsset).text;
				new XmlDocument().LoadXml(text);
			}
			catch (Exception ex)
			{
				AppController.Instance.ShowExceptionDialog(ex);
			}
			ShowLoadingState(loading: false);
		}

		public void ShowCornerSelectMenu()
		{
			ViewController.Instance.OpenView<BackFlipView>(null);
		}
	}
}
