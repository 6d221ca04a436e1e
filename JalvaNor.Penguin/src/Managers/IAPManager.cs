/*
 * Wraps Unity Purchasing in one lazily created shared instance. Init builds a product catalog from
 * IAPProduct entries and starts UnityPurchasing, and a five-second timer reports a timeout if the
 * store has not answered by then. Store callbacks arrive through the IStoreListener
 * implementation, which keeps the controller and extension provider and forwards results to the
 * public Action fields. Purchases are left pending; ProcessPurchaseCoroutine asks WapitiController
 * to activate a token for the transaction and only then confirms the purchase with the store. The
 * static Restoring and Buying flags decide whether an incoming purchase is processed at once or
 * queued until an Apple restore completes.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Controllers;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace JalvaNor.Penguin.Managers
{
	public class IAPManager : IStoreListener
	{
		private const string Tag = "IAPManager";

		private static IAPManager singleton;
		/// <summary>
		/// Created on first access through the private constructor, so every caller shares the same
		/// controller, flags and callbacks.
		/// </summary>
		public static IAPManager Instance
		{
			get
			{
				if (singleton == null)
				{
					singleton = new IAPManager();
				}
				return singleton;
			}
		}

		/// <summary>
		/// True only outside the editor, on Android or iOS builds whose application identifier
		/// matches one of two fixed values; every read also logs the outcome.
		/// </summary>
		public static bool IAPSupported
		{
			get
			{
				bool result = false;

				if (!Application.isEditor)
				{
					if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
					{
						result = (Application.identifier.Equals("be.brivedor.mustang") || Application.identifier.Equals("be.brivedor.P1102006"));
					}
				}

				PLog.Info(Tag, string.Format("Platform: {0}, Identifier: {1}, Supported: {2}", Application.platform, Application.identifier, result));

				return result;
			}
		}

		private IStoreController controller;
		private IExtensionProvider extensionProvider;

		/// <summary>
		/// Set by FailInitialization and never cleared here; once set, both initialization listener
		/// callbacks ignore later store answers, and Init reports the failure again.
		/// </summary>
		private bool initializationFailed;

		/// <summary>
		/// Both references are assigned only in IStoreListener.OnInitialized; every store-facing
		/// method checks this first.
		/// </summary>
		public bool IsInitialized { get { return controller != null && extensionProvider != null; } }

		/// <summary>
		/// Restoring makes ProcessPurchase queue products instead of processing them and makes
		/// BuyProduct refuse; Buying marks a purchase started by BuyProduct so ProcessPurchase can
		/// tell it from one the store delivers unprompted.
		/// </summary>
		public static bool Restoring { get; private set; }
		public static bool Buying { get; private set; }

		public Action<Product[]> OnInitialized;
		public Action<InitFailureReason> OnInitializationFailed;
		public Action<Product> OnPurchaseProductComplete;
		public Action<Product, PurchaseFailureReason> OnPurchaseProductFailed;
        public Action<Product, ServiceException> OnPurchaseProcessed;
		public Action OnRestorePurchasesComplete;
		public Action OnRestorePurchasesFailed;

		/// <summary>
		/// Filled by ProcessPurchase while Restoring is true and drained in arrival order by
		/// InternalRestorePurchases.
		/// </summary>
		private readonly Queue<Product> restoreProducts = new Queue<Product>();

		private IAPManager()
		{
		}

		/// <summary>
		/// Returns at once if already initialized; a null array yields an empty catalog. The
		/// outcome arrives later through OnInitialized or OnInitializationFailed.
		/// </summary>
		public void Init(IAPProduct[] iapProducts = null)
		{
			if (IsInitialized)
			{
				return;
			}
			
			// An earlier failure is reported again here, and the method still goes on to start a
			// new attempt.
			if (initializationFailed)
			{
				FailInitialization(InitFailureReason.Unknown);
			}

			Restoring = false;
			Buying = false;

			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			var productsSpecification = new List<ProductDefinition>();
			
			if (iapProducts != null)
			{
				for (int i = 0; i < iapProducts.Length; i++)
				{
					productsSpecification.Add(new ProductDefinition(
						iapProducts[i].ID,
						iapProducts[i].StoreSpecificProductID,
						iapProducts[i].ProductType
						));
				}
			}

			builder.AddProducts(productsSpecification);

			PLog.Info(Tag, "Initializing UnityPurchasing...");
			UnityPurchasing.Initialize(this, builder);

			// Started after Initialize so the timer runs alongside the store's asynchronous setup.
			TimeoutInitialization();
		}

		/// <summary>
		/// Nothing awaits this async void method. If IsInitialized is still false after five
		/// seconds, FailInitialization sets initializationFailed, so a store answer arriving later
		/// is dropped by both listener callbacks.
		/// </summary>
		private async void TimeoutInitialization()
		{
			await Task.Delay(TimeSpan.FromSeconds(5));

			if (!IsInitialized)
			{
				PLog.Error(Tag, $"Initialization timed out after {5d} seconds");
				FailInitialization(InitFailureReason.Timeout);
			}
			else
			{
				PLog.Info(Tag, $"Initialization timeout occured after actual initialization");
			}
		}

		public void FetchAdditionalProducts(IAPProduct[] products, Action success, Action<InitializationFailureReason> fail)
		{
			if (!IsInitialized)
			{
				PLog.Error(Tag, "Can't fetch additional products. Not initialized.");
				return;
			}

			// A null products array sends an empty set to the store.
			var definitions = new HashSet<ProductDefinition>();
			
			if (products != null)
			{
				foreach (var product in products)
				{
					ProductDefinition p = new ProductDefinition(product.ID, product.StoreSpecificProductID, product.ProductType);
					definitions.Add(p);
				}
			}

			controller.FetchAdditionalProducts(definitions, success, fail);
		}

		public void FetchAdditionalProduct(IAPProduct iapProduct, Action success, Action<InitializationFailureReason> fail)
		{
			FetchAdditionalProduct(iapProduct.ID, iapProduct.StoreSpecificProductID, iapProduct.ProductType, success, fail);
		}

		public void FetchAdditionalProduct(string id, string storeSpecificId, ProductType productType, Action success, Action<InitializationFailureReason> fail)
		{
			if (!IsInitialized)
			{
				PLog.Error(Tag, "Can't fetch additional products. Not initialized.");
				return;
			}

			ProductDefinition p = new ProductDefinition(id, storeSpecificId, productType);

			controller.FetchAdditionalProducts(new HashSet<ProductDefinition>() { p }, success, fail);
		}

		/// <summary>
		/// Returns null when not initialized; otherwise returns whatever WithID finds for the id.
		/// </summary>
		public Product GetProduct(string productID)
		{
			if (!IsInitialized)
			{
				PLog.Error(Tag, "No products available. Not initialized.");
				return null;
			}
			
			return controller.products.WithID(productID);
		}

		public Product[] GetProducts()
		{
			if (!IsInitialized)
			{
				PLog.Error(Tag, "No products available. Not initialized.");
				return null;
			}
			return controller.products.all;
		}

		/// <summary>
		/// Every early failure passes null as the product, so OnPurchaseProductFailed listeners
		/// must accept a null Product. On success the outcome arrives later through ProcessPurchase
		/// or OnPurchaseFailed.
		/// </summary>
		public void BuyProduct(string productID)
		{
			if (!IsInitialized)
			{
				PLog.Error(Tag, "Failed to buy product '" + productID + "'. Not initialized.");
                OnPurchaseProductFailed?.Invoke(null, PurchaseFailureReason.PurchasingUnavailable);
                return;
			}

			if (Restoring)
			{
				PLog.Info(Tag, "Failed to buy product '" + productID + "'. Currently restoring purchases.");
                OnPurchaseProductFailed?.Invoke(null, PurchaseFailureReason.PurchasingUnavailable);
                return;
			}

			var product = controller.products.WithID(productID);

			if (product != null)
			{
				if (product.availableToPurchase)
				{
					PLog.Info(Tag, "Purchasing product '" + product.definition.id + "' async.");

					// Set before InitiatePurchase so ProcessPurchase treats the purchase as
					// user-initiated and passes restore as false.
					Buying = true;
					controller.InitiatePurchase(product);
				}
				else
				{
					PLog.Error(Tag, "Product '" + product.definition.id + "' is not available for purchase.");
                    OnPurchaseProductFailed?.Invoke(null, PurchaseFailureReason.PurchasingUnavailable);
                }
			}
			else
			{
				PLog.Error(Tag, "Could not find product '" + productID + "'.");
                OnPurchaseProductFailed?.Invoke(null, PurchaseFailureReason.ProductUnavailable);
            }
		}
		
		/// <summary>
		/// Only iOS and macOS players are handled, through the Apple extension; other platforms
		/// fire OnRestorePurchasesFailed at once. A call while Restoring is already true returns
		/// without any callback.
		/// </summary>
		public void RestorePurchases()
		{
			if (!IsInitialized)
			{
				PLog.Error(Tag, "Failed to restore purchases. Not initialized.");
				OnRestorePurchasesFailed?.Invoke();
				return;
			}

			if (Restoring)
			{
				PLog.Info(Tag, "Failed to restore purchases. Currently already restoring");
				return;
			}

			if (Application.platform == RuntimePlatform.IPhonePlayer ||
				Application.platform == RuntimePlatform.OSXPlayer)
			{
				Restoring = true;
				// While Restoring is true, ProcessPurchase queues each delivered product. A true
				// result hands InternalRestorePurchases to UnityThread to drain the queue; a false
				// result fires the failure callback and clears Restoring.
				extensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((result) =>
				{
					PLog.Info(Tag, String.Format("Restore purchases continuing: {0}. If no further messages, no purchases available to restore.", result));

					if (result)
					{
						UnityThread.ExecuteCoroutine(InternalRestorePurchases());
					}
					else
					{
						OnRestorePurchasesFailed?.Invoke();
						Restoring = false;
					}
				});
			}
			else
			{
				PLog.Info(Tag, String.Format("Restore purchases failed. Not supported on this platform '{0}'.", Application.platform));
				OnRestorePurchasesFailed?.Invoke();
			}
		}

		/// <summary>
		/// Processes queued products one at a time, each finishing its server call before the next
		/// is dequeued, then fires OnRestorePurchasesComplete and clears Restoring. Count is
		/// rechecked on every pass, so products queued during the loop are handled too.
		/// </summary>
		private IEnumerator InternalRestorePurchases()
		{
			while (restoreProducts.Count > 0)
			{
				// Restoring is still true here, so each product is sent to the server as a
				// restore.
				yield return ProcessPurchaseCoroutine(restoreProducts.Dequeue(), Restoring);
			}

			OnRestorePurchasesComplete?.Invoke();
			Restoring = false;
		}

		// Unity Callbacks

		void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensionProvider)
		{
			// After a timeout or an earlier failure, a late success is dropped, so controller
			// stays null and IsInitialized stays false.
			if (initializationFailed)
			{
				PLog.Error(Tag, "Initialization succeeded after failing before.");
				return;
			}

			PLog.Info(Tag, "Initialization successful.");

			this.controller = controller;
			this.extensionProvider = extensionProvider;

			OnInitialized?.Invoke(this.controller.products.all);
        }

		/// <summary>
		/// Also reached from the two-argument listener overload, which drops the message. Store
		/// reasons without a matching InitFailureReason map to Unknown.
		/// </summary>
		public void OnInitializeFailed(InitializationFailureReason error)
		{
			if (initializationFailed)
			{
				PLog.Error(Tag, $"Initialization failed with error {error} after failing before");
				return;
			}

			PLog.Error(Tag, $"Initialization failed with error: {error}");

			var reason = InitFailureReason.Unknown;
			switch (error)
			{
				case InitializationFailureReason.PurchasingUnavailable:
					reason = InitFailureReason.PurchasingUnavailable;
					break;
				case InitializationFailureReason.NoProductsAvailable:
					reason = InitFailureReason.NoProductsAvailable;
					break;
				case InitializationFailureReason.AppNotKnown:
					reason = InitFailureReason.AppNotKnown;
					break;
				default:
					break;
			}

			FailInitialization(reason);
		}

		void IStoreListener.OnInitializeFailed(InitializationFailureReason error, string message)
		{
			OnInitializeFailed(error);
		}

		private void FailInitialization(InitFailureReason reason)
		{
			this.initializationFailed = true;
			OnInitializationFailed?.Invoke(reason);
		}

		void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			PLog.Error(Tag, "Failed to purchase product '" + product.definition.id + "', reason: " + reason.ToString());
            OnPurchaseProductFailed?.Invoke(product, reason);
        }

		/// <summary>
		/// Returns Pending in every case, so the store keeps the transaction open until
		/// ProcessPurchaseCoroutine calls ConfirmPendingPurchase.
		/// </summary>
		PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs args)
		{
			if (Restoring)
			{
				PLog.Info(Tag, "IStoreListener.ProcessPurchase (restoring) '" + args.purchasedProduct.definition.id + "'");
				restoreProducts.Enqueue(args.purchasedProduct);
			}
			else
			{
				PLog.Info(Tag, "IStoreListener.ProcessPurchase '" + args.purchasedProduct.definition.id + "'");

                OnPurchaseProductComplete?.Invoke(args.purchasedProduct);

				// A purchase arriving while Buying is false is sent as a restore. Buying is
				// cleared only after the coroutine starts, and OnPurchaseProductComplete has
				// already fired before the server step.
				AppController.Instance.CoroutineSlave.StartCoroutine(ProcessPurchaseCoroutine(args.purchasedProduct, !Buying));
				Buying = false;
			}
			
			return PurchaseProcessingResult.Pending;
		}

		// Utils

		private IEnumerator ProcessPurchaseCoroutine(Product product, bool restore)
		{
			// Waits one frame so ProcessPurchase has returned Pending before any confirmation can
			// happen.
			yield return null;

			PLog.Info(Tag, "Processing product '" + product.definition.id + "' purchase...");

			var receipt = product.receipt;

			var json = new JalvaNor.Platypus.Util.JSONObject(receipt, -2, false, false);
			string tempPoolId = null;
			string tempCustomerId = null;
			string productId = product.definition.id;

            PLog.Info(Tag, $"Definition ID: {product.definition.id}" +
                                    $"\nTransaction ID: {product.transactionID}" +
                                    $"\nProduct type: {product.definition.type}\n" +
                                    $"Store specific ID: {product.definition.storeSpecificId}\n");

			// The callback gets a ServiceException or null. On null the purchase is confirmed and
			// OnPurchaseProcessed receives a null error. On an error the purchase stays pending,
			// unless the error is APPLE_PURCHASE_HACKED, in which case it is confirmed as well and
			// the transaction closes.
			yield return WapitiController.GenerateAndActivateTokenForInAppPurchase(product.transactionID, product.definition.storeSpecificId, restore, tempPoolId, tempCustomerId, productId, (e) =>
			{
                if (e != null)
				{
					OnPurchaseProcessed?.Invoke(product, e);

					if (Equals(e.Error, ServiceError.APPLE_PURCHASE_HACKED))
					{
						PLog.Info(Tag, "Hacked, confirming pending purchase");
						controller.ConfirmPendingPurchase(product);
					}
				}
				else
				{
					controller.ConfirmPendingPurchase(product);
					OnPurchaseProcessed?.Invoke(product, null);
				}
			});
		}
	}
}
