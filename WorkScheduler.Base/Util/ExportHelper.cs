/*
 * Turns time-tracking items into export records: working-time segments and bookings by cost unit
 * and task, optionally adjusted to minimum-break rules. PartitionListByDate splits a flat list
 * into runs that share one date. ExportWorking, ExportWorkingDirectMove and ExportHolidayIll take
 * a sequence of items and emit results only through the two callback delegates. Both working
 * exports call the first CheckTimesForLaw overload segment by segment and carry running totals of
 * work, break and shift between calls. The second overload adjusts a single span that has one
 * break.
 */
using System.Collections;
using System.Text.RegularExpressions;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Util;

public static class ExportHelper
{
    public delegate void WriteCostUnitTask(int costUnit, int task, double duration, string comment);

    /// <summary>
    /// idx counts segments from zero within a call. till comes from GetTillTimestamp, so it can
    /// exceed 24 hours.
    /// </summary>
    public delegate void WriteWorkingTime(int idx, TimeSpan from, TimeSpan till, bool homeOffice);

    public const string SettingMakeTimesForLaw = "GeneralExport.MakeTimesForLaw";
    public const string SettingIgnoreCommentForExportProjectRegexFilter = "GeneralExport.IgnoreCommentForExportProjectRegexFilter";

    public static void PartitionListByDate(this IList elems,
        Action<DateTime, List<IExportItem>> partition, Func<bool> cancel)
    {
        PartitionListByDate(elems, partition, cancel, null);
    }

    /// <summary>
    /// Calls partition once for each run of consecutive items with the same From date, so a date
    /// that reappears later gets a second call. Items whose CostUnitCaption matches the filter are
    /// passed as CloneWithoutComment copies.
    /// </summary>
    public static void PartitionListByDate(this IList elems,
        Action<DateTime, List<IExportItem>> partition, Func<bool> cancel, Regex? ignoreCommentProjectFilter)
    {
        // An empty list never calls partition.
        if (elems.Count == 0)
        {
            return;
        }

        if (elems[0] is not IExportItem curItem)
        {
            throw new ArgumentException("Type of elements must be 'IExportItem'", nameof(elems));
        }

        var curDate = curItem.From.Date;
        var curItems = new List<IExportItem>();

        foreach (var itemObj in elems)
        {
            // Cancelling returns at once, and the run collected so far is dropped.
            if (cancel())
            {
                return;
            }

            if (curDate != ((IExportItem)itemObj).From.Date)
            {
                partition(curDate, curItems);
                curItems = new List<IExportItem>();
                curDate = ((IExportItem)itemObj).From.Date;
            }

            if (ignoreCommentProjectFilter?.IsMatch(((IExportItem)itemObj).CostUnitCaption) == true)
            {
                curItems.Add(((IExportItem)itemObj).CloneWithoutComment());
            }
            else
            {
                curItems.Add((IExportItem)itemObj);
            }
        }

        // The last run is flushed only here, because the loop flushes a run only when a new date
        // begins.
        if (curItems.Count > 0)
        {
            partition(curDate, curItems);
        }
    }

    /// <summary>
    /// Returns the break, in minutes, that must be inserted before segment startTime–endTime, given
    /// the hours already worked (workTime) and the break already taken (breakTime). A segment
    /// longer than 6 hours is cut to 6, and the excess is returned in moveNextStartTime. On entry
    /// breakTimeBefore holds the gap before the segment; on exit it holds the gap up to breakTill.
    /// When the flag is off, nothing changes and zero is returned.
    /// </summary>
    public static TimeSpan CheckTimesForLaw(bool makeTimesForLaw, ref DateTime startTime, ref DateTime endTime, DateTime? breakTill, ref double workTime, ref double breakTime, out TimeSpan moveNextStartTime, ref TimeSpan breakTimeBefore)
    {
        moveNextStartTime = TimeSpan.Zero;
        var moveTime = TimeSpan.Zero;

        if (makeTimesForLaw)
        {
            // check start/end time
            var thisWorkTime = (endTime - startTime).TotalHours;
            var nextBreakTime = (breakTill ?? endTime) - endTime;

            // rule: at least 15 minutes every 6 hours  
            var minRuleOneBreakTime = workTime > 0.0 ? 15.0 : 0.0;

            // rule: after 6 hours per day at least 30 minutes
            // rule: after 9 hours per day at least 45 minutes  
            if (thisWorkTime > 6.0)
            {
                // E.g. 08:00–15:00 is 7 hours: moveNextStartTime becomes 1 hour and endTime
                // becomes 14:00.
                moveNextStartTime = TimeSpan.FromHours(thisWorkTime - 6.0);
                endTime = endTime - moveNextStartTime;
                thisWorkTime = 6.0;
            }

            var lastWorkTime = thisWorkTime + workTime;
            var minRequiredBreakTime = 0.0;
            if (lastWorkTime > 9.0)
            {
                minRequiredBreakTime = 45.0;
            }
            else if (lastWorkTime > 6.0)
            {
                minRequiredBreakTime = 30.0;
            }

            // Break already taken counts against the daily minimum, which can drive the value
            // negative.
            minRequiredBreakTime -= breakTime * 60.0;

            var maxMinRuleBreakTime = Math.Max(minRuleOneBreakTime, minRequiredBreakTime);
            // The larger minimum, less the gap before the segment, becomes the shift. E.g. after 6
            // hours worked with no break, a 1-hour segment makes lastWorkTime 7, so 30 minutes are
            // required, and with no gap before it the result is 30 minutes.
            moveTime = TimeSpan.FromMinutes(maxMinRuleBreakTime < breakTimeBefore.TotalMinutes ? 0 : (maxMinRuleBreakTime - breakTimeBefore.TotalMinutes));

            workTime += thisWorkTime;
            breakTime += breakTimeBefore.TotalHours + moveTime.TotalHours;
            // On the next call this becomes the gap before that segment.
            breakTimeBefore = nextBreakTime;
        }

        return moveTime;
    }

    /// <summary>
    /// Makes the break of one span meet the minimum: 30 minutes above 6 hours, 45 above 9. A
    /// missing or short break is created or lengthened, and endTime moves later by the added
    /// minutes. The break is then shifted so that it starts at most 6 hours after startTime and,
    /// where possible, at most 6 hours of work follow it.
    /// </summary>
    public static void CheckTimesForLaw(bool makeTimesForLaw, ref DateTime startTime, ref DateTime? breakFrom, ref DateTime? breakTill, ref DateTime endTime)
    {
        if (makeTimesForLaw)
        {
            var wt = endTime - startTime;

            // check minimum break time
            var minBreakTime = 0.0;
            if (wt.TotalHours > 9.0)
            {
                minBreakTime = 45.0;
            }
            else if (wt.TotalHours > 6.0)
            {
                minBreakTime = 30.0;
            }

            if (minBreakTime <= 0.0)
            {
                return;
            }

            if ((breakTill == null) || (breakFrom == null))
            {
                // auto set break times (if there is no break)
                var workTs = endTime - startTime;
                // Half the total hours, truncated, plus 15 minutes when the minutes part is 30 or
                // more. E.g. 08:00–17:30 gives 12:15–13:00 with endTime 18:15.
                var hhWork = (int)Math.Truncate(workTs.TotalHours / 2.0);
                var mmWork = (workTs.Minutes / 15) / 2 * 15;
                breakFrom = startTime.Add(new TimeSpan(hhWork, mmWork, 0));
                breakTill = breakFrom.Value.AddMinutes(minBreakTime);

                endTime = endTime.AddMinutes(minBreakTime);
            }
            else
            {
                // check break times
                var breakTs = breakTill.Value - breakFrom.Value;
                if (breakTs.TotalMinutes < minBreakTime)
                {
                    var addTs = minBreakTime - breakTs.TotalMinutes;
                    breakTill = breakTill.Value.AddMinutes(addTs);
                    endTime = endTime.AddMinutes(addTs);
                }
            }

            // rule: at least 15 minutes every 6 hours  
            var ts = breakFrom.Value - startTime;
            // A negative value means the break starts more than 6 hours in, so it is moved back to
            // start exactly 6 hours in.
            var addMin = 360.0 - ts.TotalMinutes;
            if (addMin < 0)
            {
                breakFrom = breakFrom.Value.AddMinutes(addMin);
                breakTill = breakTill.Value.AddMinutes(addMin);
                return;
            }

            ts = endTime - breakTill.Value;
            // Shifts the break later by the work beyond 6 hours after it, capped at addMin. In the
            // 08:00–18:15 case, 5h15 follow the break, so nothing moves.
            var addMin2 = Math.Min(-360.0 + ts.TotalMinutes, addMin);
            if (addMin2 > 0)
            {
                breakFrom = breakFrom.Value.AddMinutes(addMin2);
                breakTill = breakTill.Value.AddMinutes(addMin2);
            }
        }
    }

    public static TimeSpan GetTillTimestamp(DateTime from, DateTime till)
    {
        // Gives till as an offset from the midnight of from. E.g. 22:00 to 01:30 the next day
        // gives 1.01:30:00. Milliseconds are dropped.
        return new TimeSpan((till.Date - from.Date).Days, till.TimeOfDay.Hours, till.TimeOfDay.Minutes, till.TimeOfDay.Seconds);
    }

    public static void ExportHolidayIll(IEnumerable<IExportItem> timeOut, double workingTime, double orgWorkingTime, WriteCostUnitTask writeCostUnitTask)
    {
        // Groups by Type, ordered by each group's earliest start. Each group books under its first
        // item's cost unit and task, with summed hours and distinct non-empty captions.
        var idOnlyOrder = timeOut.GroupBy(x => x.Type).OrderBy(x => x.Min(o => o.From.Ticks))
            .Select(x => new { CostUnitNo = x.First().CostUnit, TaskNo = x.First().Task, 
                Duration = x.Sum(o => o.Duration.TotalHours), Comment = string.Join(",", x.Select(y => y.Caption).Where(y => !string.IsNullOrEmpty(y)).Distinct()) })
            .ToList();

        // adjust max timeout => add working time if over org working time
        if (workingTime > orgWorkingTime &&
            idOnlyOrder.Sum(x => x.Duration) >= orgWorkingTime)
        {
            // E.g. an 8h holiday with workingTime 9 and orgWorkingTime 8 becomes 9h.
            var curItem = idOnlyOrder.Last();
            idOnlyOrder[idOnlyOrder.Count - 1] = new
            {
                CostUnitNo = curItem.CostUnitNo,
                TaskNo = curItem.TaskNo,
                Duration = curItem.Duration + (workingTime - orgWorkingTime),
                Comment = curItem.Comment
            };
        }

        foreach (var item in idOnlyOrder)
        {
            // Hours are handed out until workingTime runs out, and later groups are written with
            // 0. E.g. a workingTime of 8 over groups of 5 and 5 writes 5 and then 3.
            var thisWorkTime = Math.Min(workingTime, item.Duration);
            writeCostUnitTask(item.CostUnitNo, item.TaskNo, thisWorkTime, item.Comment);
            workingTime -= thisWorkTime;
        }
    }

    public static void ExportWorking(IEnumerable<IExportItem> workTimes, bool makeTimesForLaw, bool useCommentForGrouping, WriteWorkingTime writeWorkingTime, WriteCostUnitTask writeCostUnitTask)
    {
        // First throws on an empty sequence. Items are walked in the given order.
        var startTime = workTimes.First().From;
        var endTime = startTime;
        var workHour = 0.0;
        var breakHour = 0.0;
        TimeSpan breakTimeBefore = TimeSpan.Zero;
        var idx = 0;
        var moveTime = TimeSpan.Zero;
        var homeOffice = false;

        // Writes the segment shifted by earlier inserted breaks. The break this segment needs
        // shifts only the segments after it.
        void fillTime(DateTime? breakTill)
        {
            TimeSpan breakMove = CheckTimesForLaw(makeTimesForLaw, ref startTime, ref endTime, breakTill, ref workHour, ref breakHour, out var moveNextStart, ref breakTimeBefore);
            writeWorkingTime(idx++, startTime.TimeOfDay + moveTime, GetTillTimestamp(startTime, endTime) + moveTime, homeOffice);
            moveTime += breakMove;
            // A segment cut at 6 hours passes its excess to the next one, so no worked time is
            // lost.
            startTime = breakTill == null ? endTime : breakTill.Value - moveNextStart;
            homeOffice = false;
        }

        foreach (var item in workTimes)
        {
            if (endTime != item.From)
            {
                fillTime(item.From);
            }

            endTime = item.Till;
            homeOffice |= item.HomeOffice;
        }

        var fillTill = endTime;
        var fillHomeOffice = homeOffice;
        // Each pass may cut another 6 hours, so the tail repeats with endTime and the flag
        // restored until it is used up.
        while (startTime != endTime)
        {
            fillTime(null);
            endTime = fillTill;
            homeOffice = fillHomeOffice;
        }

        // Bookings use raw durations, unaffected by the shifts.
        var groupItems = workTimes.GroupBy(x => new { x.CostUnit, x.Task, Comment = useCommentForGrouping ? x.Caption : string.Empty });
        foreach (var item in groupItems)
        {
            writeCostUnitTask(item.Key.CostUnit, item.Key.Task, item.Sum(x => x.Duration.TotalHours), string.Join(",", item.Select(x => x.Caption).Where(x => !string.IsNullOrEmpty(x)).Distinct()));
        }
    }

    /// <summary>
    /// Works like ExportWorking, except that each segment is also shifted by its own inserted
    /// break.
    /// </summary>
    public static void ExportWorkingDirectMove(IEnumerable<IExportItem> workTimes, bool makeTimesForLaw, bool useCommentForGrouping, WriteWorkingTime writeWorkingTime, WriteCostUnitTask writeCostUnitTask)
    {
        var startTime = workTimes.First().From;
        var endTime = startTime;
        var workHour = 0.0;
        var breakHour = 0.0;
        TimeSpan breakTimeBefore = TimeSpan.Zero;
        var idx = 0;
        var moveTime = TimeSpan.Zero;
        var homeOffice = false;

        void fillTime(IExportItem? item)
        {
            TimeSpan breakMove = CheckTimesForLaw(makeTimesForLaw, ref startTime, ref endTime, item?.From, ref workHour, ref breakHour, out var moveNextStart, ref breakTimeBefore);
            writeWorkingTime(
                idx++,
                startTime.TimeOfDay + moveTime + breakMove,
                GetTillTimestamp(startTime, endTime) + moveTime + breakMove, homeOffice);
            // breakTimeBefore now holds the following gap, so later segments move only when the
            // shift exceeds that gap.
            if (breakMove > breakTimeBefore)
            {
                moveTime += breakMove;
            }

            homeOffice = false;
            startTime = item == null ? endTime : item.From - moveNextStart;
        }

        foreach (var item in workTimes)
        {
            if (endTime != item.From)
            {
                fillTime(item);
            }

            endTime = item.Till;
            homeOffice |= item.HomeOffice;
        }

        var fillTill = endTime;
        var fillHomeOffice = homeOffice;
        while (startTime != endTime)
        {
            fillTime(null);
            endTime = fillTill;
            homeOffice = fillHomeOffice;
        }

        var groupItems = workTimes.GroupBy(x => new { x.CostUnit, x.Task, Comment = useCommentForGrouping ? x.Caption : string.Empty });
        foreach (var item in groupItems)
        {
            writeCostUnitTask(item.Key.CostUnit, item.Key.Task, item.Sum(x => x.Duration.TotalHours), string.Join(",", item.Select(x => x.Caption).Where(x => !string.IsNullOrEmpty(x)).Distinct()));
        }
    }
}
