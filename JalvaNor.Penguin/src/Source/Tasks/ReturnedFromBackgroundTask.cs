/*
 * Runs the resume check after the app returns from background. It fetches application info, and
 * the full chain runs only when the server reports the service online while the app is in offline
 * mode. That chain leaves offline mode, logs in a non-default user, then loads the catalog,
 * activations and licenses, refreshes catalog items and runs three rounds of cover downloads. Each
 * step stores itself in currentTask before its async call, so a later DoTask resumes at the last
 * started step. Any error ends the chain by passing the exception to the callback, and success
 * passes null.
 */
using System.Collections.Generic;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Source.Model;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using UnityEngine.Events;

namespace JalvaNor.Penguin.Source.Tasks
{
	public class ReturnedFromBackgroundTask : TaskBase
	{
		private const string TAG = "ReturnedFromBackgroundTask";

		private UnityAction<TaskBase, ServiceException> callback;
		/// <summary>
		/// Invoked once on leaving offline mode, before login or catalog loading starts.
		/// </summary>
		private UnityAction showLoadingScreen;
		private bool wasInOfflineMode = false;

		public ReturnedFromBackgroundTask(UnityAction<TaskBase, ServiceException> onComplete, UnityAction showLoadingScreen)
		{
			callback = onComplete;
			this.showLoadingScreen = showLoadingScreen;
		}

		public override void DoTask()
		{
			wasInOfflineMode = AppController.Instance.OfflineModus;
			// A non-null currentTask means an earlier run stopped at that step, so it is retried
			// instead of starting again from application info.
			if (currentTask != null)
				currentTask.Invoke();
			else GetApplicationInfo();
			
		}
		private void GetApplicationInfo()
		{
			PLog.Info(TAG, "Getting application info...");
			currentTask = GetApplicationInfo;
			UnityThread.ExecuteCoroutine(WapitiController.GetApplicationInfo(OnGetApplicationInfoComplete));
		}

		private void OnGetApplicationInfoComplete(ServiceException serviceException)
		{
			if (serviceException != null)
			{
				callback?.Invoke(this, serviceException);
				return;
			}

			// Three outcomes are possible. Online and offline mode gives the full chain, online
			// and not offline gives immediate success, and server offline also gives immediate
			// success.
			if (AppController.Instance.ApplicationInfo.WapitiOnline)
			{
				if (AppController.Instance.OfflineModus)
				{
					PLog.Info(TAG, "We are in offline mode but we seem to be online, so we execute the entire chain...");
					// Cleared before the chain starts, so a resume that arrives while the chain is
					// running takes the immediate-success branch.
					AppController.Instance.OfflineModus = false;
					
					showLoadingScreen?.Invoke();
					
					// Only a non-default user is re-authenticated with its stored token. The
					// default user goes straight to the catalog.
					if (!UserManager.Instance.CurrentUser.IsDefaultUser)
					{
						PLog.Info(TAG, "A user is logged in, trying to authenticate...");
						LoginUser();
						return;
					}

					LoadCatalog();
				}
				else
				{
					PLog.Info(TAG, "We are not in offline mode, so no need to execute the entire chain.");
					callback?.Invoke(this, null);	
				}
				
				return;
			}

			PLog.Info(TAG, "Server indicates wapiti is offline, so we are done.");
			callback?.Invoke(this, null);
		}

		private void LoginUser()
		{
			PLog.Info(TAG, "Validating current user...");
			currentTask = LoginUser;
			UserManager.Instance.LoginUser(UserManager.Instance.CurrentUser.Token, OnLoginUserComplete, true);
		}

		private void OnLoginUserComplete(ServiceException exception)
		{
			if (exception != null)
			{
				callback?.Invoke(this, exception);
				return;
			}

			LoadCatalog();
		}

		private void LoadCatalog()
		{
			PLog.Info(TAG, "Loading catalog...");
			currentTask = () => LoadCatalog();
			CatalogManager.Instance.LoadCatalog(exception =>
			{
				if (exception != null)
				{
					callback?.Invoke(this, exception);
					return;
				}

				GetActivations();
			});
		}

		private void GetActivations()
		{
			PLog.Info(TAG, "Getting activations...");
			currentTask = GetActivations;
			ActivationsManager.Instance.GetActivations(OnActivationRequestComplete);
		}

		private void OnActivationRequestComplete(ServiceException exception)
		{
			if (exception != null)
			{
				callback?.Invoke(this, exception);
				return;
			}

			GetLicenses();
		}

		private void GetLicenses()
		{
			PLog.Info(TAG, "Getting licenses...");
			currentTask = GetLicenses;
			LicensesManager.Instance.GetLicenses(OnLicenceRequestComplete);
		}

		private void OnLicenceRequestComplete(ServiceException exception)
		{
			if (exception != null)
			{
				callback?.Invoke(this, exception);
				return;
			}

			// Catalog items are refreshed after licenses arrive and before cover URLs are
			// collected from CatalogManager.CatalogItems.
			CatalogManager.Instance.UpdateCatalogItems();
			DownloadCatalogCovers();
		}

		private void DownloadCatalogCovers()
		{
			// Subscribed before the catalog covers are queued. DownloadScanCovers removes this
			// handler again before subscribing the next one.
			DownloadManager.Instance.OnAllDownloadsComplete += OnCacheCatalogCoversComplete;
			List<string> catalogCoverUrls = new List<string>();
			foreach(WapitiCatalogItem wapitiCatalogItem in CatalogManager.Instance.CatalogItems)
			{
				catalogCoverUrls.Add(wapitiCatalogItem.CoverCatalogUrl);
			}
			
			PLog.Info(TAG, "Caching catalog covers...");
			DownloadManager.Instance.AddToDownloadQueue(StorageManager.Instance.CoversCacheFolder, catalogCoverUrls);
		}

		private void OnCacheCatalogCoversComplete()
		{
			PLog.Info(TAG, "Finished caching catalog covers.");

			// The first-run flag is cleared and saved once the small catalog covers are cached,
			// ahead of the scan and large cover rounds.
			AppDataManager.Instance.IsFirstRun = false;
			AppDataManager.Instance.Save();
			
			PLog.Info(TAG, "Init complete...");
			
			DownloadScanCovers();
		}

		private void DownloadScanCovers()
		{
			DownloadManager.Instance.OnAllDownloadsComplete -= OnCacheCatalogCoversComplete;
			DownloadManager.Instance.OnAllDownloadsComplete += OnCacheScanCoversComplete;
			List<string> scanCoverUrls = new List<string>();
			foreach (WapitiCatalogItem wapitiCatalogItem in CatalogManager.Instance.CatalogItems)
			{
                // Items without a scan cover list are skipped, and every other item adds all URLs
                // in its list.
                if (wapitiCatalogItem.CoverScanUrlList != null)
                    scanCoverUrls.AddRange(wapitiCatalogItem.CoverScanUrlList);
			}
			
			PLog.Info(TAG, "Caching scan covers...");
			DownloadManager.Instance.AddToDownloadQueue(StorageManager.Instance.CoversCacheFolder, scanCoverUrls);
			
		}

		private void OnCacheScanCoversComplete()
		{
			PLog.Info(TAG, "Finished caching scan covers.");
			
			DownloadManager.Instance.OnAllDownloadsComplete -= OnCacheScanCoversComplete;
			DownloadManager.Instance.OnAllDownloadsComplete += OnCacheOtherCoversComplete;
			List<string> catalogCoverUrls = new List<string>();
			foreach (WapitiCatalogItem wapitiCatalogItem in CatalogManager.Instance.CatalogItems)
			{
				// Each item adds two URLs, the large cover and the backflip background, to one
				// shared queue.
				catalogCoverUrls.Add(wapitiCatalogItem.CoverUrl);
				catalogCoverUrls.Add(wapitiCatalogItem.BackflipBackgroundUrl);
			}
			
			PLog.Info(TAG, "Caching large covers and backflip backgrounds...");
			DownloadManager.Instance.AddToDownloadQueue(StorageManager.Instance.CoversCacheFolder, catalogCoverUrls);
		}
		
		private void OnCacheOtherCoversComplete()
		{
			PLog.Info(TAG, "Finished caching large covers and backflip backgrounds.");
			
			DownloadManager.Instance.OnAllDownloadsComplete -= OnCacheOtherCoversComplete;
			// Success is reported with a null exception only after the third download round
			// finishes.
			callback?.Invoke(this, null);
		}
	}
}
