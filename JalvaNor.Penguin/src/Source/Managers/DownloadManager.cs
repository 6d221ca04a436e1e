/*
 * Downloads a queue of URLs into a cache folder one at a time, naming each file by a hash of its
 * processed URL. AddToDownloadQueue appends items and calls DownloadNextItem, which takes the head
 * of the linked list. It skips the network when a readable cached file already exists, and
 * otherwise starts an asynchronous download. OnDownloaderFinished clears the busy flag and pulls
 * the next item, so the queue drains as a chain of completions. Events are posted to the Unity
 * update loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using JalvaNor.Penguin.Source.Util;

namespace JalvaNor.Penguin.Source.Managers
{
	public class DownloadManager
	{
		private const string TAG = "DownloadManager";

		// Download queue
		private readonly LinkedList<DownloadItem> downloadList = new LinkedList<DownloadItem>();
		/// <summary>
		/// Keeps two downloads from running at once, because DownloadNextItem returns early while
		/// this is set. It is cleared only in OnDownloaderFinished or in the exception path.
		/// </summary>
		private bool isDownloading = false;

		// Singleton pattern
		private static DownloadManager singleton;

		public delegate void DownloadCompleteDelegate(DownloadItem item);

		public event DownloadCompleteDelegate OnDownloadComplete;
		public event Action OnAllDownloadsComplete;

		/// <summary>
		/// A null URL in the list is dropped silently. An empty list goes straight to
		/// DownloadNextItem, which fires OnAllDownloadsComplete when nothing is queued or running.
		/// </summary>
		public void AddToDownloadQueue(string cacheFolder, IList<string> urlList, object tag = null)
		{
			foreach (string item in urlList)
			{
				AddToDownloadQueue(cacheFolder, item, tag);
			}
			DownloadNextItem();
		}

		private void AddToDownloadQueue(string cacheFolder, string url, object tag = null, bool downloadNow = false)
		{
			try
			{
				if (url == null || cacheFolder == null)
				{
					return;
				}

				DownloadItem item = new DownloadItem
				{
					url = PathUtil.ProcessAssetPath(url),
					tag = tag
				};
				// The same processed URL always gives the same file name, which is how FileExists
				// later recognises an item that is already cached.
				item.savePath = Path.Combine(cacheFolder, Encrypt.SimpleHash(item.url));

				if (downloadNow)
				{
					// downloadNow puts the item at the head, so it is taken before anything
					// already queued.
					downloadList.AddFirst(item);
				}
				else
				{
					downloadList.AddLast(item);
				}
			}
			catch (Exception ex)
			{
				PLog.Exception(TAG, "AddToDownloadQueue threw exception", ex, "AddToDownloadQueue");
			}
		}

		private void DownloadNextItem()
		{
			try
			{
				if (isDownloading)
				{
					return;
				}

				if (downloadList.Count == 0)
				{
					CallOnAllDownloadsComplete();
					return;
				}

				isDownloading = true;
				DownloadItem item = downloadList.First.Value;
				downloadList.RemoveFirst();

				// A cached file counts only if it can also be loaded. The item is then reported as
				// succeeded, with no exception.
				if (FileExists(item.savePath))
				{
					OnDownloaderFinished(null, item);
					return;
				}

				var downloader = new Downloader(item.url, item.savePath);
				downloader.DownloadFileAsync(OnDownloaderFinished, item);
			}
			catch (Exception ex)
			{
				PLog.Exception(TAG, "DownloadNextItem threw exception", ex, "DownloadNextItem");
				isDownloading = false;
				DownloadNextItem();
				if (downloadList.Count == 0)
				{
					CallOnAllDownloadsComplete();
				}
			}
		}

		private void OnDownloaderFinished(Exception exception, object tag)
		{
			DownloadItem item = (DownloadItem)tag;
			item.downloadSucceeded = exception == null;
			item.exception = exception;
			if (OnDownloadComplete != null)
			{
				// The struct's fields are set just above, so handlers see the final success flag
				// and exception.
				UnityThread.ExecuteInUpdate(() => OnDownloadComplete.Invoke(item));
			}

			isDownloading = false;
			if (downloadList.Count > 0)
			{
				DownloadNextItem();
			}
			else
			{
				CallOnAllDownloadsComplete();
			}
		}

		private void CallOnAllDownloadsComplete()
		{
			if (OnAllDownloadsComplete != null)
			{
				UnityThread.ExecuteInUpdate(() =>
				{
					PLog.Debug(TAG, "Invoking OnAllDownloadsComplete", "CallOnAllDownloadsComplete");
					OnAllDownloadsComplete?.Invoke();
				});
			}
		}

		/// <summary>
		/// Loads the whole file to prove it is readable, so a file that exists but cannot be read
		/// is downloaded again.
		/// </summary>
		private static bool FileExists(string path)
		{
			if (!File.Exists(path))
			{
				return false;
			}
			try
			{
				StorageManager.LoadFile(path);
				return true;
			}
			catch (Exception ex)
			{
				PLog.Exception(TAG, "Failed to read cache file '" + path + "'", ex, "FileExists");
				return false;
			}
		}

		// Private constructor for singleton pattern
		private DownloadManager() { }

		// Getters
		public static DownloadManager Instance
		{
			get
			{
				if (singleton == null)
				{
					singleton = new DownloadManager();
				}
				return singleton;
			}
		}

		public struct DownloadItem
		{
			public string url;
			public string cacheFolder;
			public string savePath;
			public bool downloadSucceeded;
			public Exception exception;
			public object tag;
		}
	}
}
