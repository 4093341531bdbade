/*
 * Being in the System namespace makes these DateTime helpers visible wherever System is imported.
 * They format UTC text, find the next midnight, stamp the current time, and shift UTC values by
 * the device's current offset within fixed bounds.
 */
namespace System
{
    public static class DateTimeExtensionMethods
    {
        public static readonly DateTime MinimumDate = new DateTime(1949, 10, 1);

        public static readonly DateTime MaximumDate = new DateTime(9999, 10, 1);

        private const string LongTimePortionFormat = "HH:mm:ss:ffff";

        /// <summary>
        /// ToUniversalTime treats an Unspecified value as local and leaves a Utc value as it is.
        /// 'Z' is not a format specifier, so it is written literally.
        /// </summary>
        public static string ToIso8601Format(this DateTime value)
        {
            // Iso8601: yyyy-MM-dd'T'HH:mm:ssZ
            return value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ssZ");
        }
        /// <summary>
        /// Time of day and Kind are dropped, so 23:59 and 00:00 on the same day give the same
        /// result.
        /// </summary>
        public static DateTime GetTomorrowMidnight(this DateTime source)
        {
            // Get midnight of the following day
            return source.Date.AddDays(1);
        }

        public static string GetTimeStamp()
        {
            // Gives hours, minutes, seconds and four fractional digits, all separated by colons
            // (14:05:09:1234), with no date.
            return DateTime.Now.ToString(LongTimePortionFormat);
        }

        public static DateTime GetLocalDateFromUtcDate(this DateTime utcDate)
        {
            if (utcDate > MaximumDate)
            {
                // Clamping first keeps a positive offset from pushing the result past
                // DateTime.MaxValue.
                utcDate = MaximumDate;
            }

            // The offset in effect now is applied to every date, whatever the date itself.
            var timeSpan = DateTimeOffset.Now.Offset;
            // Values that a negative offset would push below DateTime.MinValue are clamped to it.
            if (utcDate.Ticks + timeSpan.Ticks < DateTime.MinValue.Ticks)
            {
                return DateTime.MinValue;
            }
            return utcDate.Add(timeSpan);
        }
    }
}
