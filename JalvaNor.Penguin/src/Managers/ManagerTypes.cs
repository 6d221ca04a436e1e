using Brivedor.Sifaka;
using UnityEngine.Purchasing;

namespace JalvaNor.Penguin.Managers
{
    /// <summary>
    /// Called when the status of the card reader changes.
    /// </summary>
    /// <param name="serial">The serial of the reader.</param>
    /// <param name="status">The reader status.</param>
    public delegate void CardReaderStatusDelegate(string serial, TagReaderStatus status);

    /// <summary>
    /// An in-app purchase product definition.
    /// </summary>
    public struct IAPProduct
    {
        public string ID;
        public string StoreSpecificProductID;
        /// <summary>
        /// Unity IAP product type: Consumable, NonConsumable or Subscription. Unset string fields
        /// in this struct are null.
        /// </summary>
        public ProductType ProductType;
    }

    /// <summary>
    /// Reason why the purchasing initialisation failed.
    /// </summary>
    public enum InitFailureReason
    {
        /// <summary>
        /// Unknown is last, so default(InitFailureReason) is PurchasingUnavailable, not Unknown.
        /// </summary>
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown,
        Timeout,
        Unknown
    }
}
