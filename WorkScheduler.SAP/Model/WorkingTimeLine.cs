/*
 * Records one time entry for a date: an index, optional start and end times, a comment and a
 * settable Saldo. Duration is derived from the start and end times.
 */
using System;
using WorkScheduler.Base.Model;

namespace WorkScheduler.SAP.Model
{
    internal class WorkingTimeLine
    {
        /// <summary>
        /// All fields are readonly and set once in the constructor; Saldo is the only value that
        /// can change afterwards.
        /// </summary>
        private readonly DateTime dateTime_;
        private readonly int idx_;
        private readonly TimeSpan? from_;
        private readonly TimeSpan? till_;
        private readonly string comment_;

        public WorkingTimeLine(DateTime dateTime, int idx, TimeSpan? from, TimeSpan? till, string comment)
        {
            dateTime_ = dateTime;
            idx_ = idx;
            from_ = from;
            till_ = till;
            comment_ = comment;
        }

        public DateTime DateTime
        {
            get
            {
                return dateTime_;
            }
        }

        public int Idx
        {
            get
            {
                return idx_;
            }
        }

        public TimeSpan? From
        {
            get
            {
                return from_;
            }
        }

        public TimeSpan? Till
        {
            get
            {
                return till_;
            }
        }

        public TimeSpan? Duration
        {
            get
            {
                // Returns null if either time is missing. Otherwise it returns the end minus the
                // start, so 08:00 to 12:30 gives 04:30, and an end time earlier than the start
                // time gives a negative span.
                TimeSpan? t2 = till_;
                TimeSpan? t1 = from_;
                return t2== null || t1 == null ? null : (TimeSpan?)t2 - t1;
            }
        }

        /// <summary>
        /// Not computed in this class; it stays null until a caller assigns it.
        /// </summary>
        public TimeSpan? Saldo { get; set; }

        public string Comment
        {
            get
            {
                return comment_;
            }
        }

    }
}
