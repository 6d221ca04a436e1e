/*
 * Reads an access token from XML, either from a whole document through ParseFromXml or from a
 * single node. It keeps id, key, type, code, the license groups the token refers to, and two
 * name/value maps for meta and constraints. IsValid checks date constraints against the local
 * clock on every call. WapitiLicenseList combines it with IsInLicenseGroup to choose a token for
 * each license.
 */
using System;
using System.Xml;
using JalvaNor.Penguin.Source.Util;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Model.Wapiti
{
	public class WapitiToken
	{
		private const string TAG = "WapitiToken";

		public const string META_ORGANISATION_TYPE = "organisation_type";
		public const string META_ORGANISATION_ID = "organisation_id";

		public const string META_MEMBERSHIPS = "memberships";
		public const string META_PERIOD = "period";

		/// <summary>
		/// Constraint names; IsValid reads valid_from, valid_until and license_valid_until.
		/// </summary>
		public const string CONSTRAINT_VALID_FROM = "valid_from";
		public const string CONSTRAINT_VALID_UNTIL = "valid_until";
		public const string CONSTRAINT_VALID_FOR = "valid_for";
		public const string CONSTRAINT_LICENSE_VALID_UNTIL = "license_valid_until";
		public const string CONSTRAINT_MAX_ACTIVATIONS = "max_activations";
		public const string CONSTRAINT_MAX_USERS = "max_users";
		public const string CONSTRAINT_MAX_STRICT = "max_strict";
		public const string CONSTRAINT_REMAINING_ACTIVATIONS = "remaining_activations";

		public const string TYPE_SERIAL = "serial";
		public const string TYPE_SELMEREX2 = "selmerex2";
		public const string TYPE_QR = "qr";
		public const string TYPE_SCL010 = "scl010";

		public const string TYPE_RFID = "rfid";

		public const string ORGANISATION_TYPE_SCHOOL = "school";
		public const string ORGANISATION_TYPE_LIBRARY = "library";

		private string id;
		private string key;
		private string type;
		private readonly List<string> licenseGroupRefList = new List<string>();
		private string code;
		private readonly Dictionary<string, string> meta = new Dictionary<string, string>();
		private readonly Dictionary<string, string> constraints = new Dictionary<string, string>();

		/// <summary>
		/// Throws when the document holds no token element at any depth. Otherwise the first token
		/// in document order is parsed; the prefix bound to the root's namespace lets the XPath
		/// match namespaced elements.
		/// </summary>
		public static WapitiToken ParseFromXml(string xml)
		{
			var xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xml);
			var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
			nsmgr.AddNamespace("x", xmlDoc.DocumentElement.NamespaceURI);
			XmlNode node = xmlDoc.DocumentElement?.SelectSingleNode("//x:token", nsmgr);
			if (node == null)
			{
				throw new Exception("No token node found.");
			}
			return ParseFromXmlNode(node);
		}

		public static WapitiToken ParseFromXmlNode(XmlNode node)
		{
			// Null is rejected up front with an exception, whereas WapitiUser returns null for a
			// missing node.
			if (node == null)
			{
				throw new ArgumentNullException();
			}

			var token = new WapitiToken();
			token.id = XmlUtil.GetStringAttribute(node, "id");
			token.key = node["key"]?.InnerText;
			token.type = node["type"]?.InnerText;
			token.code = node["code"]?.InnerText;

			XmlNode licenseGroupRefList = node["license-group-ref-list"];
			if (licenseGroupRefList != null)
			{
				foreach (XmlNode childNode in licenseGroupRefList.ChildNodes)
				{
					if (childNode.LocalName != "license-group-ref") continue;

					var resourceUri = XmlUtil.GetStringAttribute(childNode, "ref");
					if (resourceUri == null) continue;

					token.licenseGroupRefList.Add(resourceUri);
				}
			}

			XmlNode meta = node["meta"];
			if (meta != null)
			{
				foreach (XmlNode metaNode in meta.ChildNodes)
				{
					// Only meta-property children count; LocalName ignores any namespace prefix.
					if (metaNode.LocalName != "meta-property") continue;

					var name = XmlUtil.GetStringAttribute(metaNode, "name");
					var value = metaNode.InnerText;
					if (name == null) continue;

					if (token.meta.ContainsKey(name))
					{
						PLog.Warning(TAG, $"Duplicate meta key '{name}'", "ParseFromXmlNode");
						continue;
					}

					token.meta.Add(name, value);
				}
			}
			
			XmlNode constraints = node["constraints"];
			if (constraints != null)
			{
				foreach (XmlNode constraintsNode in constraints.ChildNodes)
				{
					if (constraintsNode.LocalName != "constraints-property") continue;

					string name = XmlUtil.GetStringAttribute(constraintsNode, "name");
					string content = constraintsNode.InnerText;
					if (name == null) continue;

					// The first constraint of a name wins; duplicates are logged and dropped.
					if (token.constraints.ContainsKey(name))
					{
						PLog.Warning(TAG, $"Duplicate constraint key '{name}'", "ParseFromXmlNode");
						continue;
					}

					token.constraints.Add(name, content);
				}
			}
			return token;
		}

		/// <summary>
		/// Each bound is optional: an absent valid_from or valid_until places no limit, but one
		/// that is present and fails to parse makes the token invalid. For example, valid_from
		/// yesterday and valid_until tomorrow passes, while valid_until yesterday fails. Times
		/// compare against DateTime.Now.
		/// </summary>
		public bool IsValid()
		{
			string validFrom = GetConstraintProperty(CONSTRAINT_VALID_FROM);
			string validUntil = GetConstraintProperty(CONSTRAINT_VALID_UNTIL);
			
			if (validFrom != null)
			{
				if (!ParseUtil.ParseDate(validFrom, out DateTime validFromDate))
				{
					PLog.Error(TAG, $"Failed to parse '{validFrom}' to DateTime.", "IsValid");
					return false;
				}
				if (validFromDate > DateTime.Now)
				{
					return false;
				}
			}

			if (validUntil != null)
			{
				if (!ParseUtil.ParseDate(validUntil, out DateTime validUntilDate))
				{
					PLog.Error(TAG, $"Failed to parse '{validUntil}' to DateTime.", "IsValid");
					return false;
				}
				if (validUntilDate < DateTime.Now)
				{
					return false;
				}
			}

			// Unlike the two checks above, an unparseable license_valid_until does not fail
			// validation, because LicenseValidUntil maps it to DateTime.MaxValue.
			if (LicenseValidUntil < DateTime.Now)
			{
				return false;
			}
			return true;
		}

		public string GetMetaProperty(string name)
		{
			if (meta.ContainsKey(name))
			{
				return meta[name];
			}
			return null;
		}

		public string GetConstraintProperty(string name)
		{
			if (constraints.ContainsKey(name))
			{
				return constraints[name];
			}
			return null;
		}

		public bool IsInLicenseGroup(string licenseGroupId)
		{
			return licenseGroupRefList.Contains(licenseGroupId);
		}

		/// <summary>
		/// True as soon as any given id is among this token's groups; an empty sequence gives
		/// false. WapitiLicenseList passes a license's group list here.
		/// </summary>
		public bool IsInLicenseGroup(IEnumerable<string> licenseGroupIdList)
		{
			foreach (string licenseGroupId in licenseGroupIdList)
			{
				if (IsInLicenseGroup(licenseGroupId))
				{
					return true;
				}
			}
			return false;
		}
			
		public string Id
		{
			get { return id; }
		}

		public string Key
		{
			get { return key; }
		}

		public string Type
		{
			get { return type; }
		}

		public string Code
		{
			get { return code; }
		}

		/// <summary>
		/// Returns the live list, not a copy.
		/// </summary>
		public List<string> LicenseGroupRefList
		{
			get { return licenseGroupRefList; }
		}

		/// <summary>
		/// Missing or unparseable text gives DateTime.MaxValue, meaning no limit, so IsValid can
		/// only fail on a date that parsed and lies in the past.
		/// </summary>
		public DateTime LicenseValidUntil
		{
			get
			{
				string licenseValidUntil = GetConstraintProperty(CONSTRAINT_LICENSE_VALID_UNTIL);
				if (licenseValidUntil == null)
				{
					return DateTime.MaxValue;
				}
				
				if (!ParseUtil.ParseDate(licenseValidUntil, out DateTime licenseValidUntilDate))
				{
					PLog.Error(TAG, $"Failed to parse '{licenseValidUntil}' to DateTime.", "LicenseValidUntil");
					return DateTime.MaxValue;
				}
				return licenseValidUntilDate;
			}
		}
	}
}
