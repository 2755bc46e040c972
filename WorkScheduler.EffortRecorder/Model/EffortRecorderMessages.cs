/*
 * Defines the JSON bodies sent to the effort-recording service and the classes Newtonsoft.Json
 * fills from its replies. Constructors turn DateTime and TimeSpan values into wire strings,
 * handing date and Guid formatting to EffortRecorderFacade, so a body is ready to serialize once
 * built. Outgoing properties keep the prefixed spelling the payload needs, while result classes
 * map reply keys onto readable names with JsonProperty. Internal fields on the task-hour and
 * working-time bodies hold client-side values next to the public ones, and the default serializer
 * skips them because they are not public.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using WorkScheduler.EffortRecorder.Common;

namespace WorkScheduler.EffortRecorder.Model
{
    /// <summary>
    /// Carries a user and one booking date as text; the superior booking date and options stay
    /// empty unless a caller sets them.
    /// </summary>
    class EffortRecorderCloseRequest
    {
        public EffortRecorderCloseRequest(string userId, DateTime date)
        {
            strUserID = userId;

            // Uses the shared facade formatter, so the date has the same text form as the dates in
            // the other bodies.
            strBookingDate = EffortRecorderFacade.ToDateTimeString(date);
        }

        public string strUserID { get; set; }

        public string strSuperiorBookingDate { get; set; } = string.Empty;

        public string strBookingDate { get; set; }

        public string Options { get; set; } = String.Empty;
    }

    /// <summary>
    /// Bundles the query parameters and a set of flags as two read-only nested objects, so one
    /// serialized body carries both.
    /// </summary>
    class EffortRecorderRequest
    {
        public class EffortRecorder
        {
            /// <summary>
            /// Both bounds arrive as already formatted strings; the outer constructor passes the
            /// same value for each, so start and end are equal unless a caller changes strEnd.
            /// </summary>
            public EffortRecorder(string start, string end)
            {
                strStart = start;
                strEnd = end;
            }

            public string strStart { get; set; }
            public string strEnd { get; set; }
            public string strUserID { get; set; } = String.Empty;
            public string strProjectID { get; set; } = String.Empty;
            public string strTaskID { get; set; } = String.Empty;
            /// <summary>
            /// Defaults to 7, the same value the task-hour body starts with for its lOptions.
            /// </summary>
            public int lOptions { get; set; } = 7;
            public string Options { get; set; } = String.Empty;

            public bool fAttendanceRight { get; set; }

            public int lFilterflags { get; set; }

            public string strTaskHourID { get; set; } = String.Empty;
            public string strCostTypeID { get; set; } = String.Empty;
            public string strNoteID { get; set; } = String.Empty;
            public string strComment { get; set; } = String.Empty;
            public string strDate { get; set; } = String.Empty; // Unit Date
            /// <summary>
            /// Object-typed members stay null until a caller assigns a value, and their JSON type
            /// then follows whatever was assigned.
            /// </summary>
            public object datEnterTime { get; set; } // Unit Time
            public object datExitTime { get; set; } // Unit Time
            public string strReasonID { get; set; } = String.Empty;
            public string strReasonInfo { get; set; } = String.Empty;
            public object lDuration { get; set; } // Unit Minutes
            public object dblInternalCost { get; set; }
            public object dblExternalCost { get; set; }
            public object dblRemainingInternalCost { get; set; }
            public object dblRemainingExternalCost { get; set; }
            public bool fResetRemainingInternalCost { get; set; }
            public bool fResetRemainingExternalCost { get; set; }
            public object lCompletion { get; set; }
            public object lRemainingDuration { get; set; } // Unit Minutes
            public object datFTCFinishDate { get; set; } // UnitDate
            public string strBookingDate { get; set; } = String.Empty; // Unit Date
            public string strSuperiorBookingDate { get; set; } = String.Empty; // Unit Date
            public string strAccount1 { get; set; } = String.Empty;
            public string strAccount2 { get; set; } = String.Empty;
            public string strAccount3 { get; set; } = String.Empty;
            public string strAttendanceID { get; set; } = String.Empty;
            public string strCulture { get; set; } = String.Empty;
            public string strViewSettingID { get; set; }= String.Empty;
            public object svi { get; set; }
            /// <summary>
            /// Fixed version text sent with each request unless a caller overwrites it.
            /// </summary>
            public string strVersion { get; set; } = "zendeVanEffortRecorder V7.1.0.0";
            public string strSetting { get; set; } = String.Empty;
        }

        /// <summary>
        /// Every flag defaults to false; a caller sets to true only the ones this request should
        /// carry.
        /// </summary>
        public class UpdateFlag
        {
            public bool GetAllowedUserList { get; set; }
            public bool GetAttendances { get; set; }
            public bool GetCostTypes { get; set; }
            public bool GetCurrencies { get; set; }
            public bool GetNotes { get; set; }
            public bool GetProjects { get; set; }
            public bool GetReasons { get; set; }
            public bool GetTaskHours { get; set; }
            public bool GetTasks { get; set; }
            public bool GetUserInfo { get; set; }
            public bool GetUserInfoRest { get; set; }
            public bool GetUserViewSetting { get; set; }
            public bool GetUserViewSettingRest { get; set; }
            public bool WithServiceDelay { get; set; }
            public bool GetProjectsOnly { get; set; }
        }

        /// <summary>
        /// Formats the optional date once and reuses the text for start and end; what a null date
        /// yields is up to EffortRecorderFacade.ToDateTimeString.
        /// </summary>
        public EffortRecorderRequest(DateTime? date = null)
        {
            var start = EffortRecorderFacade.ToDateTimeString(date);

            effortRecorderProperty = new EffortRecorder(start, start);
        }

        public EffortRecorder effortRecorderProperty { get; }

        /// <summary>
        /// Created eagerly, so callers can set flags right after construction without a null check.
        /// </summary>
        public UpdateFlag updateFlagProperty { get; } = new UpdateFlag();
    }

    /// <summary>
    /// Each list stays null when the reply lacks its key, so callers must check before iterating.
    /// </summary>
    class EffortRecorderRequestResult
    {
        [JsonProperty("GetAttendancesResult")]
        public List<EffortRecorderRequestResultWorkingTime> WorkingTimes { get; set; }

        [JsonProperty("GetTaskHoursResult")]
        public List<EffortRecorderRequestResultTaskHour> TaskHours { get; set; }
    }

    /// <summary>
    /// The results are either working hours or tasks.
    /// </summary>
    class EffortRecorderRequestResultTaskHour
    {
        /// <summary>
        /// <see cref="EffortRecorderTaskHour.strTaskHourID"/>
        /// </summary>
        [JsonProperty("TaskHourID")]
        public Guid Guid { get; set; }

        [JsonProperty("CanEdit")]
        public bool CanEdit { get; set; }

        /// <summary>
        /// <see cref="EffortRecorderTaskHour.strComment"/>
        /// </summary>
        [JsonProperty("Comment")]
        public string Comment { get; set; }

        /// <summary>
        /// The duration in minutes.
        /// </summary>
        [JsonProperty("lDuration")]
        public long? Duration { get; set; }

        /// <summary>
        /// <see cref="EffortRecorderTaskHour.CostUnitDescription"/>
        /// </summary>
        [JsonProperty("Project")]
        public string CostUnit { get; set; }

        /// <summary>
        /// <see cref="EffortRecorderTaskHour.strTaskID"/>
        /// </summary>
        [JsonProperty("ProjectID")]
        public Guid CostUnitId { get; set; }

        /// <summary>
        /// <see cref="EffortRecorderTaskHour.TaskHourDescription"/>
        /// </summary>
        [JsonProperty("Task")]
        public string Task { get; set; }

        /// <summary>
        /// <see cref="EffortRecorderTaskHour.TaskID"/>
        /// </summary>
        [JsonProperty("TaskID")]
        public Guid TaskId { get; set; }

        /// <summary>
        /// <see cref="EffortRecorderTaskHour.CostTypeID"/>
        /// </summary>
        [JsonProperty("CostTypeID")]
        public Guid CostTypeId { get; set; }

        /// <summary>
        /// The remaining effort of the task.
        /// </summary>
        [JsonProperty("lRemainingEffort")]
        public long? RemainingEffort { get; set; }

        /// <summary>
        /// Decided only by whether lDuration came back non-null; a duration of zero still counts as
        /// a working hour.
        /// </summary>
        public bool IsWorkingHour => Duration.HasValue;
    }

    class EffortRecorderRequestResultWorkingTime
    {
        /// <summary>
        /// <see cref="EffortRecorderWorkingTime.strAttendanceID"/>
        /// </summary>
        [JsonProperty("AttendanceID")]
        public Guid Guid { get; set; }

        [JsonProperty("CanEdit")]
        public bool CanEdit { get; set; }

        /// <summary>
        /// Non-nullable, so a missing lDuration becomes 0, while an explicit JSON null makes
        /// Newtonsoft.Json throw.
        /// </summary>
        [JsonProperty("lDuration")]
        public long Duration { get; set; }

        /// <summary>
        /// Reply times arrive as full DateTime values, unlike the TimeSpan values the outgoing
        /// working-time body is built from.
        /// </summary>
        [JsonProperty("tiEnter")]
        public DateTime? From { get; set; }

        [JsonProperty("tiExit")]
        public DateTime? Till { get; set; }

        [JsonProperty("Comment")]
        public string Comment { get; set; }
    }

    /// <summary>
    /// Describes one task-hour entry: public properties form the serialized body, internal fields
    /// keep descriptions, ids and edit state for the client.
    /// </summary>
    class EffortRecorderTaskHour
    {
        /// <summary>
        /// Stores all three ids but the string form only for task and cost type, then returns the
        /// same instance so the call can be chained after the constructor. Since strTaskID and
        /// strCostTypeID have private setters, this is the only place in the class that fills them.
        /// </summary>
        internal EffortRecorderTaskHour SetGuids(Guid costUnitId, Guid taskId, Guid costTypeId)
        {
            CostUnitID = costUnitId;

            TaskID = taskId;
            strTaskID = EffortRecorderFacade.ToGuidString(TaskID);

            CostTypeID = costTypeId;
            strCostTypeID = EffortRecorderFacade.ToGuidString(CostTypeID);

            return this;
        }

        public EffortRecorderTaskHour(DateTime date, long? duration)
        {
            strDate = EffortRecorderFacade.ToDateTimeString(date);

            lDuration = duration;
            // Starts equal to the duration, or 0 when it is null; new EffortRecorderTaskHour(day,
            // 90) gives lDuration 90 and DifferenceDuration 90.
            DifferenceDuration = lDuration.GetValueOrDefault();
        }

        public string strUserID { get; set; } = String.Empty;

        public string strDate { get; set; }

        public string datEnterTime { get; set; } // Nullable

        public string datExitTime { get; set; } // Nullable

        public long? lDuration { get; set; }

        public string strTaskHourID { get; set; } = String.Empty;

        public string strTaskID { get; private set; } = String.Empty;

        public string strCostTypeID { get; private set; } = String.Empty;

        public string strNoteID { get; set; } = String.Empty;

        public string strComment { get; set; } = String.Empty;

        public double? dblInternalCost { get; set; } = null;

        public double? dblExternalCost { get; set; } = null;

        public double? dblRemainingInternalCost { get; set; } = null;

        public double? dblRemainingExternalCost { get; set; } = null;

        /// <summary>
        /// Both reset flags default to true here, whereas the request body leaves its matching
        /// flags false.
        /// </summary>
        public bool fResetRemainingInternalCost { get; set; } = true;

        public bool fResetRemainingExternalCost { get; set; } = true;

        public long? lCompletion { get; set; } = null;

        public long? lRemainingDuration { get; set; } = null;

        public string datFTCFinishDate { get; set; } = null;

        public string svi { get; set; } = null;

        public long lOptions { get; set; } = 7;

        /// <summary>
        /// Unlike the other bodies, whose Options start empty, this one starts with a fixed value.
        /// </summary>
        public string Options { get; set; } = @"mandant:|";


        /// <summary>
        /// Internal fields are left out of the JSON body and serve only the client side.
        /// </summary>
        internal int CostUnit;
        internal int Task;
        internal string CostUnitDescription = string.Empty;
        internal string TaskHourDescription = string.Empty;
        internal Guid CostUnitID;
        internal Guid TaskID;
        internal Guid CostTypeID;
        internal bool CanEdit = true;
        internal long DifferenceDuration;
        internal bool DifferentComment;

    }

    /// <summary>
    /// Reply to a single task hour; its ids stay strings, unlike the Guid members of the query
    /// result.
    /// </summary>
    class EffortRecorderTaskHourResult
    {
        [JsonProperty("TaskHourID")]
        public string TaskHourID { get; set; }

        /// <summary>
        /// Without a JsonProperty attribute, Newtonsoft.Json matches this by name, ignoring case.
        /// </summary>
        public string Comment { get; set; }

        [JsonProperty("lRemainingEffort")]
        public long? RemainingEffort { get; set; }

        [JsonProperty("ProjectID")]
        public string CostUnitID { get; set; } // CostUnitID

        [JsonProperty("TaskID")]
        public string TaskID { get; set; }
    }

    class EffortRecorderWorkingTime
    {
        /// <summary>
        /// Chains to the full constructor with no comment, which then stores an empty string.
        /// </summary>
        public EffortRecorderWorkingTime(DateTime date, TimeSpan? enter, TimeSpan? exit) : this(date, enter, exit, null) { }

        public EffortRecorderWorkingTime(DateTime date, TimeSpan? enter, TimeSpan? exit, string comments)
        {
            strDate = EffortRecorderFacade.ToDateTimeString(date);

            strComment = comments ?? string.Empty;

            Enter = enter;
            Exit = exit;

            // Duration and the four time strings are filled only when both times are given;
            // otherwise they stay null, while Enter and Exit still keep what was passed.
            if (enter.HasValue && exit.HasValue)
            {
                // Truncates to whole minutes: 08:00 to 16:30 gives 510, 08:00 to 08:00:59 gives 0,
                // and an exit before the enter gives a negative count.
                lDuration = (int)(exit.Value - enter.Value).TotalMinutes;

                // Each time is sent twice, as a /Date(...)/ value and as an ISO-style string.
                datEnterTime = ToMicrosoftDate(enter.Value);
                datExitTime = ToMicrosoftDate(exit.Value);

                strEnterTime = ToIso8601(enter.Value);
                strExitTime = ToIso8601(exit.Value);
            }
        }

        public string Options { get; set; } = string.Empty;

        public string strAttendanceID { get; set; } = string.Empty;

        public string strComment { get; set; } = string.Empty;

        public string strDate { get; set; } 

        public string datEnterTime { get; set; } // Nullable

        public string datExitTime { get; set; } // Nullable

        public int? lDuration { get; set; }

        public string strUserID { get; set; } = string.Empty;

        /// <summary>
        /// Kept as TimeSpan values for the client, since the serialized body carries only the
        /// string forms.
        /// </summary>
        internal TimeSpan? Enter;
        internal TimeSpan? Exit;

        /// <summary>
        /// The Unix epoch in UTC, from which /Date(...)/ values count milliseconds.
        /// </summary>
        static readonly DateTimeOffset c_BaseDate = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.FromTicks(0));
        /// <summary>
        /// Times of day are anchored to this date, the one of the ISO form, with a +01:00 offset
        /// before conversion to milliseconds.
        /// </summary>
        static readonly DateTimeOffset c_DiffDate = new DateTimeOffset(1899, 12, 30, 0, 0, 0, TimeSpan.FromHours(1));

        /// <summary>
        /// Anchors the time on c_DiffDate and counts milliseconds from c_BaseDate, so the result is
        /// negative. With the fixed +01:00 anchor, 08:30 is 07:30 UTC on 1899-12-30, which gives
        /// /Date(-2209134600000+0100)/.
        /// </summary>
        static string ToMicrosoftDate(TimeSpan timeSpan)
        {
            var ticks = (long)((c_DiffDate + timeSpan - c_BaseDate).TotalMilliseconds);
            var offset = c_DiffDate.Offset;

            return $"/Date({ticks}{(offset < TimeSpan.Zero ? "-" : "+")}{offset:hhmm})/";
        }

        /// <summary>
        /// Uses only the hours, minutes and seconds parts, so 08:30 gives 1899-12-30T08:30:00 and
        /// any whole days in the span are not shown.
        /// </summary>
        static string ToIso8601(TimeSpan timeSpan)
        {
            return $"1899-12-30T{timeSpan:hh\\:mm\\:ss}";


        }

        public string strEnterTime { get; set; }

        public string strExitTime { get; set; }

    }

    /// <summary>
    /// Reply to a saved attendance; the id comes back as a string rather than as a Guid.
    /// </summary>
    class EffortRecorderWorkingTimeResult
    {
        /// <summary>
        /// <see cref="EffortRecorderWorkingTime.strAttendanceID"/>
        /// </summary>
        [JsonProperty("AttendanceID")]
        public string AttendanceID { get; set; }

        /// <summary>
        /// <see cref="EffortRecorderWorkingTime.strComment"/>
        /// </summary>
        public string Comment { get; set; }

    }
}
