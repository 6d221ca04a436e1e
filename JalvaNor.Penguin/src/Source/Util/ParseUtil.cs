/*
 * Parses strings into numbers, booleans and dates. The number and bool helpers return false and
 * set the given default when parsing fails, so the out value is usable either way.
 */
using System;
using System.Globalization;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Source.Util
{
	public static class ParseUtil
	{
		private const string SIMPLE_DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

		public static bool ParseFloat(this string s, float defaultValue, out float val)
		{
			if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
				return true;

			val = defaultValue;
			return false;
		}

		public static bool ParseInt(this string s, int defaultValue, out int val)
		{
			// NumberStyles.Float lets "1e3" parse to 1000 and "2.0" to 2, while "2.5" fails and
			// yields the default.
			if(int.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
				return true;

			val = defaultValue;
			return false;
		}

		public static bool ParseDate(string s, out DateTime val)
		{
			// Tries a general parse in the current culture first. If that fails, it logs an error
			// and tries the fixed invariant "yyyy-MM-dd HH:mm:ss" format.
			if (ParseUtcStringToDateTime(s, out val))
				return true;
			
			PLog.Error("[ParseUtil] ParseDate - Failed to parse '" + s + "' as UTC date, will try to parse as simple date.");
			return ParseSimpleDateTime(s, out val);
		}

		private static bool ParseSimpleDateTime(string s, out DateTime val)
		{
			return DateTime.TryParseExact(s, SIMPLE_DATETIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out val);
		}

		private static bool ParseUtcStringToDateTime(string dateTimeString, out DateTime output)
		{
			// Uses the current culture's date formats with no DateTimeStyles.
			return DateTime.TryParse(dateTimeString, out output);
		}

		public static bool ParseBool(this string s, bool defaultValue, out bool val)
		{
			if (s == null)
			{
				val = defaultValue;
				return false;
			}
			
			// Case-insensitive through lowercasing. Any other text, including empty, gives the
			// default and false.
			if (s.ToLower() == "true")
			{
				val = true;
				return true;
			}

			if (s.ToLower() == "false")
			{
				val = false;
				return true;
			}

			val = defaultValue;
			return false;
		}
	}
}
