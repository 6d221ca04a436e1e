/*
 * Extension helpers that read an XML node's attribute through an "@name" XPath and return a
 * default when the attribute is missing or does not parse. Further helpers build a text element
 * and serialize a document to a string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

namespace JalvaNor.Penguin.Source.Util
{
	public static class XmlUtil
	{
		public static bool GetBoolAttribute(this XmlNode node, string attributeName, bool defaultValue = false)
		{
			var xmlNode = node.SelectSingleNode("@" + attributeName);
			// bool.TryParse accepts "true" or "false" in any case, while "1" or "yes" give the
			// default.
			if (!bool.TryParse(xmlNode?.Value, out var value))
				return defaultValue;
			
			return value;
		}

		
		public static float GetFloatAttribute(this XmlNode node, string attributeName, float defaultValue)
		{
			var xmlNode = node.SelectSingleNode("@" + attributeName);
			// AllowThousands with the invariant culture lets "1,234.5" read as 1234.5.
			if (!float.TryParse(xmlNode?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
				return defaultValue;
			
			return value;
		}

		public static int GetIntAttribute(this XmlNode node, string attributeName, int defaultValue)
		{
			var xmlNode = node.SelectSingleNode("@" + attributeName);
			if (!int.TryParse(xmlNode?.Value, out var value))
				return defaultValue;
			
			return value;
		}
		
		public static string GetStringAttribute(this XmlNode node, string attributeName, string defaultValue = null)
		{
			var xmlNode = node.SelectSingleNode("@" + attributeName);
			// An attribute that is present but empty returns the empty string, not the default.
			return xmlNode?.Value ?? defaultValue;
		}

		public static T GetAttributeValue<T>(this XmlNode node, string attributeName, T defaultValue)
		{
			try
			{
				// Only NotSupportedException turns into the default, and any other exception from
				// the converter reaches the caller.
				return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(node.SelectSingleNode("@" + attributeName)?.Value);
			}
			catch (NotSupportedException e)
			{
				return defaultValue;
			}
		}

		public static XmlElement CreateElement(XmlDocument xmlDoc, string name, string innerText)
		{
			var value = xmlDoc.CreateElement(name);
			// Null text gives an element with empty content.
			value.InnerText = innerText ?? "";
			return value;
		}
		
		public static string XmlDocumentToString(XmlDocument xmlDoc)
		{
			using (var stringWriter = new StringWriter()) {
				using (var xmlTextWriter = XmlWriter.Create(stringWriter)) {
					xmlDoc.WriteTo(xmlTextWriter);
					xmlTextWriter.Flush();
					// Read inside the writer's using block after Flush, so all buffered output has
					// reached the StringWriter.
					return stringWriter.GetStringBuilder().ToString();
				}
			}
		}
	}
}
