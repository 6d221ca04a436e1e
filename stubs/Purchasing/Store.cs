// Stand-in for Unity IAP (UnityEngine.Purchasing, the store): it initialises with the products the app defines and answers every purchase as not paid, unless a test sets UnityPurchasing.TestAnswersPaid.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		DuplicateTransaction,
		Unknown
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		void OnInitializeFailed(InitializationFailureReason error, string message);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
		void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() => s_Instance;
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

		/// <summary>
		/// The modules are ignored; Unity IAP chooses the store from them.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

		public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
		{
			m_Products.AddRange(products);
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Test hook: while true, a purchase is answered as paid (ProcessPurchase with a receipt);
		/// while false, the default, every purchase fails with PaymentDeclined.
		/// </summary>
		public static bool TestAnswersPaid;

		/// <summary>Answers at once: the store lists the builder's products.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new Store(listener);
			store.products.Add(builder.m_Products);
			// OnInitialized runs before Initialize returns, whereas Unity IAP calls it later, once
			// the store has answered.
			listener.OnInitialized(store, store);
		}

		sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener m_Listener;

			public Store(IStoreListener listener) { m_Listener = listener; }

			public ProductCollection products { get; } = new ProductCollection();

			public void InitiatePurchase(Product product)
			{
				if (!TestAnswersPaid)
				{
					m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.transactionID = Guid.NewGuid().ToString("N");
				product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"\"}";
				m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
			}

			/// <summary>
			/// Does nothing, so a purchase that ProcessPurchase left Pending is not held, while
			/// Unity IAP keeps it until this call.
			/// </summary>
			public void ConfirmPendingPurchase(Product product) { }

			public void FetchAdditionalProducts(HashSet<ProductDefinition> additionalProducts, Action successCallback, Action<InitializationFailureReason> failCallback)
			{
				// Always succeeds and never calls failCallback, which Unity IAP calls when the
				// fetch fails.
				products.Add(additionalProducts);
				successCallback?.Invoke();
			}

			public T GetExtension<T>() where T : IStoreExtension => this is T extension ? extension : default(T);

			/// <summary>Nothing was bought before, so the restore succeeds with nothing to process.</summary>
			public void RestoreTransactions(Action<bool> callback) => callback?.Invoke(true);
		}
	}
}
