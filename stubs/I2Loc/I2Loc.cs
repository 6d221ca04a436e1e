// Stand-in for I2 Localization (namespace I2.Loc): the app imports the namespace but calls nothing in it (its texts come from its own LanguageManager), so only the manager's name stands here.
namespace I2.Loc
{
	public static class LocalizationManager
	{
	}
}
