/*
 * Fills placeholders in paths. {$resolution} becomes the device quality key for asset paths,
 * {$locale} becomes the current user's locale for site paths, and paths without the placeholder
 * come back unchanged.
 */
using JalvaNor.Penguin.Source.Managers;

namespace JalvaNor.Penguin.Source.Util
{
	public static class PathUtil
	{
		private const string ASSET_RESOLUTION_KEY = "{$resolution}";
		private const string LOCALE_KEY = "{$locale}";
		
		public static string ProcessAssetPath(string path)
		{
			if (!path.Contains(ASSET_RESOLUTION_KEY))
				return path;

			return path.Replace(ASSET_RESOLUTION_KEY, DeviceInformation.QualityKey);
		}

		public static string ProcessSitePath(string path)
		{
			if (!path.Contains(LOCALE_KEY))
				return path;

			return path.Replace(LOCALE_KEY, UserManager.Instance.CurrentUser.Locale.ToString());
		}

	}
}
