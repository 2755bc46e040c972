/*
 * Holds one attendance entry from a response; the enter and exit times are nullable, but Duration
 * is a non-nullable long, so a missing lDuration deserializes to 0.
 */
using System;
using Newtonsoft.Json;

namespace WorkScheduler.Plugin.Model
{
    internal class EffortRecorderRequestResultWorkingTime
    {
        [JsonProperty("AttendanceID")]
        public Guid Guid { get; set; }

        [JsonProperty("CanEdit")]
        public bool CanEdit { get; set; }

        [JsonProperty("lDuration")]
        public long Duration { get; set; }

        [JsonProperty("tiEnter")]
        public DateTime? From { get; set; }

        [JsonProperty("tiExit")]
        public DateTime? Till { get; set; }

        [JsonProperty("Comment")]
        public string Comment { get; set; }
    }
}
