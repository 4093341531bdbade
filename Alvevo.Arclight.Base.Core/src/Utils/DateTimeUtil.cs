/*
 * Computes month and Monday-start week boundaries, and formats dates as relative words or a short
 * pattern. The "this month" and "this week" checks compare date parts against today's boundaries,
 * which come from the same helpers. GetDateString converts to local time before choosing Today,
 * Yesterday or Tomorrow, and falls back to dd/MM/yy.
 */
using System;
using Alvevo.Arclight.Base.Core.Resources;
namespace Alvevo.Arclight.Base.Core.Utils
{
    public static class DateTimeUtil
    {
        const DayOfWeek FirstDayOfWeek = DayOfWeek.Monday;
        const int NumberOfDaysInAWeek = 7;

        public static DateTime GetFirstDayOfMonth(DateTime value)
        {
            return new DateTime(value.Year, value.Month, 1);
        }

        public static DateTime GetFirstDayOfWeek(DateTime value)
        {
            // DayOfWeek numbers Sunday as 0, so subtracting 1 counts the days since Monday. Sunday
            // gives -1, which wraps to 6: a Sunday goes back six days to the Monday before it.
            var adjust = (int)value.DayOfWeek - 1;
            if (adjust < 0)
                adjust += NumberOfDaysInAWeek;
            return value.Date.AddDays(-adjust);
        }

        public static DateTime GetLastDayOfMonth(DateTime value)
        {
            var firstDayOfMonth = DateTimeUtil.GetFirstDayOfMonth(value);
            // Going to the first of the next month and then back one day handles month lengths
            // without a table; a leap-year February yields the 29th.
            var nextMonth = firstDayOfMonth.AddMonths(1);
            var lastDayOfMonth = nextMonth.AddDays(-1);
            return lastDayOfMonth;
        }

        public static DateTime GetLastDayOfWeek(DateTime value)
        {
            return GetFirstDayOfWeek(value).AddDays(6);
        }

        public static bool IsWithinThisMonth(this DateTime value)
        {
            return value.Date >= DateTimeUtil.GetFirstDayOfMonth(DateTime.Today)
                && value.Date <= DateTimeUtil.GetLastDayOfMonth(DateTime.Today);
        }

        public static bool IsWithinThisWeek(this DateTime value)
        {
            return value.Date >= DateTimeUtil.GetFirstDayOfWeek(DateTime.Today)
                && value.Date <= DateTimeUtil.GetLastDayOfWeek(DateTime.Today);
        }

        public static string GetDateString(this DateTime value, bool isFormal = false)
        {
            // The conversion happens before the day comparisons, so the relative words follow the
            // local calendar day rather than the stored one.
            value = value.ToLocalTime();
            if (!isFormal)
            {
                if (value.Date == DateTime.Today.Date)
                {
                    return AppResource.Today;
                }
                if (value.Date == DateTime.Today.AddDays(-1).Date)
                {
                    return AppResource.Yesterday;
                }
                if (value.Date == DateTime.Today.AddDays(1).Date)
                {
                    return AppResource.Tomorrow;
                }
            }
            return value.ToString("dd/MM/yy");
        }

        public static bool IsFutureDate(DateTime date)
        {
            // The full value, time included, is compared against today's midnight, so any moment
            // earlier today still counts as future.
            return date >= DateTime.Today;
        }
    }
}
