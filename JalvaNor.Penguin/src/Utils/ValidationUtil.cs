/*
 * Groups input checks as static methods; IsValidEmail hands off to a string extension.
 */
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Utils
{
    public abstract class ValidationUtil
    {
        public static bool IsValidEmail(string email)
        {
            // Any exception thrown by the extension is reported as an invalid email.
            try {
                return JalvaNor.Platypus.Util.StringExtensions.IsValidEmail(email);
            } catch {
                return false;
            }
        }

        public static bool IsValidPassword(string password)
        {
            PLog.Debug("Not Yet Implemented");
            return true;
        }
    }
}
