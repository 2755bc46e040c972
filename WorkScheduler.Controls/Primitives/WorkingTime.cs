using System;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// The working time of a day: from a time of day for a number of hours.
    /// </summary>
    public class WorkingTime
    {
        public WorkingTime(TimeSpan from, double hours)
        {
            From = from;
            Duration = hours;
        }

        public TimeSpan From { get; }

        public TimeSpan Till => From + TimeSpan.FromHours(Duration);

        /// <summary>
        /// Hours.
        /// </summary>
        public double Duration { get; }

        public object Tag { get; set; }
    }
}
