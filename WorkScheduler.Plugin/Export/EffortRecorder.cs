/*
 * Turns each exported day's time items into per-day records of working times and cost-unit/task
 * bookings, and shows the collected records in a view when the export ends. Connect empties
 * DayElements, ExportOneDay calls fill it through GetTryDate, and Disconnect opens the view, so
 * that order matters. SetWorkingTimes replaces the weekday hour tables that ExportOneDay uses both
 * as a booking budget and as a top-up threshold. Ill or holiday items end a day early, normal and
 * math items are booked per cost unit and task within the budget, and home-office items are merged
 * into contiguous spans that pass through ExportHelper.CheckTimesForLaw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkScheduler.Base.Interface;
using WorkScheduler.Model;
using WorkScheduler.Plugin.Common;
using WorkScheduler.Plugin.Model;
using WorkScheduler.Plugin.View;
using WorkScheduler.Base.Common.Auxiliary;

namespace WorkScheduler.Plugin.Export
{
  public class EffortRecorder : AExport, IExportProviderWorkingTime
  {
    internal const string c_PluginName = "EffortRecorder";
    protected IShowWindow ShowWindow { get; private set; }
    protected string HomeOfficeCaption { get; private set; } = "HO";

    /// <summary>
    /// Booking budget per weekday; after SetWorkingTimes with averaging enabled, every weekday with
    /// positive hours holds the same average.
    /// </summary>
    private IDictionary<DayOfWeek, double> calcWorkingTimes_
      = new Dictionary<DayOfWeek, double>()
      {
        { DayOfWeek.Monday, 8 },
        { DayOfWeek.Tuesday, 8 },
        { DayOfWeek.Wednesday, 8 },
        { DayOfWeek.Thursday, 8 },
        { DayOfWeek.Friday, 8 },
        { DayOfWeek.Saturday, 0 },
        { DayOfWeek.Sunday, 0 }
      };

    /// <summary>
    /// Unaveraged hours per weekday; when the budget exceeds these, ExportOneDay tops up the last
    /// booking by the difference.
    /// </summary>
    private IDictionary<DayOfWeek, double> orgWorkingTimes_
      = new Dictionary<DayOfWeek, double>()
      {
        { DayOfWeek.Monday, 8 },
        { DayOfWeek.Tuesday, 8 },
        { DayOfWeek.Wednesday, 8 },
        { DayOfWeek.Thursday, 8 },
        { DayOfWeek.Friday, 8 },
        { DayOfWeek.Saturday, 0 },
        { DayOfWeek.Sunday, 0 }
      };

    /// <summary>
    /// Configuration key whose value replaces the default home-office caption in the constructor.
    /// </summary>
    public const string SettingHomeOfficeComment = "EffortRecorder.HomeOfficeComment";

    public EffortRecorder(
        IApplicationConfiguration applicationConfiguration,
        IShowWindow showWindow)
      : base(applicationConfiguration)
    {
      ShowWindow = showWindow ?? throw new ArgumentNullException(nameof(showWindow));

      // These seeded entries last only until Connect, which clears the collection.
      DayElements = new DayElements {
        new DayElement(new DateTime(2000, 1, 1)),
        new DayElement(new DateTime(2000, 1, 2)),
        new DayElement(new DateTime(2000, 1, 3)),
        new DayElement(new DateTime(2000, 1, 4)),
        new DayElement(new DateTime(2000, 1, 5)) };

      // Whatever the option returns replaces the "HO" default, so an unset option changes the
      // caption too.
      HomeOfficeCaption = ApplicationConfiguration.GetOptionAsString(SettingHomeOfficeComment);
    }

    public DayElements DayElements { get; }

    /// <summary>
    /// Normalizes to midnight and adds a missing day, so items exported for the same date in
    /// several calls land on one DayElement.
    /// </summary>
    private DayElement GetTryDate(DateTime getDate)
    {
      var date = getDate.Date;

      if (!DayElements.Contains(date))
        DayElements.Add(new DayElement(date));

      return DayElements[date];
    }

    /// <summary>
    /// Counts whole days from the start date, so an end after midnight keeps its offset: 22:00 to
    /// 01:30 the next day gives 1 day 01:30, i.e. 25:30; milliseconds are dropped.
    /// </summary>
    private TimeSpan GetTillTimestamp(DateTime from, DateTime till)
      => new TimeSpan(
        (till.Date - from.Date).Days,
        till.TimeOfDay.Hours,
        till.TimeOfDay.Minutes,
        till.TimeOfDay.Seconds);

    public override String PluginName => c_PluginName;


    public override Boolean OnConnectionStringChanged() => true;

    public override Boolean Connect()
    {
      DayElements.Clear();
      isConnected_ = true;
      isCancel_ = false;
      return true;
    }

    public override void Disconnect()
    {
      // The view opens only when isCancel_ is unset; Connect resets it for each run.
      if (!isCancel_)
        ShowWindow.Show(
          this,
          Base.Localization.ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", "EffortRecorder.Title"),
          PluginName,
          new EffortRecorderView(),
          800,
          600,
          null);

      isConnected_ = false;
    }

    #region IExportProviderWorkingTime

    /// <summary>
    /// Gets using averaging is working time for online
    /// for backwards-compatibility set to 'false'
    /// the set value take effect on SetWorkingTimes() only
    /// </summary>
    protected virtual Boolean UseAveragingWorkingTimes
    {
      get
      {
        // A missing or unparsable option reads as false.
        return Boolean.TryParse(
          ApplicationConfiguration.GetOptionAsString("EffortRecorderOnline.AveragingWorkHour"),
          out Boolean b) && b;
      }
    }

    /// <summary>
    /// When true, home-office items are grouped by caption as well; otherwise the caption is
    /// blanked and only cost unit and task separate groups.
    /// </summary>
    protected virtual Boolean UseCommentForGroupProjectAndTask
    {
      get
      {
        return Boolean.TryParse(
          ApplicationConfiguration.GetOptionAsString("EffortRecorderOnline.UseCommentForGroupProjectAndTask"),
          out Boolean b) && b;
      }
    }

    /// <summary>
    /// Sets the daily target working hours to calculate
    /// the affiliation to project and tasks
    /// default value is 8h for from monday to friday
    /// </summary>
    /// <param name="workingTimes">key dayofweek value hours</param>
    public virtual void SetWorkingTimes(IDictionary<DayOfWeek, Double> workingTimes)
    {
      var useAveraging = UseAveragingWorkingTimes;
      // Divides by the count of positive days, not seven: Mon–Thu 8 and Fri 6 give 38 / 5 = 7.6.
      // Math.Max keeps an empty or all-zero table at 0 / 1 = 0.
      var avgValue = workingTimes.Sum(x => x.Value) / Math.Max(1, workingTimes.Count(x => x.Value > 0));

      // A weekday absent from the supplied table makes the later lookup in ExportOneDay throw
      // KeyNotFoundException.
      calcWorkingTimes_ = workingTimes.ToDictionary(
        x => x.Key,
        v => useAveraging && v.Value > 0 ? avgValue : v.Value);

      orgWorkingTimes_ = workingTimes.ToDictionary(
        x => x.Key,
        x => x.Value);
    }

    #endregion

    protected override void ExportOneDay(DateTime exportDate, List<TimeItem> elems)
    {
      var dayElem = GetTryDate(exportDate);

      // The day of the month serves as the progress value.
      RaiseProgressChanged(exportDate.Day, $"Export: {exportDate}");

      // The first ill or holiday item wins; one timeless entry with its caption is recorded and
      // the day gets no bookings or home-office entries.
      var holidayOrIllItem = elems.FirstOrDefault(x =>
        x.Type == TimeItemTypes.Ill ||
        x.Type == TimeItemTypes.Holiday);

      if (holidayOrIllItem != null)
      {
        SetWorkingTime(ref dayElem, 0, null, null, holidayOrIllItem.Caption);
        return;
      }

      var timeElems = elems
        .Where(x => x.Type == TimeItemTypes.Normal ||
                  x.Type == TimeItemTypes.Math).ToList();

      if (timeElems.Count > 0)
      {
        // Remaining hours to hand out; weekends with 0 still book each group, but with 0 hours.
        var useableHours = calcWorkingTimes_[exportDate.DayOfWeek];

        // Items are grouped by cost unit and task, so each group books to its own pair. Groups
        // are ordered by their earliest start.
        var costUnits = timeElems
          .GroupBy(x => new { x.CostUnit, x.Task })
          .OrderBy(x => x.Min(o => o.From.Ticks))
          .Select(x => new Tuple<CostUnitTask, Double, String>(
            new CostUnitTask(x.First().CostUnit, x.First().Task),
            x.Sum(o => o.Duration.TotalHours),
            String.Join(",", x.Select(y => y.Caption).Where(y => !String.IsNullOrEmpty(y)).Distinct()))).ToList();

        var workHour = orgWorkingTimes_[exportDate.DayOfWeek];

        // Friday raw 6, averaged 7.6, groups 4 and 2.5: total 6.5 reaches 6, so the last becomes
        // 4.1; the loop then books 4 and min(3.6, 4.1) = 3.6, which totals 7.6.
        if (useableHours > workHour)
        {
          if (costUnits.Sum(x => x.Item2) >= workHour)
          {
            var lastElem = costUnits.Last();

            costUnits[costUnits.Count - 1] = Tuple.Create(
              lastElem.Item1,
              lastElem.Item2 + (useableHours - workHour),
              lastElem.Item3);
          }
        }

        foreach (var item in costUnits)
        {
          // Each group takes at most what is left, so once the budget is spent later groups are
          // booked with 0.
          var value = Math.Min(useableHours, item.Item2);

          SetCostUnitTask(ref dayElem, item.Item1, value, item.Item3);

          useableHours -= value;
        }
      }

      var homeOfficeTimes = elems
        .Where(x => x.Type == TimeItemTypes.HomeOffice)
        .OrderBy(x => x.From)
        .ToList();

      if (homeOfficeTimes.Count > 0)
      {
        // Current merged span, whether any of its items is flagged home office, the entry index,
        // and the shift accumulated from law checks.
        var lastEntryFrom = homeOfficeTimes.First().From;
        var lastEntryTill = lastEntryFrom;
        Boolean homeOffice = false;
        var idx = 0;
        var modSum = TimeSpan.Zero;

        //fusion without break and no homeOffice to one entry
        Double lastPosModDur = 0;
        Double lastNegModDur = 0;

        foreach (var item in homeOfficeTimes)
        {
          // A gap closes the span: CheckTimesForLaw may move its bounds through ref and returns a
          // shift added to later entries plus a modifier subtracted from the next start.
          if (lastEntryTill != item.From)
          {
            var fromTill = ExportHelper.CheckTimesForLaw(
              makeTimesForLaw_,
              ref lastEntryFrom,
              ref lastEntryTill,
              item.From,
              ref lastPosModDur,
              ref lastNegModDur,
              out TimeSpan modifier);

            // Both ends carry modSum, so shifts from earlier spans push later entries.
            SetWorkingTime(ref dayElem,
              idx,
              lastEntryFrom.TimeOfDay + modSum,
              GetTillTimestamp(lastEntryFrom, lastEntryTill) + modSum,
              homeOffice ? HomeOfficeCaption : "");

            ++idx;
            modSum += fromTill;

            lastEntryFrom = item.From - modifier;
            homeOffice = false;
          }

          lastEntryTill = item.Till;
          // The flag collects over touching items and is reset at each gap.
          homeOffice |= item.HomeOffice;
        }

        // The final end is kept because the law check may cut the last span short.
        var saveLastEntryTill = lastEntryTill;

        // The last span may be written in pieces; each cut restarts from the cut point to the
        // saved end until start and end meet.
        while (lastEntryFrom != lastEntryTill)
        {
          var fromTill = ExportHelper.CheckTimesForLaw(
            makeTimesForLaw_,
            ref lastEntryFrom,
            ref lastEntryTill,
            null,
            ref lastPosModDur,
            ref lastNegModDur,
            out TimeSpan modifier);

          //check if there is no modifier (for work beyond midnight law for example)
          if (saveLastEntryTill == lastEntryTill)
          {
            // With the end unchanged, the shift applies to this entry itself rather than to later
            // ones.
            modSum = modSum.Add(fromTill);
            fromTill = TimeSpan.Zero;
          }

          SetWorkingTime(ref dayElem,
            idx,
            lastEntryFrom.TimeOfDay + modSum,
            GetTillTimestamp(lastEntryFrom, lastEntryTill) + modSum,
            homeOffice ? HomeOfficeCaption : "");

          ++idx;

          modSum = modSum.Add(fromTill);

          lastEntryFrom = lastEntryTill;
          lastEntryTill = saveLastEntryTill;
        }

        // Home-office durations are summed without the budget cap; a key equal to one booked above
        // replaces that booking, since SetCostUnitTask assigns by key.
        foreach (var item in homeOfficeTimes
          .GroupBy(x => new CostUnitTask(x.CostUnit, x.Task)
          {
            Caption = UseCommentForGroupProjectAndTask ? x.Caption : String.Empty,
            CostUnitCaption = x.CostUnitCaption,
            TaskCaption = x.TaskCaption
          }))
        {
          SetCostUnitTask(ref dayElem,
            item.Key,
            item.Sum(x => x.Duration.TotalHours),
            String.Join(",", item.Select(x => x.Caption).Where(x => !String.IsNullOrEmpty(x)).Distinct()));
        }
      }
    }

    /// <summary>
    /// Sets the working time on one day without cost units
    /// </summary>
    /// <param name="idx">Index of working time</param>
    /// <param name="from">Clock time start (hour:minutes:seconds) or null</param>
    /// <param name="till">Clock time end (hour:minutes:seconds) or null</param>
    protected virtual void SetWorkingTime(ref DayElement dayElem, int idx, TimeSpan? from, TimeSpan? till, String comments)
    {
      // idx is ignored here, so entries keep call order; overrides can use it.
      dayElem.WorkingTimes.Add(new WorkingTime(from, till, comments));
    }

    /// <summary>
    /// Sets the working time on one day without cost units
    /// </summary>
    /// <param name="idx">Index of working time</param>
    /// <param name="from">Clock time start (hour:minutes:seconds)</param>
    /// <param name="till">Clock time end (hour:minutes:seconds)</param>
    protected virtual void SetWorkingTime(ref DayElement dayElem, int idx, TimeSpan from, TimeSpan till)
          => SetWorkingTime(ref dayElem, idx, from, till, null);

    /// <summary>
    /// Assignment by key means the last booking for a cost unit and task wins.
    /// </summary>
    protected virtual void SetCostUnitTask(
      ref DayElement dayElem,
      CostUnitTask costUnit,
      double duration,
      string comments)
    => dayElem.CostUnitTasks[costUnit] = new CostUnitTaskData { Duration = duration, Comments = comments };

    /// <summary>
    /// The base class's per-item hooks are not used by this exporter; any call to them fails.
    /// </summary>
    protected override void SetCostUnit(DateTime exportDate, int costUnit, double timeInHour)
    {
      throw new NotSupportedException();
    }

    protected override void SetHoliday(DateTime exportDate, int costUnit)
    {
      throw new NotSupportedException();
    }

    protected override void SetIll(DateTime exportDate, int costUnit)
    {
      throw new NotSupportedException();
    }

    protected override void SetTimes(DateTime exportDate, DateTime startDate, DateTime? startBreak, DateTime? stopBreak, DateTime stopDate)
    {
      throw new NotSupportedException();
    }

    protected static Exception EnrichException(Exception exc, DateTime date)
      => exc.EnrichException(date.ToDateTimeString(), -1, -1);

    /// <summary>
    /// Each overload attaches the date and whatever cost unit, task and identifier details it has
    /// to the exception through the shared extension.
    /// </summary>
    internal static Exception EnrichException(
      Exception exc,
      EffortRecorderTaskHour taskHour)
      => exc.EnrichException(
        taskHour.strDate,
        taskHour.CostUnit,
        taskHour.Task,
        taskHour.CostUnitID,
        taskHour.TaskID,
        taskHour.CostTypeID);

    protected static Exception EnrichException(Exception exc, DateTime date, CostUnitTask costUnit)
          => exc.EnrichException(
        date.ToDateTimeString(),
        costUnit.CostUnit,
        costUnit.Task);
  }
}
