/*
 * Holds one span of work on a day. EmptyTimes is true when either end is missing; in that case
 * both strings are empty and Duration is 0.
 */
using System;

namespace WorkScheduler.Plugin.Model
{
    public struct WorkingTime
    {
        public WorkingTime(TimeSpan from, TimeSpan till) : this(from, till, "")
        {
        }

        public WorkingTime(TimeSpan? from, TimeSpan? till, string comment) : this()
        {
            From = from;
            Till = till;
            Comment = comment;
        }

        public bool EmptyTimes => !From.HasValue || !Till.HasValue;
        public TimeSpan? From { get; set; }
        public TimeSpan? Till { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Total hours are floored rather than wrapped at 24, so a value of 1 day 1:30 shows as
        /// 25:30.
        /// </summary>
        public string FromString => EmptyTimes ? string.Empty : $"{Math.Floor(From.Value.TotalHours):00}:{From.Value.Minutes:00}";

        public string TillString => EmptyTimes ? string.Empty : $"{Math.Floor(Till.Value.TotalHours):00}:{Till.Value.Minutes:00}";

        /// <summary>
        /// Gives fractional hours; for example, 08:00 to 12:30 gives 4.5.
        /// </summary>
        public double Duration => EmptyTimes ? 0d : (Till - From).Value.TotalHours;
    }
}
