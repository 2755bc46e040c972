/*
 * Holds one calendar day's working times and per-task data, and a date-keyed collection of such
 * days.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WorkScheduler.EffortRecorder.Model
{
    public class DayElement
    {
        public DayElement(DateTime day)
        {
            // Time of day is dropped, so two elements for one date share a key and adding both to
            // DayElements throws.
            Day = day.Date;

            WorkingTimes = new List<WorkingTime>();
            CostUnitTasks = new Dictionary<CostUnitTask, CostUnitTaskData>();
        }

        public DateTime Day { get; private set; }

        public List<WorkingTime> WorkingTimes { get; private set; }

        public Dictionary<CostUnitTask, CostUnitTaskData> CostUnitTasks { get; private set; }
    }

    public class DayElements : KeyedCollection<DateTime, DayElement>
    {
        protected override DateTime GetKeyForItem(DayElement item)
        {
            return item.Day.Date;
        }
    }
}
