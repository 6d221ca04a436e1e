/*
 * Keeps two activation lists: one for a default user and one for the signed-in user. Both are
 * loaded from storage on first access and refreshed from the activation-list service. A refresh
 * fetches the default list, then the user list, saving each raw XML response before parsing it. It
 * reports success or the first failure through one callback. Most queries look in the user list
 * first and fall back to the default list, while RFID and borrowed-count lookups read only the
 * default list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace JalvaNor.Penguin.Managers
{
	public class ActivationsManager
	{
		/// <summary>
		/// Created lazily by Instance with no locking, so first access is expected from one thread.
		/// </summary>
		private static ActivationsManager singleton;

		private WapitiActivationList activationsDefault = new WapitiActivationList();

		private WapitiActivationList activationsUser = new WapitiActivationList();

		private const string TAG = "ActivationsManager";

		private ActivationsManager()
		{
		}

		public static ActivationsManager Instance
		{
			get
			{
				if (singleton == null)
				{
					singleton = new ActivationsManager();
					// Initialize reads both stored XML lists, so the first access to Instance does
					// storage reads before it returns.
					singleton.Initialize();
				}
				return singleton;
			}
		}

		private void Initialize()
		{
			Load();
		}

		public void GetActivations(UnityAction<ServiceException> onComplete = null)
		{
			// Runs the refresh on the app controller's coroutine host, so callers need no
			// MonoBehaviour of their own.
			AppController.Instance.CoroutineSlave.StartCoroutine(GetActivationsCoroutine(onComplete));
		}

		public IEnumerator GetActivationsCoroutine(UnityAction<ServiceException> onComplete)
		{
			yield return GetActivationsCoroutine(forDefaultUser: true, forLoggedInUser: true, onComplete);
		}

		/// <summary>
		/// Each failure path invokes onComplete once and stops, and a run that reaches the end
		/// invokes it once with null. The service calls are yielded outside the try blocks because
		/// C# does not allow yield return inside a try that has a catch.
		/// </summary>
		public IEnumerator GetActivationsCoroutine(bool forDefaultUser, bool forLoggedInUser, UnityAction<ServiceException> onComplete)
		{
			if (forDefaultUser)
			{
				ServiceCall content_first = ServiceManager.CreateListActivations("DEFAULT_USER_KEY_PLACEHOLDER", null, null, null, 0f);
				yield return content_first.CallService();
				try
				{
					if (content_first.ServiceResult.ServiceException != null)
					{
						ServiceException serviceException = content_first.ServiceResult.ServiceException;
						PLog.Exception("ActivationsManager", "Failed to get activations for default user", serviceException, "GetActivationsCoroutine");
						onComplete?.Invoke(serviceException);
						yield break;
					}
					string result = content_first.ServiceResult.Result;
					// The raw XML is saved before parsing, so a response that fails to parse is
					// still written to storage while the parse helper resets the in-memory list to
					// empty.
					SaveDefault(result);
					LoadActivationsDefaultXml(result);
				}
				catch (Exception exception)
				{
					PLog.Exception("ActivationsManager", "Exception processing activations for default user", exception, "GetActivationsCoroutine");
					onComplete?.Invoke(ServiceException.WrapServiceException(exception));
					yield break;
				}
			}
			// Checked even when forLoggedInUser is false: when the current user is the default
			// user, the stored and in-memory user activations are cleared and completion is
			// reported with null.
			if (UserManager.Instance.CurrentUser.IsDefaultUser)
			{
				ClearUserActivations();
				onComplete?.Invoke(null);
				yield break;
			}
			if (forLoggedInUser)
			{
				ServiceCall content_second = ServiceManager.CreateListActivations(UserManager.Instance.CurrentUser.Key, null, null, null, 0f);
				yield return content_second.CallService();
				try
				{
					if (content_second.ServiceResult.ServiceException != null)
					{
						ServiceException serviceException2 = content_second.ServiceResult.ServiceException;
						PLog.Exception("ActivationsManager", "Failed to get activations for logged in user", serviceException2, "GetActivationsCoroutine");
						onComplete?.Invoke(serviceException2);
						yield break;
					}
					string result2 = content_second.ServiceResult.Result;
					SaveUser(result2);
					LoadActivationsUserXml(result2);
				}
				catch (Exception exception2)
				{
					PLog.Exception("ActivationsManager", "Exception processing activations for logged in user", exception2, "GetActivationsCoroutine");
					onComplete?.Invoke(ServiceException.WrapServiceException(exception2));
					yield break;
				}
			}
			onComplete?.Invoke(null);
		}

		public void ClearUserActivations()
		{
			// Replaced with an empty list rather than null, so queries can read ProductList and
			// ActivationList without null checks.
			activationsUser = new WapitiActivationList();
			StorageManager.Instance.DeleteActivationsUser();
		}

		/// <summary>
		/// Each list loads in its own try block, so a missing or broken stored default list does
		/// not stop the user list from loading.
		/// </summary>
		private void Load()
		{
			try
			{
				string xml = StorageManager.Instance.LoadActivationsDefault();
				LoadActivationsDefaultXml(xml);
			}
			catch (Exception exception)
			{
				PLog.Exception("ActivationsManager", "Failed to load default user activations xml", exception, "Load");
				activationsDefault = new WapitiActivationList();
			}
			try
			{
				string xml2 = StorageManager.Instance.LoadActivationsUser();
				LoadActivationsUserXml(xml2);
			}
			catch (Exception exception2)
			{
				PLog.Exception("ActivationsManager", "Failed to load logged in user activations xml", exception2, "Load");
				activationsUser = new WapitiActivationList();
			}
		}

		private static void SaveDefault(string xml)
		{
			StorageManager.Instance.SaveActivationsDefault(xml);
		}

		private static void SaveUser(string xml)
		{
			StorageManager.Instance.SaveActivationsUser(xml);
		}

		private void LoadActivationsDefaultXml(string xml)
		{
			// Null input, such as nothing stored, keeps the current list; on first load that is
			// the empty list from the field initializer.
			if (xml == null)
			{
				return;
			}
			try
			{
				activationsDefault = WapitiActivationList.ParseFromXml(xml);
			}
			catch (Exception exception)
			{
				PLog.Exception("ActivationsManager", "Failed.", exception, "LoadActivationsDefaultXml");
				activationsDefault = new WapitiActivationList();
				// Rethrown after the reset so callers log the failure themselves; in the refresh
				// it becomes a wrapped ServiceException passed to onComplete.
				throw;
			}
		}

		private void LoadActivationsUserXml(string xml)
		{
			if (xml == null)
			{
				return;
			}
			try
			{
				activationsUser = WapitiActivationList.ParseFromXml(xml);
			}
			catch (Exception exception)
			{
				PLog.Exception("ActivationsManager", "Failed.", exception, "LoadActivationsUserXml");
				activationsUser = new WapitiActivationList();
				throw;
			}
		}

		/// <summary>
		/// User products come first, and a default product is added only when no product already in
		/// the list has the same Key. For example, user keys A,B and default keys B,C give A,B,C,
		/// with B taken from the user list. Duplicates inside the user list are kept, and each
		/// default product costs a linear scan.
		/// </summary>
		public List<WapitiProduct> GetAllProducts()
		{
			List<WapitiProduct> list = new List<WapitiProduct>();
			list.AddRange(activationsUser.ProductList);
			foreach (WapitiProduct product in activationsDefault.ProductList)
			{
				bool flag = false;
				foreach (WapitiProduct item in list)
				{
					if (product.Key == item.Key)
					{
						flag = true;
						break;
					}
				}
				if (!flag)
				{
					list.Add(product);
				}
			}
			return list;
		}

		public WapitiActivation GetMostValuedActivationByProductKey(string productKey, bool noRfidOnly = true, bool noSubscriptionOnly = true, bool mustBeValid = true)
		{
			WapitiActivation mostValuedActivationByProductKey = activationsUser.GetMostValuedActivationByProductKey(productKey, noRfidOnly, noSubscriptionOnly, mustBeValid);
			WapitiActivation mostValuedActivationByProductKey2 = activationsDefault.GetMostValuedActivationByProductKey(productKey, noRfidOnly, noSubscriptionOnly, mustBeValid);
			// Each list picks its own best match under the same filters, then the two winners are
			// compared again with those filters.
			return WapitiActivation.GetMostValuedActivation(mostValuedActivationByProductKey, mostValuedActivationByProductKey2, noRfidOnly, noSubscriptionOnly, mustBeValid, false);
		}

		public bool HasSubscription(WapitiProduct.WapitiProductSubscriptionType type)
		{
			return GetValidSubscriptionActivation(type) != null;
		}

		public bool HasSubscription(WapitiProduct.WapitiProductBookType type)
		{
			return GetValidSubscriptionActivation(type) != null;
		}

		public WapitiActivation GetValidSubscriptionActivation(WapitiProduct.WapitiProductBookType bookType, string organisationType = null)
		{
			// Only the Picture and Avi book types map to a subscription type. Any other book type
			// yields null, so the book-type HasSubscription returns false for it.
			return bookType switch
			{
				WapitiProduct.WapitiProductBookType.Picture => GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Picture, organisationType), 
				WapitiProduct.WapitiProductBookType.Avi => GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType.Avi, organisationType), 
				_ => null, 
			};
		}

		public WapitiActivation GetValidSubscriptionActivation(WapitiProduct.WapitiProductSubscriptionType subscriptionType, string organisationType = null)
		{
			// User activations win, and the default list is asked only when the user list has no
			// valid match.
			WapitiActivation wapitiActivation = activationsUser.GetValidSubscriptionActivation(subscriptionType, organisationType);
			if (wapitiActivation == null)
			{
				wapitiActivation = activationsDefault.GetValidSubscriptionActivation(subscriptionType, organisationType);
			}
			return wapitiActivation;
		}

		public WapitiActivation GetValidRfidReaderActivation(string readerSerial)
		{
			// RFID reader, product and tag lookups read only the default list, never the signed-in
			// user's list.
			return activationsDefault.GetValidRfidReaderActivation(readerSerial);
		}

		public WapitiActivation GetValidRfidActivation(string productKey)
		{
			return activationsDefault.GetValidRfidActivation(productKey);
		}

		public WapitiActivation GetValidRfidTagActivation(string readerSerial)
		{
			return activationsDefault.GetValidRfidTagActivation(readerSerial);
		}

		public int GetFreeBorrowedCount()
		{
			// Counts every borrowed activation in the default list, expired ones included;
			// GetFreeValidBorrowedCount counts only those still valid.
			return activationsDefault.GetBorrowedCount(onlyStillValid: false);
		}

		public int GetFreeValidBorrowedCount()
		{
			return activationsDefault.GetBorrowedCount(onlyStillValid: true);
		}

		public WapitiProduct GetProductForLicense(string licenseKey)
		{
			WapitiProduct productForLicense = activationsUser.GetProductForLicense(licenseKey);
			if (productForLicense == null)
			{
				return activationsDefault.GetProductForLicense(licenseKey);
			}
			return productForLicense;
		}

		public List<WapitiActivation> GetAllActivations()
		{
			List<WapitiActivation> list = new List<WapitiActivation>();
			// Default entries come before user entries, and unlike GetAllProducts no duplicates
			// are removed.
			list.AddRange(activationsDefault.ActivationList);
			list.AddRange(activationsUser.ActivationList);
			return list;
		}
	}
}
