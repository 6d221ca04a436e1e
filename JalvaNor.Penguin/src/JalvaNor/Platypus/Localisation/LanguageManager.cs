using JalvaNor.Platypus.Util;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Platypus.Localisation
{
	public class LanguageManager 
	{

		public delegate void ChangedLocalisation();
		/// <summary>
		/// Labels refresh in OnChangedLocalisation; OnPostChangedLocalisation runs after all of
		/// them.
		/// </summary>
		public static event ChangedLocalisation OnChangedLocalisation;
		public static event ChangedLocalisation OnPostChangedLocalisation;

        public static Locale GetDeviceLocale()
        {
            // Despite its name, this returns the default locale and never reads the device.
            return new Locale(DefaultLocale != null ? DefaultLocale.ToString() : LanguageManagerSettings.DefaultLocale.ToString());
        }

		#region Variables

        static LanguageManager instance = null;
        public static LanguageManager Instance {
			get {
				if (instance == null) {
					instance = new LanguageManager();
					// These fields are set before CurrentLocale, whose setter calls Instance
					// again.
					instance.defaultLocale = new Locale(LanguageManagerSettings.DefaultLocale);
					instance.defaultMergeEnum = LanguageManagerSettings.DefaultMergeEnum;
					// Setting CurrentLocale saves it to PlayerPrefs and raises the change event
					// during the first access.
					if (LanguageManagerSettings.AlwaysUseDeviceLocale) {
                        CurrentLocale = new Locale(GetDeviceLocale());
                    } else {
						CurrentLocale = SavedLocale;
                    }
                    Debug.Log("Device locale : " + GetDeviceLocale() + "\nDefault locale : " + DefaultLocale + "\nCurrent locale : " + CurrentLocale);
					// Each included file merges into any language already loaded for the same
					// locale, using the default merge mode.
					foreach (TextAsset locale in LanguageManagerSettings.IncludedLocaleTextAssets) {
						instance.LoadLanguage(locale, instance.defaultMergeEnum);
					}
				}

				return instance;
			}
		}

		Locale defaultLocale = null;
		Locale currentLocale = null;
		List<Locale> localePriorityList = new List<Locale>();

		Language.MergeEnum defaultMergeEnum = Language.MergeEnum.NONE;

		List<Language> languages = new List<Language>();

        static bool initialized = false;

        public static readonly string PREFS_SAVED_LOCALE = "localisation_saved_locale";

        static bool debug = false;

        #endregion



        private LanguageManager()
		{
		}

        public bool Initialize()
        {
            if (!initialized)
            {
                // This only sets a flag; no loading happens here.
                initialized = true;
            }

            return initialized;
        }

        /// <summary>
        /// Whether the LanguageManager instance exists or not.
        /// </summary>
        /// <value><c>true</c> if exists; otherwise, <c>false</c>.</value>
        public static bool Exists
        {
            get
            {
                return instance != null;
            }
        }

        /// <summary>
        /// Whether the LanguageManager exists and is initialized
        /// </summary>
        /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
        public static bool Initialized
        {
            get
            {
                return Exists && initialized;
            }
        }

		///<summary>
		/// Debug toggle for prototyping:
		/// when true the localisation returns the key instead of the localised string
		///</summary>
		public static bool DEBUG
        {
			get {
				return debug;
			}
			set {
				debug = value;
                // Changing the flag refreshes every subscribed label right away.
                Instance.LocalisationChanged();
			}
		}

		/// <summary>
		/// Loads the language from text asset in json format.
		/// example {"name" : "English", "locale" : "en-us", "localisation": {"first": "some string","second": "some string", "third" : ["some string", "some other string"]} }
		/// </summary>
		/// <param name="textAsset">Text asset.</param>
		public void LoadLanguage(TextAsset textAsset, Language.MergeEnum mergeEnum)
		{
			LoadLanguage(textAsset.text, mergeEnum);
		}

		/// <summary>
		/// Loads the language from JSON string.
		/// example {"name" : "English", "locale" : "en-us", "localisation": {"first": "some string","second": "some string", "third" : ["some string", "some other string"]} }
		/// </summary>
		/// <param name="text">Text.</param>
		public void LoadLanguage(string text, Language.MergeEnum mergeEnum)
		{
			LoadLanguage(Language.Parse(text), mergeEnum);
		}

		/// <summary>
		/// Loads a language instance into the language list to get its keys.
		/// </summary>
		/// <param name="language">Language.</param>
		public void LoadLanguage(Language language, Language.MergeEnum mergeEnum)
		{	
			// Only one Language is kept per locale; later loads merge into it.
			var foundLanguage = languages.Find((value) => { return value.Locale.Equals(language.Locale); });
			if(foundLanguage != null)
			{
				foundLanguage.Merge(language, mergeEnum);
			}
			else
			{
				languages.Add(language);
			}

            // Every load raises a change, so loading several files refreshes labels once per file.
            Instance.LocalisationChanged();
		}

		/// <summary>
		/// Removes the language with the given locale.
		/// </summary>
		/// <param name="locale">Locale.</param>
		public void RemoveLanguage(string locale)
		{
			RemoveLanguage(new Locale(locale));
		}

		/// <summary>
		/// Removes the language with the given locale.
		/// </summary>
		/// <param name="locale">Locale.</param>
		public void RemoveLanguage(Locale locale)
		{
			// The locale is compared with Equals, so it must match exactly.
			languages.RemoveAll((value) => { return value.Locale.Equals(locale); });

            Instance.LocalisationChanged();
		}

		/// <summary>
		/// Removes all languages.
		/// </summary>
		public void RemoveAllLanguages()
		{
			languages.Clear();

            Instance.LocalisationChanged();
		}

		/// <summary>
		/// Gets the localised string with the given key and optional locales.
		/// The given locales are more important.
		/// </summary>
		/// <returns>The localised string.</returns>
		/// <param name="key">Key.</param>
		/// <param name="locales">Locales.</param>
		public string GetLocalisedString(string key, params Locale[] locales)
		{
			if(DEBUG)
				return key;

			// Search order: given locales, then the priority list, then current, then default.
			List<Locale> localesInSearchOrder = new List<Locale>(locales);
            localesInSearchOrder.AddRange(Instance.localePriorityList);
            localesInSearchOrder.Add(CurrentLocale);
            localesInSearchOrder.Add(DefaultLocale);
			
			foreach(Locale locale in localesInSearchOrder)
			{
				Language language = languages.Find((value) => { return value.Locale.Equals(locale); });
				if (language == null)
				{
					// Falls back to the bare language code, so en-gb can find an en language.
					language = languages.Find((value) => { return value.Locale.Equals(new Locale(locale.Language)); });
				}
				if (language != null && language.HasLocalisedString(key))
				{
					return language.GetLocalisedString(key);
				}
			}

			// When nothing matches, the key itself is shown.
			return key;
		}

		/// <summary>
		/// Checks if there exists a localised string with the given key and locale.
		/// </summary>
		/// <returns><c>true</c>, if has localised string was counted, <c>false</c> otherwise.</returns>
		/// <param name="key">Key.</param>
		/// <param name="locale">Locale.</param>
		public bool HasLocalisedString(string key, Locale locale = null)
		{
			if (locale == null)
			{
				locale = CurrentLocale;
			}

			// Unlike GetLocalisedString, there is no fallback to the bare language code or to
			// other locales.
			Language language = languages.Find((value) => { return value.Locale.Equals(locale); });
			return language != null && language.HasLocalisedString(key);
		}

		/// <summary>
		/// Counts the amount of localised strings with the given key and locale.
		/// </summary>
		/// <returns>The localised string count.</returns>
		/// <param name="key">Key.</param>
		/// <param name="locale">Locale.</param>
		public int CountLocalisedString(string key, Locale locale)
		{
			Language language = languages.Find((value) => { return value.Locale.Equals(locale); });
			if (language != null)
			{
				return language.CountLocalisedString(key);
			}

			return 0;
		}

        void LocalisationChanged()
		{
			// Copying the event into a local is not needed here, since listeners run on the same
			// thread.
			if (OnChangedLocalisation != null)
			{
				OnChangedLocalisation();
			}

			if (OnPostChangedLocalisation != null)
			{
				OnPostChangedLocalisation();
			}
		}

		/// <summary>
		/// Gets the default locale.
		/// </summary>
		/// <value>The default locale.</value>
		public static Locale DefaultLocale { get { return Instance.defaultLocale; } }

		/// <summary>
		/// Gets the current locale or sets the current locale and saves it.
		/// </summary>
		/// <value>The current locale.</value>
		public static Locale CurrentLocale
		{
			get { return Instance.currentLocale;}
			set
			{
				Instance.currentLocale = value;
				// Every assignment is saved, including the one made when the manager is first
				// created.
				PlayerPrefs.SetString(PREFS_SAVED_LOCALE, value.ToString());
				Instance.LocalisationChanged ();
			}
		}

		/// <summary>
		/// Get the last saved locale that was used in the game
		/// </summary>
		public static Locale SavedLocale {
			get {
                // When nothing has been saved, this falls back to the default locale.
                return new Locale(PlayerPrefs.GetString(PREFS_SAVED_LOCALE, DefaultLocale != null ? DefaultLocale.ToString() : LanguageManagerSettings.DefaultLocale.ToString()));
			}
		}

		/// <summary>
		/// A list of locales with priority. The most priority is at index 0 and the rest is after. Localisations found in this list are first thing that are used.
		/// </summary>
		/// <value>List of locales with priority list.</value>
		public static List<Locale> LocalePriorityList 
		{ 
			get { return Instance.localePriorityList; }
			set 
			{ 
				// The list is stored as given, so later edits to it take effect without raising a
				// change.
				Instance.localePriorityList = value; 
				Instance.LocalisationChanged(); 
			}
		}

		/// <summary>
		/// Gets a list of all locales.
		/// </summary>
		/// <value>The locales.</value>
		public static List<Locale> Locales
		{
			get
			{
				// Returns a new list in load order, so changing it does not change the manager.
				List<Locale> locales = new List<Locale>();
                foreach (Language language in Instance.languages)
                {
                    locales.Add(language.Locale);
                }
                
				return locales;
			}
		}

		public static List<string> Keys
		{
			get
			{
				List<string> keys = new List<string>();
				// Uses the field and not Instance, so this throws if the manager was never
				// created.
				foreach(Language language in instance.languages)
				{
					foreach(LanguageKeyValue lkv in language.KeyValues)
					{
						// Keys are gathered across all languages with no duplicates, in order of
						// first appearance.
						if(!keys.Contains(lkv.Key))
						{
							keys.Add(lkv.Key);
						}
					}
				}

				return keys;
			}
		}

		/// <summary>
		/// Changing the mode affects only later loads, not files already loaded.
		/// </summary>
		public static Language.MergeEnum DefaultMergeEnum { get { return LanguageManager.Instance.defaultMergeEnum; } set { LanguageManager.Instance.defaultMergeEnum = value; } }
    }
}
