using System.IO;
using System.Text.RegularExpressions;

namespace JalvaNor.Platypus.Util
{
	public static class StringExtensions
	{
		private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

		/// <summary>
		/// Replaces every character that is not allowed in a file name with '_'. Example:
		/// "my book: 1/2" gives "my book_ 1_2".
		/// </summary>
		public static string MakeValidFileName(this string name)
		{
			foreach (var c in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(c, '_');
			}
			// Windows forbids these too, while Unix allows them.
			foreach (var c in "<>:\"/\\|?*")
			{
				name = name.Replace(c, '_');
			}
			return name;
		}

		/// <summary>
		/// string.Format called on the format string itself. Example: "{0} new".Format("3") gives
		/// "3 new".
		/// </summary>
		public static string Format(this string format, params object[] args)
		{
			return string.Format(format, args);
		}

		/// <summary>
		/// One '@' with text before it and a dotted domain after it, no spaces.
		/// </summary>
		public static bool IsValidEmail(this string email)
		{
			return email != null && EmailRegex.IsMatch(email.Trim());
		}
	}
}
