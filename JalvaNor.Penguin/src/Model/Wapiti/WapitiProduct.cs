/*
 * Holds one catalog product read from an XML node: id, keys, version, the product groups it
 * belongs to and a name/value meta map. Most typed properties are recomputed from the meta map on
 * every read, using the meta-property names declared as constants. The enum properties fall back
 * to Unknown or NotApplicable when the text does not parse. Keywords, languages and locale are
 * derived once in ParseFromXmlNode, which is why that step follows the meta loop.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Source.Util;
using JalvaNor.Penguin.Source.Model;

namespace JalvaNor.Penguin.Model.Wapiti
{
	public class WapitiProduct
	{
		private const string TAG = "WapitiProduct";

		/// <summary>
		/// Keys into the meta map; they must equal the XML name attribute exactly, since the
		/// dictionary uses its default case-sensitive ordinal comparison.
		/// </summary>
		public const string META_PROPERTY_INDEX = "index";
		public const string META_PROPERTY_TITLE = "title";
		public const string META_PROPERTY_LOCALE = "locale";
		public const string META_PROPERTY_AGE = "age";
		public const string META_PROPERTY_SUMMARY = "summary";
		public const string META_PROPERTY_PRODUCT_TYPE = "product_type";
		public const string META_PROPERTY_BOOK_TYPE = "book_type";
		public const string META_PROPERTY_SUBSCRIPTION_TYPE = "subscription_type";
		public const string META_PROPERTY_PUBLISHER = "publisher";
		public const string META_PROPERTY_AUTHORS = "author";
		public const string META_PROPERTY_ILLUSTRATORS = "illustrator";
		public const string META_PROPERTY_FILE_SIZE = "file_size";
		public const string META_PROPERTY_COVER = "cover";
		public const string META_PROPERTY_COVER_CATALOG = "cover_catalog";
		public const string META_PROPERTY_COVER_SCAN = "cover_scan";
		public const string META_PROPERTY_BACKFLIP_BACKGROUND = "backflip_background";
		public const string META_PROPERTY_ZIZO = "zizo";
		public const string META_PROPERTY_LANGUAGES = "languages";
		public const string META_PROPERTY_KEYWORDS = "keywords";
		public const string META_PROPERTY_TRAILER = "trailer";
		public const string META_PROPERTY_GOOGLE_PRODUCT = "google_product";
		public const string META_PROPERTY_IOS_PRODUCT = "ios_product";
		public const string META_PROPERTY_PURCHASE_PRICE = "purchase_price";
		public const string META_PROPERTY_PURCHASE_LINK = "purchase_link";
		public const string META_PROPERTY_PICTURE_LEVEL = "picture_level";
		public const string META_PROPERTY_AVI_LEVEL = "avi_level_new";
		public const string META_PROPERTY_AVI_LEVEL_OLD = "avi_level_old";
		public const string META_PROPERTY_MINIMUM_APP_VERSION = "minimum_app_version";

		/// <summary>
		/// Matched case-insensitively by Enum.TryParse against meta text, so renaming a member
		/// changes which XML values are recognised; a numeric string such as "1" also parses, here
		/// to Subscription.
		/// </summary>
		public enum WapitiProductType
		{
			Book,
			Subscription,
			Unknown
		}

		/// <summary>
		/// Parsed from subscription_type by name, case-insensitively;
		/// GetActivatableSubscriptionLicense in WapitiLicenseList compares against these members.
		/// </summary>
		public enum WapitiProductSubscriptionType
		{
			Picture,
			Avi,
			NotApplicable,
			Unknown
		}

		/// <summary>
		/// Not parsed by name: PictureLevel maps fixed lowercase strings onto these members.
		/// </summary>
		public enum WapitiProductPictureLevel 
		{
			NotApplicable,
			ToddlerYoung,
			ToddlerOld
		}

		public enum WapitiProductBookType
		{
			Picture,
			Avi,
			NotApplicable,
			Unknown
		}

		private string id;
		private string key;
		private string updateKey;
		private string abstractKey;
		/// <summary>
		/// Stays null when the version element is missing or rejected by Version.TryParse, which
		/// needs at least major.minor, e.g. "2.1" parses but "2" does not.
		/// </summary>
		private Version version;
		private readonly List<string> productGroupRefList = new List<string>();
		private readonly Dictionary<string, string> meta = new Dictionary<string, string>();
		private string[] keywords;
		private string[] languages;
		private PenguinLocale locale;

		/// <summary>
		/// The element indexer returns the first child element with that name, or null, so missing
		/// key, update-key or abstract-key elements leave those fields null.
		/// </summary>
		public static WapitiProduct ParseFromXmlNode(XmlNode node)
		{
			WapitiProduct product = new WapitiProduct();
			product.id = XmlUtil.GetStringAttribute(node, "id");

			product.key = node["key"]?.InnerText;
			product.updateKey = node["update-key"]?.InnerText;
			product.abstractKey = node["abstract-key"]?.InnerText;

			var versionString = node["version"]?.InnerText;
			if (versionString != null)
			{
				// On failure TryParse writes null into version, so a malformed string ends the
				// same as an absent one.
				Version.TryParse(versionString, out product.version);
			}

			XmlNode productGroupRefList = node["product-group-ref-list"];
			if (productGroupRefList != null)
			{
				foreach (XmlNode productGroupRefNode in productGroupRefList.ChildNodes)
				{
					// Whitespace, comments and other elements among the children are skipped.
					if (productGroupRefNode.LocalName != "product-group-ref") continue;

					var resourceUri = XmlUtil.GetStringAttribute(productGroupRefNode, "ref");
					if (resourceUri == null) continue;

					product.productGroupRefList.Add(resourceUri);
				}
			}

			XmlNode meta = node["meta"];
			if (meta != null)
			{
				foreach (XmlNode metaNode in meta.ChildNodes)
				{
					if (metaNode.LocalName != "meta-property") continue;

					var name = XmlUtil.GetStringAttribute(metaNode, "name");
					if (name == null) continue;

					// The first occurrence of a name wins; later duplicates are logged and
					// dropped.
					if (product.meta.ContainsKey(name))
					{
						PLog.Warning(TAG, $"Duplicate meta key '{name}'", "ParseFromXmlNode");
						continue;
					}

					product.meta.Add(name, metaNode.InnerText);
				}
			}

			// Keywords
			if (product.meta.ContainsKey(META_PROPERTY_KEYWORDS))
			{
				// Split on '|': "a|b|c" gives three entries, and an empty value gives one empty
				// string. Without the entry, keywords stays null.
				product.keywords = product
					.GetMetaProperty(META_PROPERTY_KEYWORDS)
				 	.Split('|');
			}

			if (product.meta.ContainsKey(META_PROPERTY_LANGUAGES))
			{
				product.languages = product
					.GetMetaProperty(META_PROPERTY_LANGUAGES)
					.Split('|');
			}

			// Runs even when there is no locale entry, in which case PenguinLocale.Parse receives
			// null.
			product.locale = PenguinLocale.Parse(product.GetMetaProperty(META_PROPERTY_LOCALE));

			return product;
		}
            
		/// <summary>
		/// True only when a minimum version is present, parses, and the running Application.version
		/// is lower. For example, minimum "3.2" against app "3.1.5" compares 3.1.5 &lt; 3.2, so an
		/// update is required. A missing or malformed minimum means none is required.
		/// </summary>
		public bool AppUpdateRequired
		{
			get
			{
				string minimumAppVersionString = GetMetaProperty(META_PROPERTY_MINIMUM_APP_VERSION);
				Version minimumAppVersion;
				return minimumAppVersionString != null && 
				       Version.TryParse(minimumAppVersionString, out minimumAppVersion) && 
				       Version.Parse(Application.version).CompareTo(minimumAppVersion) < 0;
			}
		}

		/// <summary>
		/// Null for a missing name, so callers can tell an absent entry from empty text.
		/// </summary>
		public string GetMetaProperty(string name)
		{
			if (!meta.ContainsKey(name)) return null;

			return meta[name];
		}

		public bool IsInProductGroup(string productGroupId)
		{
			return productGroupRefList.Contains(productGroupId);
		}

		public PenguinLocale Locale
		{
			get { return locale;  }
		}

        public int Index
        {
            get 
            {
				return Int32.Parse(GetMetaProperty(META_PROPERTY_INDEX));
            }
        }

		public string Id
		{
			get { return id; }
		}

		public string Key
		{
			get { return key; }
		}

		public string UpdateKey
		{
			get { return updateKey; }
		}

		public string AbstractKey
		{
			get { return abstractKey; }
		}

		public string Zizo
		{
			get { return GetMetaProperty(META_PROPERTY_ZIZO); }
		}

		/// <summary>
		/// Builds a new list on each read, so callers cannot change the stored array through it.
		/// </summary>
		public List<string> Keywords
		{
			get { return new List<string>(keywords); }
		}

		public Version Version
		{
			get { return version; }
		}

		/// <summary>
		/// Unlike Keywords, returns the stored array itself, and is null when the languages entry
		/// is absent.
		/// </summary>
		public string[] Languages
		{
			get { return languages; }
		}

		public WapitiProductType ProductType
		{
			get
			{
				// A missing entry makes GetMetaProperty return null, which TryParse rejects, so it
				// also yields Unknown.
				if (!Enum.TryParse(GetMetaProperty(META_PROPERTY_PRODUCT_TYPE), true, out WapitiProductType productType)) 
				{
					return WapitiProductType.Unknown;
				}
				return productType;
			}
		}

		public WapitiProductBookType BookType
		{
			get 
			{
				// Applies only to books; any other product type, including Unknown, returns
				// NotApplicable without reading book_type.
				if (ProductType != WapitiProductType.Book)
				{
					return WapitiProductBookType.NotApplicable;
				}

				string bookTypeString = GetMetaProperty(META_PROPERTY_BOOK_TYPE);

				WapitiProductBookType bookType;
				if (!Enum.TryParse(GetMetaProperty(META_PROPERTY_BOOK_TYPE), true, out bookType))
				{
					PLog.Error(TAG, $"Failed to parse '{bookTypeString}' to bool.", "BookType");
					return WapitiProductBookType.Unknown;
				}
				return bookType;
			}
		}

		public WapitiProductSubscriptionType SubscriptionType
		{
			get 
			{
				// Non-subscription products return NotApplicable here, so they never match Picture
				// or Avi in the subscription lookups of WapitiLicenseList.
				if (ProductType != WapitiProductType.Subscription)
				{
					return WapitiProductSubscriptionType.NotApplicable;
				}

				string subscriptionTypeString = GetMetaProperty(META_PROPERTY_SUBSCRIPTION_TYPE);

				WapitiProductSubscriptionType subscriptionType;
				if (!Enum.TryParse(
					GetMetaProperty(META_PROPERTY_SUBSCRIPTION_TYPE),
					true,
					out subscriptionType)
				)
				{
					PLog.Error(TAG, $"Failed to parse '{subscriptionTypeString}' to bool.", "SubscriptionType");
					return WapitiProductSubscriptionType.Unknown;
				}
				return subscriptionType;
			}
		}

		public WapitiProductPictureLevel PictureLevel
		{
			get 
			{
				// Exact, case-sensitive match; any other value or a missing entry gives
				// NotApplicable.
				switch (GetMetaProperty(META_PROPERTY_PICTURE_LEVEL))
				{
					case "toddler_old":
						return WapitiProductPictureLevel.ToddlerOld;
					case "toddler_young":
						return WapitiProductPictureLevel.ToddlerYoung;
						default:
							return WapitiProductPictureLevel.NotApplicable;
				}
			}
		}

		/// <summary>
		/// Reads avi_level_new only. "start" becomes "S3", other values including the empty string
		/// pass through unchanged, and a missing entry stays null.
		/// </summary>
		public string AviLevel
		{
			get 
			{
				string level = GetMetaProperty(META_PROPERTY_AVI_LEVEL);
				if (!string.IsNullOrEmpty(level))
				{
					if (level.Equals("start"))
					{
						level = "S3";
					}
				}
				return level;
			}
		}
	}
}
