/*
 * Holds two license lists, each cached on disk as XML: one fetched for a fixed default user key
 * and one for the logged-in user. The first access to Instance loads both from the cache.
 * GetLicenses then refreshes them on a coroutine, saving and reparsing the default list first and
 * then the user list, or clearing the user list when the current user is the default one. Lookups
 * try the user list before the default list and stamp each returned license with the key it came
 * from.
 */
#pragma warning disable 0618
// Disable property obsolete warning :(

using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Util;


namespace JalvaNor.Penguin.Source.Managers
{
	public class LicensesManager
	{
		private const string TAG = "LicensesManager";

		// Singleton pattern
		private static LicensesManager singleton;

		// 2 sources for licenses: a local cached version (for offline usage) and the latest remote version (for freshness)
		private WapitiLicenseList licensesDefault = new WapitiLicenseList(); // licenses for NULL-GUID user
		private WapitiLicenseList licensesUser = new WapitiLicenseList(); // licenses for the logged in user

		// Initialization

		private void Initialize()
		{
			LoadCachedLicenses();
		}

		// Downloading

		public void GetLicenses(Action<ServiceException> onComplete = null)
		{
			AppController.Instance.CoroutineSlave.StartCoroutine(InternalGetLicenses(onComplete));
		}

		/// <summary>
		/// Stops at the first failure and reports it through onComplete. A failure on the default
		/// list means the user list is not fetched, and onComplete(null) means both steps
		/// succeeded.
		/// </summary>
		private IEnumerator InternalGetLicenses(Action<ServiceException> onComplete)
		{
			// Default licenses
			var listLicensesDefaultCall = ServiceManager.CreateListLicenses("2d21b220-543b-11df-8afd-0026551e65fa");
			yield return listLicensesDefaultCall.CallService();
			try
			{
				if (listLicensesDefaultCall.ServiceResult.ServiceException != null)
				{
					var se = listLicensesDefaultCall.ServiceResult.ServiceException;
					PLog.Exception(TAG, "Failed to get licenses for default user", se, "InternalGetLicenses");
					onComplete?.Invoke(se); // call callback
					yield break;
				}

				var result = listLicensesDefaultCall.ServiceResult.Result;
				// The XML is saved before it is parsed, so a response that fails to parse is still
				// cached. At the next start LoadCachedLicenses catches that error and resets the
				// list to empty.
				SaveDefaultLicenses(result); // save xml to disk
				LoadLicensesDefaultXml(result); // load parsed xml
			}
			catch (Exception ex)
			{
				// Parse errors rethrown from LoadLicensesDefaultXml end up here and are wrapped as
				// a ServiceException.
				onComplete?.Invoke(ServiceException.WrapServiceException(ex)); // call callback
				yield break;
			}

			// User licenses
			if (UserManager.Instance.CurrentUser.IsDefaultUser)
			{
				ClearLicensesUser(); // no user key, clear user license list
			}
			else
			{
				var listLicensesCall = ServiceManager.CreateListLicenses(UserManager.Instance.CurrentUser.Key);
				yield return listLicensesCall.CallService();
				try
				{
					if (listLicensesCall.ServiceResult.ServiceException != null)
					{
						var se = listLicensesCall.ServiceResult.ServiceException;
						PLog.Exception(TAG, "Failed to get licenses for logged in user", se, "InternalGetLicenses");
						onComplete?.Invoke(se); // call callback
						yield break;
					}

					var result = listLicensesCall.ServiceResult.Result;
					SaveUserLicenses(result); // save xml to disk
					LoadLicensesUserXml(result); // load parsed xml
				}
				catch (Exception ex)
				{
					onComplete?.Invoke(ServiceException.WrapServiceException(ex)); // call callback
					yield break;
				}
			}

			onComplete?.Invoke(null); // call callback
		}

		// Loading/unloading

		public void ClearLicensesUser()
		{
			// Replaces the list with an empty one and deletes the stored copy, so the user
			// licenses do not come back from the cache.
			licensesUser = new WapitiLicenseList();
			StorageManager.Instance.DeleteLicensesUser();
		}

		/// <summary>
		/// A null cache text leaves that list unchanged. A parse failure is caught here and resets
		/// that list to empty, so one bad file does not stop the other from loading.
		/// </summary>
		private void LoadCachedLicenses()
		{
			// Load default
			try
			{
				string xml = StorageManager.Instance.LoadLicensesDefault();
				LoadLicensesDefaultXml(xml);
			}
			catch (Exception ex)
			{
				PLog.Exception(TAG, "Failed to load default user licenses xml", ex, "LoadCachedLicenses");
				licensesDefault = new WapitiLicenseList();
			}

			// Load user
			try
			{
				string xml = StorageManager.Instance.LoadLicensesUser();
				LoadLicensesUserXml(xml);
			}
			catch (Exception ex)
			{
				PLog.Exception(TAG, "Failed to load logged in user licenses xml", ex, "LoadCachedLicenses");
				licensesUser = new WapitiLicenseList();
			}
		}

		// Caching

		private static void SaveDefaultLicenses(string xml)
		{
			StorageManager.Instance.SaveLicensesDefault(xml);
		}

		private static void SaveUserLicenses(string xml)
		{
			StorageManager.Instance.SaveLicensesUser(xml);
		}

		// XML Parsing

		private void LoadLicensesDefaultXml(string xml)
		{
			if (xml == null)
			{
				return;
			}
			try
			{
				licensesDefault = WapitiLicenseList.ParseFromXml(xml);
			}
			catch (Exception ex)
			{
				PLog.Exception(TAG, "LoadLicensesDefaultXml() failed.", ex, "LoadLicensesDefaultXml");
				licensesDefault = new WapitiLicenseList();
				// The list is reset first and the exception is then rethrown, so callers still
				// learn that the parse failed.
				throw;
			}
		}

		private void LoadLicensesUserXml(string xml)
		{
			if (xml == null)
			{
				return;
			}
			try
			{
				licensesUser = WapitiLicenseList.ParseFromXml(xml);
			}
			catch (Exception ex)
			{
				PLog.Exception(TAG, "LoadLicensesUserXml() failed.", ex, "LoadLicensesUserXml");
				licensesUser = new WapitiLicenseList();
				throw;
			}
		}

		#region Cached license lookups

		/// <summary>
		/// The user list takes priority over the default list. UserKey is written onto the returned
		/// license itself, recording which key it was found under.
		/// </summary>
		public WapitiLicense GetActivatableLicenseForProduct(string productKey)
		{
			WapitiLicense license;

			// Check licences for the logged in user
			license = licensesUser.GetActivatableLicenseForProduct(productKey);
			if (license != null)
			{
				license.UserKey = UserManager.Instance.CurrentUser.Key;
				return license;
			}

			// Check licenses for the default user
			license = licensesDefault.GetActivatableLicenseForProduct(productKey);
			if (license != null)
			{
				license.UserKey = "2d21b220-543b-11df-8afd-0026551e65fa";
				return license;
			}

			// No license :(
			return null;
		}

		/// <summary>
		/// Returns a list of _all_ valid subscription licences for the specified subscription type, if any.
		/// </summary>
		/// <param name="type">Type of subscription to check validity of.</param>
		/// <returns>List of valid licences.</returns>
		public List<WapitiLicense> GetActivatableSubscriptionLicenses(WapitiProduct.WapitiProductSubscriptionType type)
		{
			// User licenses come first in the result, followed by the default user's licenses.
			List<WapitiLicense> loggedInUserLicences = licensesUser.GetActivatableSubscriptionLicenses(type);

			foreach (WapitiLicense license in loggedInUserLicences)
			{
				license.UserKey = UserManager.Instance.CurrentUser.Key;
			}

			List<WapitiLicense> defaultUserLicenses = licensesDefault.GetActivatableSubscriptionLicenses(type);

			foreach (WapitiLicense license in defaultUserLicenses)
			{
				license.UserKey = "2d21b220-543b-11df-8afd-0026551e65fa";
			}

			loggedInUserLicences.AddRange(defaultUserLicenses);

			return loggedInUserLicences;
		}

		/// <summary>
		/// Return the latest version found for an update key.
		/// </summary>
		/// <param name="updateKey">The update key.</param>
		/// <returns>The latest version product with a requested update key or null</returns>
		public WapitiProduct GetLatestProductForUpdateKey(string updateKey)
		{
			WapitiProduct latestProduct = null;

			// Scans the merged product list. When versions are equal the first product seen is
			// kept, because only a strictly greater Version replaces it.
			foreach (WapitiProduct product in this.GetAllProducts())
			{
				if (product.UpdateKey == updateKey)
				{
					if (latestProduct == null)
						latestProduct = product;
					else
					{
						if (latestProduct.Version < product.Version)
						{
							latestProduct = product;
						}
					}
				}
			}
			return latestProduct;
		}

		public List<WapitiLicenseProductCombination> GetLicenseProductCombinations()
		{
			List<WapitiLicenseProductCombination> items = new List<WapitiLicenseProductCombination>();

			// Each product reference is resolved in the same list as its license, giving one entry
			// per license and product pair. Default pairs come before user pairs.
			foreach (WapitiLicense license in licensesDefault.LicenseList)
			{
				foreach (string productId in license.ProductRefList)
				{
					var product = licensesDefault.GetProductById(productId);
					WapitiLicenseProductCombination item = new WapitiLicenseProductCombination();
					item.License = license;
					item.Product = product;

					items.Add(item);
				}
			}

			foreach (WapitiLicense license in licensesUser.LicenseList)
			{
				foreach (string productId in license.ProductRefList)
				{
					var product = licensesUser.GetProductById(productId);
					WapitiLicenseProductCombination item = new WapitiLicenseProductCombination();
					item.License = license;
					item.Product = product;

					items.Add(item);
				}
			}

			return items;
		}

		public List<WapitiProduct> GetAllProducts()
		{
			List<WapitiProduct> list = new List<WapitiProduct>();

			// User products go in first. A default product is added only if no product with the
			// same Key is present, so when keys clash the user's product is kept. The nested scan
			// grows with the square of the list sizes.
			list.AddRange(licensesUser.ProductList);

			foreach (var defaultProduct in licensesDefault.ProductList)
			{
				bool found = false;
				foreach (var item in list)
				{
					if (defaultProduct.Key == item.Key)
					{
						found = true;
						break;
					}
				}

				if (found == false)
				{
					list.Add(defaultProduct);
				}
			}
			return list;
		}

		#endregion

		// Private constructor for singleton pattern
		private LicensesManager() { }

		// Getters
		public static LicensesManager Instance
		{
			get
			{
				if (singleton == null)
				{
					singleton = new LicensesManager();
					// Initialize loads the disk cache, so the first access to Instance reads
					// files.
					singleton.Initialize();
				}
				return singleton;
			}
		}
	}

	public class WapitiLicenseProductCombination
	{
		public WapitiLicense License;
		public WapitiProduct Product;
	}
}
