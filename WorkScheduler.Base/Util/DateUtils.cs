using System.Globalization;

namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// Calendar weeks (ISO 8601, weeks start on Monday), day indexes and Unix timestamps.
    /// </summary>
    public static class DateUtils
    {
        public class CalendarWeek
        {
            public CalendarWeek(int year, int week)
            {
                Year = year;
                Week = week;
            }

            public int Year { get; }

            public int Week { get; }

            /// <summary>
            /// The Monday the week starts on.
            /// </summary>
            public DateTime GetDateTime() => ISOWeek.ToDateTime(Year, Week, DayOfWeek.Monday);

            public override string ToString() => $"{Week:00}/{Year}";
        }

        public static CalendarWeek GetCalenderWeek(DateTime date) => new(ISOWeek.GetYear(date), ISOWeek.GetWeekOfYear(date));

        /// <summary>
        /// The day as a number yyyyMMdd, e.g. 20240307.
        /// </summary>
        public static int GetIndex(DateTime date) => date.Year * 10000 + date.Month * 100 + date.Day;

        /// <summary>
        /// The midnight that ends the day.
        /// </summary>
        public static DateTime GetMidnight(DateTime date) => date.Date.AddDays(1);

        /// <summary>
        /// The Monday after the date.
        /// </summary>
        public static DateTime GetFirstDayOfNextWeek(DateTime date) => date.Date.AddDays(7 - ((int)date.DayOfWeek + 6) % 7);

        /// <summary>
        /// Seconds since 1970-01-01 UTC; a local or unspecified time counts as local.
        /// </summary>
        public static ulong ToTimestamp(DateTime date)
            => (ulong)new DateTimeOffset(date.Kind == DateTimeKind.Utc ? date : DateTime.SpecifyKind(date, DateTimeKind.Local)).ToUnixTimeSeconds();

        /// <summary>
        /// The local time of the seconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTimeOffset FromTimestampOffset(ulong timestamp) => DateTimeOffset.FromUnixTimeSeconds((long)timestamp).ToLocalTime();
    }
}
