using UnityEngine;
using System.Collections.Generic;
using System;

namespace JalvaNor.Platypus.Localisation
{
	public class LanguageManagerSettings : ScriptableObject
	{
		// UI / Editor
		public enum LocaleTextAssetSortOption { Alphabetical, KeyCount, Language, Version };


		// Settings override
		const string settingsAssetName = "LanguageManagerSettings";
		const string settingsPath = "TelteLio/Localisation/Resources";
		const string settingsAssetExtension = ".asset";

		static LanguageManagerSettings instance;

		static LanguageManagerSettings _Instance
		{
			get
			{
				if (instance == null)
				{
					instance = Resources.Load<LanguageManagerSettings>(settingsAssetName);

					if (instance == null)
					{
						instance = ScriptableObject.CreateInstance<LanguageManagerSettings>();
					}

					instance.Initialize ();
				}

				return instance;
			}
		}

		void Initialize()
		{
			includedLocaleTextAssets.RemoveAll(value => value == null);
			DirtyEditor ();
		}


		[SerializeField, HideInInspector]
		private bool alwaysUseDeviceLocale = false;
	
		[SerializeField, HideInInspector]
		private string defaultLocale = "";

		[SerializeField, HideInInspector]
		private Language.MergeEnum defaultMergeEnum = Language.MergeEnum.NONE;

		[SerializeField, HideInInspector]
		private List<TextAsset> includedLocaleTextAssets = new List<TextAsset>();


		// Methods exposed in scripting API
		public static bool AlwaysUseDeviceLocale
		{
			get
			{
				return _Instance.alwaysUseDeviceLocale;
			}

			set
			{
				_Instance.alwaysUseDeviceLocale = value;
				DirtyEditor ();
			}
		}

		public static string DefaultLocale
		{
			get
			{
				return _Instance.defaultLocale;
			}

			set
			{
				_Instance.defaultLocale = value;
				DirtyEditor ();
			}
		}

		public static Language.MergeEnum DefaultMergeEnum
		{
			get
			{
				return _Instance.defaultMergeEnum;
			}

			set
			{
				_Instance.defaultMergeEnum = value;
				DirtyEditor ();
			}
		}

		public static List<TextAsset> IncludedLocaleTextAssets
		{
			get
			{
				return _Instance.includedLocaleTextAssets;
			}
		}


		public static void AddTextAsset( TextAsset textAsset )
		{
			if (!_Instance.includedLocaleTextAssets.Contains (textAsset)) {
				_Instance.includedLocaleTextAssets.Add (textAsset);
			} else {
				Debug.LogWarning("TextAsset was already added before.");
			}
		}

		public static void RemoveTextAsset( TextAsset textAsset )
		{
			_Instance.includedLocaleTextAssets.Remove (textAsset);
		}

		public void SortIncludedLocaleTextAssets(LocaleTextAssetSortOption sortOption, bool ascending)
		{
			if (sortOption == LocaleTextAssetSortOption.Alphabetical)
			{
				includedLocaleTextAssets.Sort ( new LocaleTextAssetAlphabeticalSort(ascending) );
			}
			else if (sortOption == LocaleTextAssetSortOption.KeyCount)
			{
				includedLocaleTextAssets.Sort ( new LocaleTextAssetKeyCountSort(ascending) );
			}
			else if (sortOption == LocaleTextAssetSortOption.Language)
			{
				includedLocaleTextAssets.Sort ( new LocaleTextAssetLanguageSort(ascending) );
			}
			else if (sortOption == LocaleTextAssetSortOption.Version)
			{
				includedLocaleTextAssets.Sort ( new LocaleTextAssetVersionSort(ascending) );
			}
			else
			{
				Debug.LogError ("SortOption [" + sortOption.ToString () + "] not defined.");
			}
		}

		static void DirtyEditor()
		{
			#if UNITY_EDITOR
			UnityEditor.EditorUtility.SetDirty(_Instance);
			UnityEditor.AssetDatabase.SaveAssetIfDirty(_Instance);
			UnityEditor.AssetDatabase.Refresh();
			#endif
		}
	}

	public class LocaleTextAssetAlphabeticalSort : IComparer<UnityEngine.TextAsset> // sort alphabetically
	{
		bool _ascending = true;


		public LocaleTextAssetAlphabeticalSort()
		{
		}

		public LocaleTextAssetAlphabeticalSort(bool ascending)
		{
			this._ascending = ascending;
		}

		public int Compare (UnityEngine.TextAsset x, UnityEngine.TextAsset y)
		{
			var XJsonDocument = new Platypus.Util.JSONObject (x.text);
			var YJsonDocument = new Platypus.Util.JSONObject (y.text);

			var Xname = XJsonDocument.HasField ("metadata") && XJsonDocument.GetField ("metadata").HasField ("editor_display_name") ? XJsonDocument.GetField ("metadata").GetField ("editor_display_name").str : x.name;
			var Yname = YJsonDocument.HasField ("metadata") && YJsonDocument.GetField ("metadata").HasField ("editor_display_name") ? YJsonDocument.GetField ("metadata").GetField ("editor_display_name").str : y.name;

			if (_ascending) {
				return Xname.CompareTo(Yname);
			} else {
				return Xname.CompareTo(Yname) * -1;
			}
		}
	}

	public class LocaleTextAssetKeyCountSort : IComparer<UnityEngine.TextAsset> // sort by amount of localisation keys
	{
		bool _ascending = true;


		public LocaleTextAssetKeyCountSort()
		{
		}

		public LocaleTextAssetKeyCountSort(bool ascending)
		{
			this._ascending = ascending;
		}

		public int Compare (UnityEngine.TextAsset x, UnityEngine.TextAsset y)
		{
			var XJsonDocument = new Platypus.Util.JSONObject (x.text);
			var YJsonDocument = new Platypus.Util.JSONObject (y.text);

			var Xcount = XJsonDocument.HasField ("localisation") ? XJsonDocument.GetField ("localisation").keys.Count : 0;
			var Ycount = YJsonDocument.HasField ("localisation") ? YJsonDocument.GetField ("localisation").keys.Count : 0;

			if (_ascending) {
				return Xcount.CompareTo(Ycount);
			} else {
				return Xcount.CompareTo(Ycount) * -1;
			}
		}
	}

	public class LocaleTextAssetLanguageSort : IComparer<UnityEngine.TextAsset> // sort by language
	{
		bool _ascending = true;


		public LocaleTextAssetLanguageSort()
		{
		}

		public LocaleTextAssetLanguageSort(bool ascending)
		{
			this._ascending = ascending;
		}

		public int Compare (UnityEngine.TextAsset x, UnityEngine.TextAsset y)
		{
			var XJsonDocument = new Platypus.Util.JSONObject (x.text);
			var YJsonDocument = new Platypus.Util.JSONObject (y.text);

			var Xlocale = XJsonDocument.HasField ("locale") ? new Locale (XJsonDocument.GetField ("locale").str) : null;
			var Ylocale = YJsonDocument.HasField ("locale") ? new Locale (YJsonDocument.GetField ("locale").str) : null;

			int result;
			if (Xlocale == null) {
				result = Ylocale == null ? 0 : -1;
			} else if (Ylocale == null) {
				result = 1;
			} else {
				result = Xlocale.CompareTo(Ylocale);
			}

			if (_ascending) {
				return result;
			} else {
				return result * -1;
			}
		}
	}

	public class LocaleTextAssetVersionSort : IComparer<UnityEngine.TextAsset> // sort by version
	{
		bool _ascending = true;


		public LocaleTextAssetVersionSort()
		{
		}

		public LocaleTextAssetVersionSort(bool ascending)
		{
			this._ascending = ascending;
		}

		public int Compare (UnityEngine.TextAsset x, UnityEngine.TextAsset y)
		{
			var XJsonDocument = new Platypus.Util.JSONObject (x.text);
			var YJsonDocument = new Platypus.Util.JSONObject (y.text);

			var Xversion = XJsonDocument.HasField ("version") ? new System.Version (XJsonDocument.GetField ("version").str) : new System.Version(0,0);
			var Yversion = YJsonDocument.HasField ("version") ? new System.Version (YJsonDocument.GetField ("version").str) : new System.Version(0,0);

			if (_ascending) {
				return Xversion.CompareTo(Yversion);
			} else {
				return Xversion.CompareTo(Yversion) * -1;
			}
		}
	}
}
