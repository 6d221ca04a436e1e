// Stand-in for Crosstales File Browser (Crosstales.FB, native open/save dialogs): every dialog answers as a user who cancels, unless a test sets TestAnswer.
namespace Crosstales.FB
{
	public static class FileBrowser
	{
		/// <summary>
		/// Test hook: the paths the dialogs answer with while set (a single-path dialog takes the
		/// first). Null, the default, answers as a cancelled dialog: an empty path or no files.
		/// </summary>
		public static string[] TestAnswer;

		static string Single => TestAnswer != null && TestAnswer.Length > 0 ? TestAnswer[0] ?? string.Empty : string.Empty;

		public static string OpenSingleFile(string title, string directory, string extension) => Single;

		public static string[] OpenFiles(string title, string directory, string extension, bool multiselect)
		{
			if (TestAnswer == null) return new string[0];
			return multiselect || TestAnswer.Length <= 1 ? (string[])TestAnswer.Clone() : new[] { TestAnswer[0] };
		}

		public static string OpenSingleFolder(string title, string directory) => Single;

		public static string SaveFile(string title, string directory, string defaultName, string extension) => Single;
	}
}
