/*
 * Builds the body of an effort-recorder query from two objects: one carries the query fields and
 * the other carries flags that select which result sets to ask for. The constructor converts the
 * optional date (null by default) with EffortRecorderFacade.ToDateTimeString and uses the same
 * string as both start and end, so one request covers one day. Neither nested class has JSON
 * attributes, so with Newtonsoft.Json default settings each property name is written exactly as
 * spelled, and renaming a property changes the payload.
 */
using System;
using WorkScheduler.Plugin.Common;

namespace WorkScheduler.Plugin.Model
{
    internal class EffortRecorderRequest
    {
        /// <summary>
        /// Both parts are created once per request and exposed without setters, so callers fill
        /// them in place rather than replacing them.
        /// </summary>
        public EffortRecorder effortRecorderProperty { get; } = new EffortRecorder();

        public UpdateFlag updateFlagProperty { get; } = new UpdateFlag();

        public EffortRecorderRequest(DateTime? date = null)
        {
            var dateString = EffortRecorderFacade.ToDateTimeString(date);
            // Start and end get the same string, which limits the range to a single day.
            effortRecorderProperty.strStart = dateString;
            effortRecorderProperty.strEnd = dateString;
        }

        #region Classes

        /// <summary>
        /// String fields default to empty strings rather than null, while object-typed fields stay
        /// null, bools stay false and lFilterflags stays 0 unless a caller sets them.
        /// </summary>
        public class EffortRecorder
        {
            public string strStart { get; set; }
            public string strEnd { get; set; }
            public bool fAttendanceRight { get; set; }
            public int lFilterflags { get; set; }
            public object datEnterTime { get; set; }
            public object datExitTime { get; set; }
            public object lDuration { get; set; }
            public object dblInternalCost { get; set; }
            public object dblExternalCost { get; set; }
            public object dblRemainingInternalCost { get; set; }
            public object dblRemainingExternalCost { get; set; }
            public bool fResetRemainingInternalCost { get; set; }
            public bool fResetRemainingExternalCost { get; set; }
            public object lCompletion { get; set; }
            public object lRemainingDuration { get; set; }
            public object datFTCFinishDate { get; set; }
            public object svi { get; set; }
            public string strUserID { get; set; } = "";
            public string strProjectID { get; set; } = "";
            public string strTaskID { get; set; } = "";
            public string strTaskHourID { get; set; } = "";
            public string strCostTypeID { get; set; } = "";
            public string strNoteID { get; set; } = "";
            public string strComment { get; set; } = "";
            public string strDate { get; set; } = "";
            public string strReasonID { get; set; } = "";
            public string strReasonInfo { get; set; } = "";
            public string strBookingDate { get; set; } = "";
            public string strSuperiorBookingDate { get; set; } = "";
            public string strAccount1 { get; set; } = "";
            public string strAccount2 { get; set; } = "";
            public string strAccount3 { get; set; } = "";
            public string strAttendanceID { get; set; } = "";
            public string strCulture { get; set; } = "";
            public string strViewSettingID { get; set; } = "";
            public string strVersion { get; set; } = "aXcEffortRecorder V7.1.0.0";
            public string strSetting { get; set; } = "";
            public int lOptions { get; set; } = 7;
            public string Options { get; set; } = "";
        }

        /// <summary>
        /// Every flag starts false, so a caller sets only the result sets it needs;
        /// EffortRecorderRequestResult maps just the attendance and task-hour results.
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

        #endregion
    }
}
