/*
 * Groups one calendar day's working times and per-task data; the constructor keeps only the date
 * part of the given value and starts both collections empty.
 */
using System;
using System.Collections.Generic;

namespace WorkScheduler.Plugin.Model
{
    public class DayElement
    {
        public DayElement(DateTime day)
        {
            Day = day.Date;
            WorkingTimes = new List<WorkingTime>();
            CostUnitTasks = new Dictionary<CostUnitTask, CostUnitTaskData>();
        }

        public DateTime Day { get; private set; }

        public List<WorkingTime> WorkingTimes { get; private set; }

        public Dictionary<CostUnitTask, CostUnitTaskData> CostUnitTasks { get; private set; }
    }
}
