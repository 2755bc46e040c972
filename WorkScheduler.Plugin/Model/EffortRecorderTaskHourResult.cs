/*
 * Receives a booking response: the task-hour ID as a string, plus a comment.
 */
using Newtonsoft.Json;

namespace WorkScheduler.Plugin.Model
{
    internal class EffortRecorderTaskHourResult
    {
        [JsonProperty("TaskHourID")]
        public string TaskHourID { get; set; }
        public string Comment { get; set; }
    }
}
