/*
 * Holds one locale's localised strings and builds them from JSON through Parse, where each key
 * becomes a LanguageKeyValue of one or more string variants. LanguageManager merges parsed
 * languages of the same locale through Merge, following a MergeEnum rule. GetLocalisedString finds
 * the key, picks one variant at random and turns backslash escape text into real characters.
 */
using JalvaNor.Platypus.Util;

using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Platypus.Localisation
{
	public class Language
	{
		Locale locale;
		List<LanguageKeyValue> keyValues = new List<LanguageKeyValue>();

		/// <summary>
		/// Rule for a key present in both languages: Keep leaves it, Override replaces its variants
		/// and Merge appends them, while Clear empties this language first. NONE falls to the error
		/// branch.
		/// </summary>
		public enum MergeEnum
		{
			NONE = -1,
			Keep,
			Override,
			Merge,
			Clear
		}

		public Language(Locale locale)
		{
			this.locale = locale;
		}
		
		/// <summary>
		/// Checks if the locale contains the given key.
		/// </summary>
		/// <returns><c>true</c>, if has localised string was counted, <c>false</c> otherwise.</returns>
		/// <param name="key">Key.</param>
		public bool HasLocalisedString(string key)
		{
			return CountLocalisedString(key) > 0;
		}

		/// <summary>
		/// Counts the amount of localised strings with the given key.
		/// </summary>
		/// <returns>The localised string count.</returns>
		/// <param name="key">Key.</param>
		public int CountLocalisedString(string key)
		{
			// Exact-key linear search; an unknown key counts 0.
			var foundKeyValue = keyValues.Find((value) => { return value.Key.Equals(key); });
			if (foundKeyValue != null)
			{
				return foundKeyValue.Values.Count;
			}

			return 0;
		}
		
		/// <summary>
		/// Gets the localised string with the given key.
		/// </summary>
		/// <returns>The localised string.</returns>
		/// <param name="key">Key.</param>
		public string GetLocalisedString(string key, params string[] args)
		{
			// The key is the fallback text, and it still passes through escape replacement.
			string locString = key;

			var foundKeyValue = keyValues.Find((value) => { return value.Key.Equals(key); });
			if (foundKeyValue != null)
			{
				// Integer Random.Range excludes the maximum, so with 3 variants the index is 0, 1
				// or 2 and repeated calls can differ.
				locString = foundKeyValue.Values[UnityEngine.Random.Range(0, foundKeyValue.Values.Count)];
			}

			return ReplaceSpecialCharacters(locString);
		}

		/// <summary>
		/// Turns two-character escape text into the character it names, e.g. a backslash followed
		/// by n becomes a newline.
		/// </summary>
		string ReplaceSpecialCharacters(string s)
        {
            var specialCharacters = new Dictionary<string, string>
            {
                {@"\\", "\\"},
                {@"\b", "\b"},
                {@"\f", "\f"},
                {@"\n", "\n"},
                {@"\r", "\r"},
                {@"\t", "\t"},
                {@"\v", "\v"},
                {@"\'", "'"},
                {"\\\"", "\""}
            };

            foreach (var character in specialCharacters)
            {
                s = s.Replace(character.Key, character.Value);
            }

            return s;
		}

		public bool Merge(Language language, Language.MergeEnum mergeEnum = MergeEnum.Override)
		{
			if(locale.Equals(language.Locale))
			{
				if(mergeEnum == MergeEnum.Clear)
				{
					// After clearing, every incoming key takes the add branch.
					keyValues.Clear();
				}

				foreach(LanguageKeyValue lkv in language.KeyValues)
				{
					var foundKeyValue = keyValues.Find((value) => { return value.Key.Equals(lkv.Key); });
					if(foundKeyValue != null)
					{
						switch(mergeEnum)
						{
							case MergeEnum.Keep:
							break;
							case MergeEnum.Clear:
							break;
							case MergeEnum.Override:
							foundKeyValue.Replace(lkv.Values);
							break;
							case MergeEnum.Merge:
							foundKeyValue.Append(lkv.Values);
							break;
							// Only reached when the key already exists, so with NONE the existing
							// keys stay unchanged while new keys are still added.
							default:
							Debug.LogError("Invalid merge enum chosen, please change it in the language manager settings.");
							break;	
						}
					}
					else
					{
						// The incoming LanguageKeyValue object itself is added, so both languages
						// share that entry.
						keyValues.Add(lkv);
					}
				}

				return true;
			}

			Debug.LogError("Trying to merge '" + language.Locale + "' to '" + locale + "'.");
			return false;
		}

		public Locale Locale { get { return locale; } }
		public List<LanguageKeyValue> KeyValues { get { return keyValues; } }
		
		public static Language Parse(TextAsset textAsset) {
			return Parse(textAsset.text);
		}
		
		public static Language Parse(string text) {

			JSONObject json = new JSONObject(text, -2, false, false);

			string languageString = json.GetField("locale").str.ToLower();//convert eg. EN-EN to en-en
			Language language = new Language(new Locale(languageString));

			// Each key under localisation becomes one entry: an array gives one variant per item,
			// and anything else gives a single variant. E.g. third: [a, b] gives two variants.
			foreach (string key in json.GetField("localisation").keys) {
				if (json.GetField("localisation").GetField(key).IsArray) {
					//arrays get added as local string arrays
					var list = new List<string>();
					foreach(JSONObject jsonValue in json.GetField("localisation").GetField(key).list) {
						list.Add(jsonValue.str);
					}
					language.KeyValues.Add(new LanguageKeyValue(key, list.ToArray()));
				} else {
					language.KeyValues.Add(new LanguageKeyValue(key, json.GetField("localisation").GetField(key).str));
				}
			}

			return language;
		}
	}


	/// <summary>
	/// A key with its ordered variants; Replace swaps in a fresh list, while Append adds to the
	/// existing one.
	/// </summary>
	public class LanguageKeyValue
	{
		string key = "";
		List<string> values = new List<string>();

		public LanguageKeyValue(string key, string value)
		{
			this.key = key;
			values.Add(value);
		}

		public LanguageKeyValue(string key, IEnumerable<string> values)
		{
			this.key = key;
			this.values.AddRange(values);
		}

		public void Append(string value)
		{
			this.values.Add(value);
		}

		public void Append(IEnumerable<string> values)
		{
			this.values.AddRange(values);
		}

		public void Replace(string value)
		{
			this.values = new List<string>() { value };
		}

		public void Replace(IEnumerable<string> values)
		{
			this.values = new List<string>(values);
		}

		public string Key { get { return key; } }
		public List<string> Values { get { return values; } }
	}
}
