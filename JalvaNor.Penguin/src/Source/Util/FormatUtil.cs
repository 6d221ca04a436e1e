/*
 * Formats DateTime values for display in the current culture and as a fixed UTC-style string.
 */
using System;
using System.Globalization;

namespace JalvaNor.Penguin.Source.Util
{
    public static class FormatUtil
    {
        public static string ParseToPresentableDate(DateTime dateTime)
        {
            // A value at exactly 00:00:00 is shown as the previous day's date without a time;
            // MinValue is excluded because subtracting a day from it would throw.
            if (dateTime.Hour == 0 && dateTime.Minute == 0 && dateTime.Second == 0 && dateTime != DateTime.MinValue)
            {
                return dateTime.AddDays(-1).ToString("d/M/yyyy");
            }

            return dateTime.ToString("d/M/yyyy HH:mm");
        }

        public static string ParseDateTimeToUtcString(DateTime dateTime)
        {
            // The value is written as it stands with a literal trailing Z, so callers pass a time
            // already in UTC; the invariant culture keeps the separators fixed.
            return dateTime.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }
    }
}
