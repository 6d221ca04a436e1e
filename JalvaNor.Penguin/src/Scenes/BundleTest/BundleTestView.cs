/*
 * Lists each subdirectory of the storage manager's bundles directory as a button and loads the
 * chosen one as a bundle, then opens the back-flip view with it. Awake reads the directory before
 * Start initialises the app and makes this view the only history entry. FindBundles rebuilds the
 * list on start, on refresh, on application pause and on reactivation. While a load runs, the
 * container's CanvasGroup blocks input; a failed load or a later Reactivate turns input back on.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Scenes.General.BackFlip;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Scenes.BundleTest
{
	public class BundleTestView : SimpleView
	{
		[SerializeField]
		private GameObject testView;

		[SerializeField]
		private PenguinTextButton buttonPrefab;

		[SerializeField]
		private RectTransform buttonContainer;

		[SerializeField]
		private UIPenguinTextButtonAnchor directoryButton;

		[SerializeField]
		private UIPenguinTextButtonAnchor refreshButton;

		[SerializeField]
		private TextMeshProUGUI brolLabel;

		/// <summary>
		/// Static, so every instance shares it; Awake sets it and the click handlers and
		/// FindBundles read it.
		/// </summary>
		private static string bundleDirectory;

		/// <summary>
		/// False between Deactivate and Reactivate, so VisualShow does nothing while the view is
		/// hidden.
		/// </summary>
		private bool active = true;

		protected override void Awake()
		{
			base.Awake();
			bundleDirectory = StorageManager.Instance.BundlesDirectory;
			UnityEngine.Debug.Log(bundleDirectory);
			brolLabel.text = "bundle location: " + bundleDirectory;
		}

		protected override void Start()
		{
			base.Start();
			AppController.Instance.Initialize();
			ViewController.Instance.AddViewInstance(this);
			// Replaces the history with just this view, making it the root of navigation.
			ViewController.Instance.SetHistory(new List<ViewController.HistoryEntry>(1)
			{
				new ViewController.HistoryEntry(typeof(BundleTestView), null)
			});
			FindBundles();
			refreshButton.GetPrefabObject().SetOnClick(delegate
			{
				FindBundles();
			});
			directoryButton.GetPrefabObject().SetOnClick(delegate
			{
				// Hands the directory path to the operating system shell, which opens it in the
				// system's file browser.
				Process.Start(bundleDirectory);
			});
		}

		/// <summary>
		/// Called with both true and false, so the list is rebuilt on pausing and again on
		/// resuming.
		/// </summary>
		private void OnApplicationPause(bool pauseStatus)
		{
			FindBundles();
		}

		public void Quit()
		{
			Application.Quit();
		}

		public override void VisualShow()
		{
			if (active)
			{
				base.VisualShow();
			}
		}

		public override void Deactivate()
		{
			MonoBehaviour.print("Deactivate");
			active = false;
			base.Deactivate();
			base.gameObject.SetActive(value: false);
		}

		public override void Reactivate(ViewData vd)
		{
			MonoBehaviour.print("Reactivate");
			active = true;
			base.gameObject.SetActive(value: true);
			base.Reactivate(vd);
			// Undoes the lock that LoadBundle put on the container.
			buttonContainer.gameObject.GetComponent<CanvasGroup>(true).interactable = true;
			FindBundles();
		}

		private void FindBundles()
		{
			// Destroy takes effect at the end of the frame, so childCount stays fixed here and
			// every old button is visited; the new buttons are added beside them until then.
			for (int i = 0; i < buttonContainer.childCount; i++)
			{
				Object.Destroy(buttonContainer.GetChild(i).gameObject);
			}
			MonoBehaviour.print(bundleDirectory);
			// Only immediate subdirectories become buttons; loose files in the directory are
			// ignored.
			DirectoryInfo[] directories = new DirectoryInfo(bundleDirectory).GetDirectories();
			foreach (DirectoryInfo directory in directories)
			{
				MonoBehaviour.print(directory.FullName);
				PenguinTextButton element = Object.Instantiate(buttonPrefab, buttonContainer);
				element.Text = directory.Name;
				// Each click handler captures its own directory.
				DirectoryInfo folder = directory;
				element.SetOnClick(delegate
				{
					LoadBundle(folder.FullName);
				});
			}
		}

		private void LoadBundle(string path)
		{
			// Blocks further clicks until the load either fails or the view is reactivated.
			buttonContainer.gameObject.GetComponent<CanvasGroup>(true).interactable = false;
			StartCoroutine(Model.Bundle.Bundle.LoadBundle(path, BundleLoaded, BundleLoadFailed));
			ViewController.Instance.ShowLoadingView();
		}

		private void BundleLoadFailed(System.Exception obj)
		{
			ViewController.Instance.HideLoadingView();
			buttonContainer.gameObject.GetComponent<CanvasGroup>(true).interactable = true;
			AppController.Instance.ShowExceptionDialog(obj);
		}

		private void BundleLoaded(Model.Bundle.Bundle bundle)
		{
			AppController.Instance.CurrentBundle = bundle;
			ViewController.Instance.HideLoadingView();
			ViewData viewData = new ViewData();
			viewData.Metadata.Add("backflip.catalog_item", Source.Model.WapitiCatalogItem.Create(bundle, null));
			ViewController.Instance.OpenView<BackFlipView>(viewData);
		}
	}
}
