/*
 * Parses date text leniently or against exact formats, formats dates for display and as
 * day/month/year text, truncates to a tick resolution, and supplies a format provider with
 * one-letter month names. Failed parses return the caller's default or null instead of throwing.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Alvevo.SharedLibrary.Utils
{
    public static class DateTimeUtil
    {
        private const string DateStringFormat = "dd/MM/yyyy";

        public static DateTime? Parse(this string value, DateTime? defaultValue)
        {
            DateTime d;

            // Uses the current culture, and null or unparseable text returns defaultValue.
            if (!DateTime.TryParse(value, out d))
            {
                return defaultValue;
            }

            return d;
        }

        public static DateTime? Parse(this string value, DateTime? defaultValue, params string[] dateFormats)
        {
            foreach (var dateFormat in dateFormats)
            {
                try
                {
                    // Formats are tried in order and the first exact invariant-culture match wins.
                    // Failures, including a null value, are caught per format, so an empty list
                    // returns defaultValue.
                    return DateTime.ParseExact(value, dateFormat, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    continue;
                }
            }

            return defaultValue;
        }

        public static string ToDateAndTimeDisplay(this DateTime dateTime)
        {
            // hh is a 12-hour clock and tt is the current culture's AM/PM marker.
            return dateTime.ToString("dd MMM yyyy hh:mm tt");
        }

        public static string ToDateDisplay(this DateTime dateTime)
        {
            return dateTime.ToString("dd MMM yyyy");
        }

        public static string ToTimeDisplay(this DateTime dateTime)
        {
            return dateTime.ToString("hh:mm tt");
        }

        public static DateTime? FromDateString(string s)
        {
            // Uses the invariant culture, so the slashes match "/". Null or non-matching text
            // returns null.
            if (DateTime.TryParseExact(s, DateStringFormat, CultureInfo.InvariantCulture, DateTimeStyles.None,
                out var parsedDate))
            {
                return parsedDate;
            }

            return null;
        }

        public static string ToDateString(this DateTime? date)
        {
            return date?.ToString(DateStringFormat);
        }

        // message data need to be truncate to nearest .net tick
        // or else in Android, nanosecond will be truncated to
        // microsecond which cause issue in string comparison
        public static DateTime Truncate(this DateTime date, long resolution)
        {
            // Resolution is in ticks of 100 ns: 10 truncates to whole microseconds, so 1234567
            // ticks becomes 1234560. Kind is kept, and 0 throws DivideByZeroException.
            return new DateTime(date.Ticks - (date.Ticks % resolution), date.Kind);
        }

        public static IFormatProvider SingleLetterMonthNameFormatProvider
        {
            get
            {
                // A new DateTimeFormatInfo is culture-independent, so the names are English and
                // "MMM" prints "J" for January, June and July. The empty 13th name becomes "\0",
                // which keeps the 13 entries the setter requires. A new instance is built on each
                // read.
                var formater = new DateTimeFormatInfo();
                formater.AbbreviatedMonthNames = formater.MonthNames
                                                         .Select(x => x.FirstOrDefault().ToString())
                                                         .ToArray();
                return formater;
            }
        }
    }
}
