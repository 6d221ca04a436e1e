/*
 * Reads one product group from an XML node: id, key, four integer attributes for depth and counts,
 * and a name/value meta map. Title, image, type, index and color are derived from that map on each
 * read. The nested comparer orders groups by their meta index so lists of groups can be sorted.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Source.Util;

namespace JalvaNor.Penguin.Model.Wapiti
{
	public class WapitiProductGroup
	{
		public const string META_PROPERTY_TITLE = "title";
		public const string META_PROPERTY_COLOR = "color";
		public const string META_PROPERTY_IMAGE = "image";
        public const string META_PROPERTY_TYPE = "type";
		public const string META_PROPERTY_INDEX = "index";

		private string id;
		private int absoluteDepth;
		private int relativeDepth;
		private int groupCount;
		private int productCount;
		private string key;
		private readonly Dictionary<string, string> meta = new Dictionary<string, string>();


		public static WapitiProductGroup ParseFromXmlNode(XmlNode node)
		{
			WapitiProductGroup productGroup = new WapitiProductGroup();
			productGroup.id = XmlUtil.GetStringAttribute(node, "id");
			// -1 is the default passed to XmlUtil.GetIntAttribute for each of these four values,
			// so it can be told apart from a real zero.
			productGroup.absoluteDepth = XmlUtil.GetIntAttribute(node, "absolute-depth", -1);
			productGroup.relativeDepth = XmlUtil.GetIntAttribute(node, "relative-depth", -1);
			productGroup.groupCount = XmlUtil.GetIntAttribute(node, "group-count", -1);
			productGroup.productCount = XmlUtil.GetIntAttribute(node, "product-count", -1);
			// Null when no key child element exists.
			productGroup.key = node["key"]?.InnerText;

			XmlNode meta = node["meta"];
			if (meta != null)
			{
				foreach (XmlNode metaNode in meta.ChildNodes)
				{
					if (metaNode.LocalName != "meta-property") continue;

					string name = XmlUtil.GetStringAttribute(metaNode, "name");
					if (name == null) continue;

					// The first occurrence of a name wins; duplicates are logged and dropped.
					if (productGroup.meta.ContainsKey(name))
					{
						PLog.Warning("[WapitiProductGroup] Duplicate meta key '" + name + "'");
						continue;
					}

					productGroup.meta.Add(name, metaNode.InnerText);
				}
			}

			return productGroup;
		}

		public string GetMetaProperty(string name)
		{
			if (!meta.ContainsKey(name)) return null;

			return meta[name];
		}

		public string Id
		{
			get { return id; }
		}

		public int AbsoluteDepth
		{
			get { return absoluteDepth; }
		}

		public int RelativeDepth
		{
			get { return relativeDepth; }
		}

		public int GroupCount
		{
			get { return groupCount; }
		}

		public int ProductCount
		{
			get { return productCount; }
		}

		public string Key
		{
			get { return key; }
		}

		public string Title
		{
			get { return GetMetaProperty(META_PROPERTY_TITLE); }
		}

		public string ImagePath
		{
            get { return GetMetaProperty(META_PROPERTY_IMAGE);}
		}
        
        public string Type
        {
            get { return GetMetaProperty(META_PROPERTY_TYPE); }
        }

		/// <summary>
		/// A missing or non-numeric index logs an error and yields 0, since TryParse sets its out
		/// value to 0 on failure. Such groups sort before groups with positive indices.
		/// </summary>
		public int Index
		{
            get
            {
                int index = 0;
                if (!int.TryParse(GetMetaProperty(META_PROPERTY_INDEX), out index))
                {
                    PLog.Error("[WapitiProductGroup] Failed to parse '" + GetMetaProperty(META_PROPERTY_INDEX) + "' to integer");
                }

                return index;
            }
		}

		/// <summary>
		/// ColorUtility.TryParseHtmlString takes forms such as "#RRGGBB" or "#RRGGBBAA" and colour
		/// names like "red". Anything else, including a missing entry, gives magenta.
		/// </summary>
		public Color Color
		{
            get
            {
                Color groupColor;
                if (!ColorUtility.TryParseHtmlString(GetMetaProperty(META_PROPERTY_COLOR), out groupColor))
                {
                    return Color.magenta;
                }

                return groupColor;
            }
		}

		/// <summary>
		/// Each comparison reparses both indices through Index, so a group without a valid index
		/// logs an error every time it is compared. Neither argument may be null.
		/// </summary>
		public class WapitiProductGroupComparer : IComparer<WapitiProductGroup>  
		{
			public int Compare(WapitiProductGroup x, WapitiProductGroup y)  
			{  
				return x.Index.CompareTo(y.Index);  
			}  
		}
	}
}
