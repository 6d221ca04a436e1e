/*
 * Parses locale strings such as "en-US" or "nl_NL" into a lower-case language and country, and
 * formats them back as "en_us" for internal use or "en-US" for display; equality compares the
 * internal form.
 */
using System;
using System.Text.RegularExpressions;

using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Source.Model
{
    public class PenguinLocale
    {
        private const string TAG = "PenguinLocale";

        private string language;
        private string country;

        private PenguinLocale() { }

        public static PenguinLocale Parse(string locale)
        {
            // Null input returns null without logging, while a string that doesn't match is logged
            // before null is returned.
            if (locale == null) return null;

            // The pattern isn't anchored, so it takes the first match anywhere: "en-US.UTF-8"
            // gives language "en" and country "us", and "eng_GB" gives "eng" and "gb".
            Match match = Regex.Match(locale, @"([a-zA-Z]{2,3})(-|_)([a-zA-Z]{2})");

            if (match.Success == false)
            {
                PLog.Error(TAG, "'" + locale + "' is not a valid locale format", "Parse");
                return null;
            }

            return new PenguinLocale
                {
                    language = match.Groups[1].Value.ToLower(),
                    country = match.Groups[3].Value.ToLower()
                };
        }

        public override string ToString()
        {
            return language + "_" + country;
        }

        public string ToPresentableString()
        {
            return language + "-" + country.ToUpper();
        }

        public bool Equals(PenguinLocale obj)
        {
            return obj.ToString() == this.ToString();
        }

        public string Language { get { return this.language; } }
        public string Country { get { return this.country; } }
    }
}
