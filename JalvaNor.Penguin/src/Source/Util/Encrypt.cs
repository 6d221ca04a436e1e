using System.Security.Cryptography;
using System.Text;

namespace JalvaNor.Penguin.Source.Util
{
    public static class Encrypt
    {
        /// <summary>
        /// A stable hash of the text as 32 lower-case hex digits (MD5 of its UTF-8 bytes), safe to
        /// use as a file name. The same url always gives the same cache file.
        /// </summary>
        public static string SimpleHash(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
