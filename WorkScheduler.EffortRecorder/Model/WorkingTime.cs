/*
 * Models one working interval as optional from and till times plus a comment, and derives display
 * strings and its length in hours.
 */
using System;
using System.Linq;

namespace WorkScheduler.EffortRecorder.Model
{
    public struct WorkingTime
    {
        public WorkingTime(TimeSpan from, TimeSpan till) : this(from, till, string.Empty) { }

        public WorkingTime(TimeSpan? from, TimeSpan? till, string comment)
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
        /// Uses TotalHours, so spans past midnight keep counting: 1 day 2:05 shows 26:05. For 08:00
        /// to 16:30, Duration gives 8.5, and it gives 0 when either time is missing.
        /// </summary>
        public string FromString => !EmptyTimes ? $"{Math.Floor(From.Value.TotalHours):00}:{From.Value.Minutes:00}" : string.Empty;
        public string TillString => !EmptyTimes ? $"{Math.Floor(Till.Value.TotalHours):00}:{Till.Value.Minutes:00}" : string.Empty;
        public double Duration => (!EmptyTimes ? (Till - From) : TimeSpan.Zero)?.TotalHours ?? 0;
    }
}
