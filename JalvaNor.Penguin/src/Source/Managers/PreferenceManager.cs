using UnityEngine;

namespace JalvaNor.Penguin.Source.Managers
{
	/// <summary>
	/// Small per-device interface choices (such as a hidden catalogue collection), kept in
	/// PlayerPrefs so they survive restarts. A key that was never set gives the default.
	/// </summary>
	public class PreferenceManager
	{
		private static PreferenceManager singleton;

		public static PreferenceManager Instance
		{
			get
			{
				if (singleton == null)
				{
					singleton = new PreferenceManager();
				}
				return singleton;
			}
		}

		public bool GetPreference(string key, bool defaultValue)
		{
			return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;
		}

		/// <summary>
		/// Written to disk at once, so the choice holds even if the app is killed afterwards.
		/// </summary>
		public void SetPreference(string key, bool value)
		{
			PlayerPrefs.SetInt(key, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}
}
