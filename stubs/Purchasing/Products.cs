// Stand-in for Unity IAP (UnityEngine.Purchasing, products): definitions, metadata and the product collection a store lists.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	/// <summary>Equal when the ids are equal, as in Unity IAP.</summary>
	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }

		public override bool Equals(object obj) => obj is ProductDefinition other && other.id == id;
		public override int GetHashCode() => id == null ? 0 : id.GetHashCode();
	}

	public class ProductMetadata
	{
		public ProductMetadata(string priceString, string title, string description)
		{
			localizedPriceString = priceString;
			localizedTitle = title;
			localizedDescription = description;
		}

		public string localizedPriceString { get; private set; }
		public string localizedTitle { get; private set; }
		public string localizedDescription { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			// Metadata gets an empty price string and description, with the id as title, and every
			// product is available to purchase; in Unity IAP both come from the store's product
			// listing.
			metadata = new ProductMetadata(string.Empty, definition.id, string.Empty);
			availableToPurchase = true;
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string transactionID { get; internal set; }
		public string receipt { get; internal set; }
		public bool hasReceipt => !string.IsNullOrEmpty(receipt);

		public override bool Equals(object obj) => obj is Product other && Equals(other.definition, definition);
		public override int GetHashCode() => definition.GetHashCode();
	}

	public class ProductCollection
	{
		readonly List<Product> m_Products = new List<Product>();

		public Product[] all => m_Products.ToArray();

		public Product WithID(string id) => m_Products.FirstOrDefault(p => p.definition.id == id);

		internal void Add(IEnumerable<ProductDefinition> definitions)
		{
			foreach (var definition in definitions)
			{
				if (WithID(definition.id) == null) m_Products.Add(new Product(definition));
			}
		}
	}
}
