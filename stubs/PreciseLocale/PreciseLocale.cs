// Stand-in for the PreciseLocale plugin (device language): read from the machine's current culture.
using System.Globalization;

public static class PreciseLocale
{
	/// <summary>Language and region as "ll_RR", e.g. "nl_BE"; a culture without a region takes its usual one, the invariant culture gives "en_US".</summary>
	public static string GetLanguageID()
	{
		var culture = CultureInfo.CurrentCulture;
		if (culture.IsNeutralCulture)
		{
			try { culture = CultureInfo.CreateSpecificCulture(culture.Name); }
			catch (CultureNotFoundException) { }
		}
		if (string.IsNullOrEmpty(culture.Name) || culture.IsNeutralCulture)
		{
			return "en_US";
		}
		var region = new RegionInfo(culture.Name);
		return culture.TwoLetterISOLanguageName + "_" + region.TwoLetterISORegionName;
	}
}
