/*
 * Menu that opens the catalog, settings or one of six corner views. Each corner gets a ViewData
 * whose AssetBundleUri is the current bundle's path for the matching CornerType, so
 * AppController.Instance.CurrentBundle must already be set, as BundleTestView does on a successful
 * load.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Scenes.Corners.ActivityCorner;
using JalvaNor.Penguin.Scenes.Corners.DrawCorner;
using JalvaNor.Penguin.Scenes.Corners.GameCorner;
using JalvaNor.Penguin.Scenes.Corners.MovieCorner;
using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner;
using JalvaNor.Penguin.Scenes.General.Catalog;
using JalvaNor.Penguin.Scenes.General.Settings;
using JalvaNor.Penguin.UI.Views;

namespace JalvaNor.Penguin.Scenes.Corners.CornerSelect
{
	public class CornerSelectView : SimpleView
	{
		public void ShowCatalog()
		{
			// The catalog opens without ViewData, so it needs no bundle path.
			ViewController.Instance.OpenView<CatalogView>(null);
		}

		public void ShowMovieCorner()
		{
			// Unlike the other corners, this view does not set UnloadAssetBundleWhenClosed, so it
			// leaves that option at whatever ViewData defaults to.
			ViewData viewData = new ViewData();
			viewData.AssetBundleUri = AppController.Instance.CurrentBundle.GetCornerAssetBundlePath(CornerType.Watch);
			ViewController.Instance.OpenView<MovieCornerView>(viewData);
		}

		public void ShowReadCorner()
		{
			ViewData viewData = new ViewData();
			viewData.AssetBundleUri = AppController.Instance.CurrentBundle.GetCornerAssetBundlePath(CornerType.Read);
			// Asks for this corner's asset bundle to be unloaded when the corner closes.
			viewData.UnloadAssetBundleWhenClosed = true;
			ViewController.Instance.OpenView<ReadCornerView>(viewData);
		}

		public void ShowGameCorner()
		{
			ViewData viewData = new ViewData();
			viewData.AssetBundleUri = AppController.Instance.CurrentBundle.GetCornerAssetBundlePath(CornerType.Game);
			viewData.UnloadAssetBundleWhenClosed = true;
			ViewController.Instance.OpenView<GameCornerView>(viewData);
		}

		public void ShowDrawCorner()
		{
			ViewData viewData = new ViewData();
			viewData.AssetBundleUri = AppController.Instance.CurrentBundle.GetCornerAssetBundlePath(CornerType.Draw);
			viewData.UnloadAssetBundleWhenClosed = true;
			ViewController.Instance.OpenView<DrawCornerView>(viewData);
		}

		public void ShowTheaterCorner()
		{
			ViewData viewData = new ViewData();
			viewData.AssetBundleUri = AppController.Instance.CurrentBundle.GetCornerAssetBundlePath(CornerType.Theater);
			viewData.UnloadAssetBundleWhenClosed = true;
			ViewController.Instance.OpenView<TheatreCornerView>(viewData);
		}

		public void ShowActivityCorner()
		{
			ViewData viewData = new ViewData();
			viewData.AssetBundleUri = AppController.Instance.CurrentBundle.GetCornerAssetBundlePath(CornerType.Activity);
			viewData.UnloadAssetBundleWhenClosed = true;
			ViewController.Instance.OpenView<ActivityCornerView>(viewData);
		}

		public void ShowSettings()
		{
			ViewController.Instance.OpenView<SettingsView>(null);
			// Opening settings also closes this menu, whereas the corner buttons leave it open
			// underneath.
			Close();
		}
	}
}
