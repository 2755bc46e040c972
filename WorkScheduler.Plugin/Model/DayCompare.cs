/*
 * Holds one day's comparison of working times and task hours between the values being exported and
 * those already exported, and flags the day when they disagree. A static default cost unit number
 * marks task hours that still use the default. The configuration's SettingChanged event keeps that
 * number current.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Plugin.Model
{
  public class DayCompare : NotifyableObject
  {
    public DayCompare (DateTime date)
    {
      Date = date;
    }

    public DateTime Date { get; private set; }

    private static int DefaultCostUnit;

    /// <summary>
    /// Runs once before the type is first used. It primes DefaultCostUnit by calling the handler as
    /// if CostUnitDefault had just changed, then subscribes so that later changes update it.
    /// </summary>
    static DayCompare ()
    {
      var appConfig = SimpleIoc.Default.GetInstance<IApplicationConfiguration>();
      AppConfig_SettingChanged (appConfig, new SettingEventArgs (WorkScheduler.Base.Model.Settings.CostUnitDefault.ToString(), null, false));
      appConfig.SettingChanged += AppConfig_SettingChanged;
    }

    /// <summary>
    /// Acts only on CostUnitDefault, and other setting names are read and ignored. Errors are
    /// logged and leave DefaultCostUnit unchanged.
    /// </summary>
    private static void AppConfig_SettingChanged (object sender, SettingEventArgs e)
    {
      try
      {
        var appConfig = (IApplicationConfiguration)sender;

        appConfig.GetOptionAsString (e.SettingName, out var result);

        if (e.SettingName == WorkScheduler.Base.Model.Settings.CostUnitDefault.ToString())
        {
          DefaultCostUnit = SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>().Current.FindOverProjectnumber (result).Key;
        }
      }
      catch (Exception ex)
      {
        SimpleIoc.Default.GetInstance<LogProviderProxy>().WriteError (ex);
      }
    }

    /// <summary>
    /// A day is not correct when any working time has a set ExportingFrom that differs from
    /// ExportedFrom, a non-zero Difference or differing comments. It is also not correct when any
    /// task hour is booked on the default cost unit or has a non-zero Difference.
    /// </summary>
    public void CheckCorrectnes ()
    {
      IsNotCorrect =
        WorkingTimes.Any (x => ((x.ExportingFrom.HasValue && (x.ExportingFrom != x.ExportedFrom)) || (x.Difference != TimeSpan.Zero)) || (x.ExportingComment != x.ExportedComment)) ||
        TaskHours.Any (x => x.CostUnitNo == DefaultCostUnit || x.Difference != 0);
    }

    #region IsNotCorrect

    private bool isNotCorrect_ = false;

    public bool IsNotCorrect
    {
      get { return isNotCorrect_; }
      private set { SetField (ref isNotCorrect_, value); }
    }

    #endregion IsNotCorrect

    #region WorkingTimes

    public ObservableCollection<DayCompareWorkingTime> WorkingTimes { get; set; }

    #endregion WorkingTimes

    #region ChargeLists

    public ObservableCollection<DayCompareTaskHour> TaskHours { get; set; }

    #endregion ChargeLists

  }
}
