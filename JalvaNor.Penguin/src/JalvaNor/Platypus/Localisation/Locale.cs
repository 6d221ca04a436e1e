/*
 * Holds a locale as a language plus an optional country, built from another locale, a pair of
 * strings, or text such as "en_US", and ordered by language and then by country.
 */
using System;
using UnityEngine;

namespace JalvaNor.Platypus.Localisation
{
	[Serializable]
	public class Locale : IComparable
	{
		[SerializeField]
		private string language = "";

		[SerializeField]
		private string country = "";


		public Locale(Locale locale)
		{
			if (locale != null) {
				language = locale.Language;
				country = locale.Country;
			}
		}

		/// <summary>
		/// Splits on '_', so "en_US" gives language "en" and country "US", and "en" leaves the
		/// country empty; any parts after the second are ignored. A null or empty string logs an
		/// error and leaves both fields empty.
		/// </summary>
		public Locale(string locale)
		{
			if (!string.IsNullOrEmpty (locale)) {
				string[] localeParts = locale.Split ('_');

				if (localeParts.Length >= 1) {
					language = localeParts [0];
				}

				if (localeParts.Length >= 2) {
					country = localeParts [1];
				}
			} else {
				Debug.LogError ("Trying to create a new locale with an empty string");
			}
		}

		public Locale(string language, string country)
		{
			this.language = language;
			this.country = country;
		}


		public string Language
		{
			get
			{
				return language;
			}
		}

		public string Country
		{
			get
			{
				return country;
			}
		}

		public override string ToString()
		{
			if (!string.IsNullOrEmpty (language) && !string.IsNullOrEmpty (country)) {
				return language + "_" + country;
			} else if (!string.IsNullOrEmpty (language)) {
				return language;
			} else {
				return "";
			}
		}

		/// <summary>
		/// A null or non-Locale argument returns 1, which places this locale after it.
		/// </summary>
		public int CompareTo (object obj)
		{
			Locale otherLocale = obj as Locale;

			if (otherLocale == null) {
				return 1;
			}

			var languageCompare = this.Language.CompareTo (otherLocale.Language);
			if (languageCompare != 0)
				return languageCompare;

			return Country.CompareTo (otherLocale.country);
		}


		/// <summary>
		/// Equality compares the ToString forms, so a country without a language is ignored and
		/// such a locale equals the empty locale.
		/// </summary>
		public override bool Equals(object obj)
		{
			return this.GetType () == obj.GetType () && this.ToString ().Equals (((Locale)obj).ToString ());
		}

		public override int GetHashCode()
		{
			return language.GetHashCode () ^ country.GetHashCode ();
		}
	}
}
