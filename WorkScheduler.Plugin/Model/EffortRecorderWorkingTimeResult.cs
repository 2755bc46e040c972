/*
 * Receives an attendance booking response: the attendance ID as a string, plus a comment.
 */
using Newtonsoft.Json;

namespace WorkScheduler.Plugin.Model
{
    internal class EffortRecorderWorkingTimeResult
    {
        [JsonProperty("AttendanceID")]
        public string AttendanceID { get; set; }        
        public string Comment { get; set; }
    }
}
