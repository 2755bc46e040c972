/*
 * Describes one task-hour booking to send: public properties hold the request fields, while
 * internal fields keep local data such as IDs, descriptions, edit state and a duration difference.
 * The constructor formats the date and records the duration. SetGuids must be called to fill
 * strTaskID and strCostTypeID, which otherwise stay empty because their setters are private.
 */
using System;
using WorkScheduler.Plugin.Common;

namespace WorkScheduler.Plugin.Model
{
    internal class EffortRecorderTaskHour
    {
        public string strUserID { get; set; } = "";
        public string strTaskHourID { get; set; } = "";
        public string strTaskID { get; private set; } = "";
        public string strCostTypeID { get; private set; } = "";
        public string strNoteID { get; set; } = "";
        public string strComment { get; set; } = "";
        public bool fResetRemainingInternalCost { get; set; } = true;
        public bool fResetRemainingExternalCost { get; set; } = true;
        public long lOptions { get; set; } = 7;
        public string Options { get; set; } = "mandant:|";
        internal int CostUnit;
        internal int Task;
        internal Guid CostUnitID;
        internal Guid TaskID;
        internal Guid CostTypeID;
        internal string CostUnitDescription;
        internal string TaskHourDescription;
        internal bool CanEdit = true;
        internal long DifferenceDuration;

        public EffortRecorderTaskHour(DateTime date, long? duration)
        {
            strDate = EffortRecorderFacade.ToDateTimeString(date);
            lDuration = duration;
            // The difference starts as the whole duration, or 0 when none is given; for example, a
            // duration of 90 gives 90 and null gives 0.
            DifferenceDuration = lDuration ?? 0;
        }

        public string strDate { get; set; }
        public string datEnterTime { get; set; }
        public string datExitTime { get; set; }
        public long? lDuration { get; set; }
        public double? dblInternalCost { get; set; }
        public double? dblExternalCost { get; set; }
        public double? dblRemainingInternalCost { get; set; }
        public double? dblRemainingExternalCost { get; set; }
        public long? lCompletion { get; set; }
        public long? lRemainingDuration { get; set; }
        public string datFTCFinishDate { get; set; }
        public string svi { get; set; }

        /// <summary>
        /// Returns the same instance so the call can be chained after the constructor; CostUnitID
        /// is stored, but unlike the task and cost-type IDs it gets no string form.
        /// </summary>
        internal EffortRecorderTaskHour SetGuids(Guid costUnitId, Guid taskId, Guid costTypeId)
        {
            CostUnitID = costUnitId;
            TaskID = taskId;
            CostTypeID = costTypeId;
            strTaskID = EffortRecorderFacade.ToGuidString(TaskID);
            strCostTypeID = EffortRecorderFacade.ToGuidString(CostTypeID);

            return this;
        }
    }
}
