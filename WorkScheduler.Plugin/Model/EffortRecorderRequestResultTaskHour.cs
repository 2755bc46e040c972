/*
 * Holds one task-hour entry from a response, with the JSON names mapped onto other property names,
 * for example Project to CostUnit and ProjectID to CostUnitId. Duration is nullable, so
 * IsWorkingHour is true only when the response supplied an lDuration value.
 */
using System;
using Newtonsoft.Json;

namespace WorkScheduler.Plugin.Model
{
    internal class EffortRecorderRequestResultTaskHour
    {
        [JsonProperty("TaskHourID")]
        public Guid Guid { get; set; }

        [JsonProperty("CanEdit")]
        public bool CanEdit { get; set; }

        [JsonProperty("Comment")]
        public string Comment { get; set; }

        [JsonProperty("lDuration")]
        public long? Duration { get; set; }

        [JsonProperty("Project")]
        public string CostUnit { get; set; }

        [JsonProperty("ProjectID")]
        public Guid CostUnitId { get; set; }

        [JsonProperty("Task")]
        public string Task { get; set; }

        [JsonProperty("TaskID")]
        public Guid TaskId { get; set; }

        [JsonProperty("CostTypeID")]
        public Guid CostTypeId { get; set; }

        public bool IsWorkingHour => Duration != null;
    }
}
