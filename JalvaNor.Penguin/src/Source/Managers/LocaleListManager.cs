/*
 * Downloads a tab-separated locale list to storage and parses the stored copy into LocaleList,
 * keyed by a normalised locale code. DownloadList only saves the text, so Load must run afterwards
 * to update the dictionary. Unload empties it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using UnityEngine.Networking;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Source.Managers
{
	public class LocaleListManager
	{
		private const string TAG = "LocaleListManager";

		/// <summary>
		/// Keys are lowercased with hyphens turned into underscores, and values are the second
		/// column as read.
		/// </summary>
		public Dictionary<string, string> LocaleList { get; } = new Dictionary<string, string>();

		// Singleton pattern
		private static LocaleListManager singleton;

		// Download text from URL
		public void DownloadList(string localeListUrl, Action onComplete = null)
		{
			AppController.Instance.CoroutineSlave.StartCoroutine(internalDownloadList(localeListUrl, onComplete));
		}

		// Download text from URL
		private IEnumerator internalDownloadList(string localeListUrl, Action onComplete)
		{
			// With a null URL nothing is fetched, but onComplete still runs.
			if (localeListUrl != null)
			{
				// Download locale list
				using (UnityWebRequest www = UnityWebRequest.Get(localeListUrl))
				{
					yield return www.SendWebRequest();

					if (www.error == null)
					{
						StorageManager.Instance.SaveLocaleList(www.downloadHandler.text);
					}
					else
					{
						PLog.Error("[LocaleListManager] Failed to download locale list from '" + localeListUrl + "': '" + www.error + "'");
					}
				}
			}

			onComplete?.Invoke();
		}

		// Loading/unloading
		public void Load()
		{
			try
			{
				string localeListCacheText = StorageManager.Instance.LoadLocaleList();
				if (localeListCacheText != null)
				{
					ParseLocaleText(localeListCacheText);
				}
			}
			catch(Exception e)
			{
				PLog.Exception(TAG, "Failed to load locale list", e, "Load");
			}
		}

		public void Unload()
		{
			LocaleList.Clear();
		}

		// Parse locale list text
		private void ParseLocaleText(string text)
		{
			if (text == null)
			{
				PLog.Error(TAG, "Text is null", "ParseLocaleText");
				return;
			}

			try
			{
				// Cleared up front, so a parse that throws partway keeps only the rows read before
				// the failure.
				LocaleList.Clear();
				string[] lines = Regex.Split(text, "\r\n|\r|\n");
				foreach (string line in lines)
				{
					if (string.IsNullOrWhiteSpace(line)) // Skip empty lines
						continue;

					string[] lineSplit = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (lineSplit.Length != 2)
					{
						PLog.Error(TAG, $"Failed to parse line '{line}'", "ParseLocaleText");
						continue;
					}

					// Normalises the code, so "en-US" becomes "en_us". Codes that differ only in
					// case or separator therefore collide.
					string lineKey = lineSplit[0].ToLower().Replace("-", "_");
					// A repeated code is skipped with a warning rather than thrown, so it does not
					// end the parse, and the first occurrence wins.
					if (LocaleList.ContainsKey(lineKey))
					{
						PLog.Warning(TAG, $"Duplicate locale key '{lineKey}'", "ParseLocaleText");
						continue;
					}

					LocaleList.Add(lineKey, lineSplit[1]);
				}
			}
			catch (Exception e)
			{
				PLog.Exception(TAG, "Parse failed", e, "ParseLocaleText");
			}
		}

		// Private constructor for singleton pattern
		private LocaleListManager() { }

		private void Initialize() { }

		// Getters
		public static LocaleListManager Instance
		{
			get
			{
				if (singleton == null)
				{
					singleton = new LocaleListManager();
					singleton.Initialize();
				}
				return singleton;
			}
		}
	}
}
