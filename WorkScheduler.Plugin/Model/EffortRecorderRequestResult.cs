/*
 * Receives a query response: attendance results map to WorkingTimes and task-hour results to
 * TaskHours, and a list stays null when its result is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WorkScheduler.Plugin.Model
{
    internal class EffortRecorderRequestResult
    {
        [JsonProperty("GetAttendancesResult")]
        public List<EffortRecorderRequestResultWorkingTime> WorkingTimes { get; set; }

        [JsonProperty("GetTaskHoursResult")]
        public List<EffortRecorderRequestResultTaskHour> TaskHours { get; set; }
    }
}
