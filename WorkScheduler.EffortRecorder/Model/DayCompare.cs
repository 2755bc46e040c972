/*
 * Represents one date in a comparison of working times and task hours, and sets IsNotCorrect when
 * an entry disagrees. CheckCorrectnes has to be called after the collections or their entries
 * change, because nothing here calls it on its own. A static constructor loads the default cost
 * unit once and then follows setting changes, so every instance shares it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;

namespace WorkScheduler.EffortRecorder.Model
{
    public class DayCompare : NotifyableObject
    {
        public DayCompare(DateTime date)
        {
            this.Date = date;
        }

        public DateTime Date { get; private set; }

        public void CheckCorrectnes() {
            // Flags the day for any of these: a set exporting start that differs from the exported
            // start, a nonzero time difference or different comments; or a task hour on the
            // default cost unit or with a nonzero hour difference. A null collection counts as no
            // mismatch.
            IsNotCorrect = WorkingTimes?.Any(x => (x.ExportingFrom.HasValue && (x.ExportingFrom != x.ExportedFrom)) || (x.Difference != TimeSpan.Zero) || (x.ExportingComment != x.ExportedComment)) == true ||
                           TaskHours?.Any(x => (x.CostUnitNo == DefaultCostUnit) || (x.Difference != 0)) == true;
        }

        private bool isNotCorrect_;
        public bool IsNotCorrect
        {
            get => isNotCorrect_;
            private set => SetField(ref isNotCorrect_, value, nameof(IsNotCorrect));
        }

        public ObservableCollection<DayCompareWorkingTime> WorkingTimes { get; set; }
        public ObservableCollection<DayCompareTaskHour> TaskHours { get; set; }

        private static int DefaultCostUnit;

        static DayCompare()
        {
            IApplicationConfiguration appConfig = SimpleIoc.Default.GetInstance<IApplicationConfiguration>();
            AppConfig_SettingChanged(appConfig, new SettingEventArgs(Settings.CostUnitDefault.ToString(), default, false));
            appConfig.SettingChanged += AppConfig_SettingChanged;
        }

        private static void AppConfig_SettingChanged(object sender, SettingEventArgs e)
        {
            try
            {
                if (sender is IApplicationConfiguration config)
                {
                    config.GetOptionAsString(e.SettingName, out string value);

                    if (e.SettingName == nameof(Settings.CostUnitDefault))
                    {
                        ICostUnitProvider provider = SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>().Current;
                        // Falls back to 0 when there is no provider or no cost unit matches the
                        // setting's value.
                        DefaultCostUnit = provider?.FindOverProjectnumber(value)?.Key ?? 0;
                    }
                }
            }
            catch (Exception ex)
            {
                SimpleIoc.Default.GetInstance<ILogProvider>().Error(ex);
            }
        }
    }
}
