/*
 * Describes one attendance booking to send. The constructor formats the date and keeps the raw
 * enter and exit times. Only when both times are present does it fill in the duration in whole
 * minutes and two text forms of each time: a /Date(milliseconds+offset)/ string and an ISO 8601
 * time on a fixed base day. When either time is null, all of these stay null.
 */
using System;
using WorkScheduler.Plugin.Common;

namespace WorkScheduler.Plugin.Model
{
    internal class EffortRecorderWorkingTime
    {
        public string Options { get; set; } = "";
        public string strAttendanceID { get; set; } = "";
        public string strComment { get; set; } = "";
        public string strUserID { get; set; } = "";
        internal TimeSpan? Enter;
        internal TimeSpan? Exit;

        private static readonly DateTimeOffset c_BaseDate = new DateTimeOffset(1970,1,1,0,0,0,TimeSpan.FromTicks(0));
        private static readonly DateTimeOffset c_DiffDate = new DateTimeOffset(1900,1,31,0,0,0,TimeSpan.FromHours(1));

        private string ToMicrosoftDate(TimeSpan timeSpan)
        {
            // The milliseconds are counted from 1970 UTC to the base day plus the time, so they
            // are negative; adding 08:00 raises the count by 28,800,000.
            var ms = (long) (c_DiffDate + timeSpan - c_BaseDate).TotalMilliseconds;
            var offsetTimeSpan = c_DiffDate.Offset;
            // c_DiffDate has a one-hour offset, so the suffix is always +0100.
            return $"/Date({ms}{(offsetTimeSpan < TimeSpan.Zero ? "-" : "+")}{offsetTimeSpan:hhmm})/";
        }

        private string ToIso8601(TimeSpan timeSpan)
        {
            // For example, 08:30 gives 1899-12-30T08:30:00; hh shows only the hours part, so any
            // whole days in the span are not shown.
            return $"1899-12-30T{timeSpan:hh\\:mm\\:ss}";
        }

        public EffortRecorderWorkingTime(DateTime date, TimeSpan? enter, TimeSpan? exit)
            : this(date, enter, exit, null)
        {
        }

        public EffortRecorderWorkingTime(DateTime date, TimeSpan? enter, TimeSpan? exit, string comments)
        {
            strDate = EffortRecorderFacade.ToDateTimeString(date);
            strComment = comments ?? "";
            Enter = enter;
            Exit = exit;
            if (enter != null && exit != null)
            {
                // The cast truncates to whole minutes: enter 08:00 and exit 16:45 give 525, and an
                // exit before the enter gives a negative value.
                lDuration = (int) (exit.Value - enter.Value).TotalMinutes;
                datEnterTime = ToMicrosoftDate(enter.Value);
                datExitTime = ToMicrosoftDate(exit.Value);
                strEnterTime = ToIso8601(enter.Value);
                strExitTime = ToIso8601(exit.Value);
            }
        }

        public string datEnterTime { get; set; }
        public string datExitTime { get; set; }
        public int? lDuration { get; set; }
        public string strDate { get; set; }
        public string strEnterTime { get; set; }
        public string strExitTime { get; set; }
    }
}
