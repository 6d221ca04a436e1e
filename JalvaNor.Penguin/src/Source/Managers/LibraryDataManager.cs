/*
 * Keeps two tab-separated lookup tables: one maps a bios value to a library name, and the other
 * maps a school identifier to a bios value. DownloadLists fetches both texts in sequence on a
 * coroutine and writes them to storage. Load reads the stored texts and parses them into the
 * dictionaries, and GetLibraryName and GetBiosForSchool read from those. Downloading alone does
 * not change the tables, so Load has to run afterwards for new data to take effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using UnityEngine.Networking;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Source.Managers
{
	public class LibraryDataManager
	{
		private readonly Dictionary<string, string> libraryList = new Dictionary<string, string>();
		private readonly Dictionary<string, string> schoolLibraryList = new Dictionary<string, string>();

		// Certificate handler that validates the server certificate chain against the platform trust store
		public class BypassCertificate : CertificateHandler
		{
			/// <summary>
			/// Accepts the certificate only when X509Chain.Build succeeds under the default chain
			/// policy. A certificate that cannot be parsed is logged and rejected.
			/// </summary>
			protected override bool ValidateCertificate(byte[] certificateData)
			{
				try
				{
					var cert = new X509Certificate2(certificateData);
					var chain = new X509Chain();
					bool valid = chain.Build(cert);
					PLog.Info("BypassCertificate", $"Certificate {(valid ? "accepted" : "rejected")}, issuer: [{cert.Issuer}], subject: [{cert.Subject}]", "ValidateCertificate");
					return valid;
				}
				catch (Exception e)
				{
					PLog.Error("BypassCertificate", "Failed to parse certificate: " + e.Message, "ValidateCertificate");
				}
				return false;
			}
		}

		// Singleton pattern
		private static LibraryDataManager singleton;

		// Download
		public void DownloadLists(string libraryListUrl, string schoolLibraryListUrl, Action onComplete = null)
		{
			// The coroutine runs on the app controller's coroutine host, so this returns before
			// either download finishes. onComplete marks the end.
			AppController.Instance.CoroutineSlave.StartCoroutine(InternalDownloadLists(libraryListUrl, schoolLibraryListUrl, onComplete));
		}

		// Download
		private static IEnumerator InternalDownloadLists(string libraryListUrl, string schoolLibraryListUrl, Action onComplete)
		{
			// A null URL yields a null request, which using accepts, so that list is skipped
			// without an error.
			using (UnityWebRequest www = (libraryListUrl != null) ? UnityWebRequest.Get(libraryListUrl) : null)
			{
				if (www != null)
				{
					yield return www.SendWebRequest();
					// On error the stored copy is left untouched, so the previously cached list
					// stays in use.
					if (www.error == null)
					{
						StorageManager.Instance.SaveLibraryList(www.downloadHandler.text);
					}
					else
					{
						PLog.Error($"[LibraryDataManager] Failed to download library list from '{libraryListUrl}': '{www.error}'");
					}
				}
			}

			using (UnityWebRequest www = (schoolLibraryListUrl != null) ? UnityWebRequest.Get(schoolLibraryListUrl) : null)
			{
				if (www != null)
				{
					yield return www.SendWebRequest();
					if (www.error == null)
					{
						StorageManager.Instance.SaveLibrarySchoolList(www.downloadHandler.text);
					}
					else
					{
						PLog.Error($"[LibraryDataManager] Failed to download library list from '{schoolLibraryListUrl}': '{www.error}'");
					}
				}
			}

			// Runs whether or not the downloads succeeded, so failures show only in the log.
			onComplete?.Invoke();
		}

		// Loading/unloading
		public void Load()
		{
			try
			{
				string libraryListCacheText = StorageManager.Instance.LoadLibraryList();
				if (libraryListCacheText != null)
				{
					// Each list is loaded in its own try block, so a failure on the library list
					// still lets the school list load.
					ParseLibraryText(libraryListCacheText);
				}
			}
			catch (Exception e)
			{
				PLog.Exception("[LibraryDataManager] Load() - Failed to load library list", e);
			}

			try
			{
				string schoolLibraryListCacheText = StorageManager.Instance.LoadLibrarySchoolList();
				if (schoolLibraryListCacheText != null)
				{
					ParseSchoolLibraryText(schoolLibraryListCacheText);
				}
			}
			catch (Exception e)
			{
				PLog.Exception("[LibraryDataManager] Load() - Failed to load school-library list", e);
			}
		}

		public void Unload()
		{
			// With the tables empty, the lookups return null with a warning until Load runs again.
			libraryList.Clear();
			schoolLibraryList.Clear();
		}

		// Parsing
		private void ParseLibraryText(string text)
		{
			if (text == null)
			{
				PLog.Error("[LibraryDataManager] ParseLibraryText - text is null");
				return;
			}

			try
			{
				libraryList.Clear();
				// Tries CRLF before a lone CR or LF, so each line ending counts as one break. For
				// example, "a\r\nb" gives two lines, not three.
				string[] lines = Regex.Split(text, "\r\n|\r|\n");
				foreach (string line in lines)
				{
					if (line.Trim().Length == 0) // Skip empty lines
					{
						continue;
					}

					// Empty entries are dropped, so runs of tabs act as one; "A\t\tB" gives two
					// fields. Lines with one field or three fields are logged and skipped.
					string[] lineSplit = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (lineSplit.Length != 2)
					{
						PLog.Error($"[LibraryDataManager] ParseLibraryText - Failed to parse line '{line}'");
						continue;
					}



					// Add throws on a repeated key. The catch then ends the parse, keeping only
					// the rows read before that line.
					libraryList.Add(lineSplit[0], lineSplit[1]);
				}
			}
			catch (Exception e)
			{
				PLog.Exception("[LibraryDataManager] ParseLibraryText failed", e);
			}
		}

		private void ParseSchoolLibraryText(string text)
		{
			if (text == null)
			{
				PLog.Error("[LibraryDataManager] ParseSchoolLibraryText - text is null");
				return;
			}

			try
			{
				schoolLibraryList.Clear();
				string[] lines = Regex.Split(text, "\r\n|\r|\n");
				foreach (string line in lines)
				{
					// Only truly empty lines are skipped here. A whitespace-only line becomes a
					// single field and is logged as unparseable.
					if (string.IsNullOrEmpty(line)) // Skip empty lines
					{
						continue;
					}

					string[] lineSplit = line.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (lineSplit.Length != 2)
					{
						PLog.Error($"[LibraryDataManager] ParseSchoolLibraryText - Failed to parse line '{line}'");
						continue;
					}

					schoolLibraryList.Add(lineSplit[0], lineSplit[1]);
				}
			}
			catch (Exception e)
			{
				PLog.Exception("[LibraryDataManager] ParseSchoolLibraryText failed", e);
			}
		}

		// Lookups
		public string GetLibraryName(string bios)
		{
			// An empty table is treated as not loaded and returns null, just like an unknown key.
			if (libraryList.Count == 0)
			{
				PLog.Warning("[LibraryDataManager] GetLibraryName - There is no data, did you forget to call Load()?");
				return null;
			}

			if (string.IsNullOrEmpty(bios))
			{
				return null;
			}

			return libraryList.ContainsKey(bios) ? libraryList[bios] : null;
		}

		// Lookups
		public string GetBiosForSchool(string schoolIdentifier)
		{
			if (schoolLibraryList.Count == 0)
			{
				PLog.Warning("[LibraryDataManager] GetBiosForSchool - There is no data, did you forget to call Load()?");
				return null;
			}

			if (string.IsNullOrEmpty(schoolIdentifier))
			{
				return null;
			}

			return schoolLibraryList.ContainsKey(schoolIdentifier) ? schoolLibraryList[schoolIdentifier] : null;
		}

		// Private constructor for singleton pattern
		private LibraryDataManager() { }

		private void Initialize() { }

		// Getters
		public static LibraryDataManager Instance
		{
			get
			{
				if (singleton == null)
				{
					singleton = new LibraryDataManager();
					singleton.Initialize();
				}
				return singleton;
			}
		}
	}
}
