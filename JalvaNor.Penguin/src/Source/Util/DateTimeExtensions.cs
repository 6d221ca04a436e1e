using System;

namespace JalvaNor.Penguin.Source.Util
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Same as FormatUtil.ParseToPresentableDate, callable on the date itself.
        /// </summary>
        public static string ParseToPresentableDate(this DateTime dateTime)
        {
            return FormatUtil.ParseToPresentableDate(dateTime);
        }
    }
}
