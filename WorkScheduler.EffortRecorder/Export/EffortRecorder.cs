/*
 * Collects exported time items into per-day DayElement records in DayElements and then shows them
 * in an EffortRecorderView window. A run goes Connect, then ExportMonth or ExportWeek, then
 * Disconnect. Connect resets state and closes this plugin's window. The export methods clear the
 * days again and hand the items to ExportHelper.PartitionListByDate, which calls ExportOneDay with
 * a date and that date's items. Disconnect shows the window unless Cancel was called.
 * Configuration settings decide the law-conforming times, the averaging of working hours, comment
 * usage and the home office caption.
 */
using System.Windows;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Common.Auxiliary;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Util;
using WorkScheduler.EffortRecorder.Common;
using WorkScheduler.EffortRecorder.Model;
using WorkScheduler.EffortRecorder.View;

namespace WorkScheduler.EffortRecorder.Export
{
    public class EffortRecorder : NotifyableObject, IExportProvider, IExportProviderWorkingTime, IExportProviderWeek
    {
        /// <summary>
        /// Read only once, in the constructor; the SettingChanged handler does not react to this
        /// key, so a later change takes effect only in a new instance.
        /// </summary>
        public const string SettingHomeOfficeComment = "EffortRecorder.HomeOfficeComment";
        /// <summary>
        /// Connect sets isConnected_ and clears isCancel_. Cancel sets isCancel_, which stops date
        /// partitioning through the export lambdas and keeps Disconnect from opening the window.
        /// </summary>
        protected bool isConnected_ = false;
        protected bool isCancel_ = false;

        protected IApplicationConfiguration ApplicationConfiguration { get; private set; }
        protected IShowWindow ShowWindow { get; private set; }
        /// <summary>
        /// Overwritten in the constructor from configuration, so this default matters only until
        /// then.
        /// </summary>
        protected bool makeTimesForLaw_ = true;
        protected string HomeOfficeCaption { get; private set; } = "HO";



        public EffortRecorder(IApplicationConfiguration applicationConfiguration, IShowWindow showWindow)
        {
            this.ApplicationConfiguration = applicationConfiguration ?? throw new ArgumentNullException(nameof(applicationConfiguration));
            this.ShowWindow = showWindow ?? throw new ArgumentNullException(nameof(showWindow));

            this.ApplicationConfiguration.SettingChanged += this.ApplicationConfiguration_SettingChanged;
            // Calls the handler directly so the current value is applied at once, not just on
            // later changes.
            this.ApplicationConfiguration_SettingChanged(this.ApplicationConfiguration, new SettingEventArgs("GeneralExport.MakeTimesForLaw", applicationConfiguration.GetOptionAsString("GeneralExport.MakeTimesForLaw"), false));

            // These five fixed dates in January 2000 are removed by Connect and PreExportRange, so
            // they are only visible before the first export.
            this.DayElements = new DayElements
            {
                new DayElement(new DateTime(2000, 1, 1)),
                new DayElement(new DateTime(2000, 1, 2)),
                new DayElement(new DateTime(2000, 1, 3)),
                new DayElement(new DateTime(2000, 1, 4)),
                new DayElement(new DateTime(2000, 1, 5))
            };

            this.HomeOfficeCaption = this.ApplicationConfiguration.GetOptionAsString(SettingHomeOfficeComment);
        }

        protected virtual void ApplicationConfiguration_SettingChanged(object? sender, SettingEventArgs e)
        {
            if (e.SettingName == "GeneralExport.MakeTimesForLaw")
            {
                // Only a value that bool.TryParse accepts as true, such as "true" or "True",
                // enables the option; null, empty or any other text gives false.
                this.makeTimesForLaw_ = bool.TryParse(e.NewValue, out bool val) && val;
            }
        }

        protected override void OnDispose(bool disposing)
        {
            GC.SuppressFinalize(this);
        }

        string caption_ = String.Empty;
        /// <summary>
        /// Set at the end of each export: a year-month text for ExportMonth and a "#week year"
        /// label for ExportWeek.
        /// </summary>
        public string Caption
        {
            get => this.caption_;
            set => this.SetField(ref this.caption_, value, nameof(Caption));
        }

        public DayElements DayElements { get; }

        internal const string c_PluginName = "EffortRecorder";

        public virtual string PluginName => c_PluginName;

        public virtual bool Connect()
        {
            this.DayElements.Clear();

            this.isConnected_ = true;
            this.isCancel_ = false;

            // Closes any window already open for this plugin before new days are collected.
            this.ShowWindow.Close(false, PluginName);
            return true;
        }

        public virtual void Disconnect()
        {
            if (!this.isCancel_)
            {
                // The window is opened only after collection finishes, with this instance and a
                // fresh view, at 800 by 600.
                this.ShowWindow.Show(this,
                    ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", "EffortRecorder.Title"),
                    PluginName,
                    new EffortRecorderView(),
                        800, 600);
            }
            this.isConnected_ = false;
        }

        public virtual bool IsConnected() => this.isConnected_;

        public virtual void Cancel()
        {
            this.isCancel_ = true;
        }

        protected void RaiseProgressChanged(int exportedDay, string statusMsg)
        {
            this.ProgressChanged?.Invoke(this, new ExportProgressEventArgs(exportedDay, statusMsg));
        }

        public event EventHandler<ExportProgressEventArgs>? ProgressChanged;

        public void ExportMonth(int month, int year, System.Collections.IList elems)
        {
            DateTime start = new DateTime(year, month, 1);
            // The end is exclusive: month 2, year 2024 gives start Feb 1 and end Mar 1.
            DateTime end = start.AddMonths(1);

            this.PreExportRange(start, end, elems);

            // The cancel delegate reads isCancel_ on each call, so a Cancel during the export is
            // seen right away.
            ExportHelper.PartitionListByDate(elems, this.ExportOneDay, () => this.isCancel_);
            this.PostExportRange(start, end, elems);

            // The midpoint keeps the caption inside the month: Feb 1 plus half of 29 days is Feb
            // 15, 12:00. The "Y" format then gives the culture's year-month pattern.
            DateTime captionDate = start + (end - start) / 2;
            this.Caption = captionDate.Date.ToString("Y");
        }

        public void ExportWeek(DateTime weekStart, System.Collections.IList elems)
        {
            DateTime end = weekStart.AddDays(7);

            this.PreExportRange(weekStart, end, elems);

            ExportHelper.PartitionListByDate(elems, this.ExportOneDay, () => this.isCancel_);
            this.PostExportRange(weekStart, end, elems);

            // With weekStart on a Monday, AddDays(5) is Saturday, and its week and year form a
            // caption such as "#52 2024".
            DateUtils.CalendarWeek cw = DateUtils.GetCalenderWeek(weekStart.AddDays(5));     // We export the days Mon-Fri. Saturday belongs to this week (and not the next)
            this.Caption = $"#{cw.Week} {cw.Year}";
        }

        protected virtual void PreExportRange(DateTime from, DateTime till, System.Collections.IList elems)
        {
            // Clears the days from any earlier export so they do not mix with this range;
            // overrides that keep this behaviour must still clear.
            this.DayElements.Clear();
        }

        /// <summary>
        /// Empty hook that overrides can use after all days are exported.
        /// </summary>
        protected virtual void PostExportRange(DateTime from, DateTime till, System.Collections.IList elems)
        {
        }

        /// <summary>
        /// Drops the time of day, so all items of one date share one DayElement. The element is
        /// created on first use, and later calls return the same element.
        /// </summary>
        DayElement GetTryDate(DateTime getDate)
        {
            DateTime date = getDate.Date;
            if (!this.DayElements.Contains(date))
                this.DayElements.Add(new DayElement(date));

            return this.DayElements[date];
        }

        /// <summary>
        /// Read from configuration on every access, so a change applies to the next SetWorkingTimes
        /// call.
        /// </summary>
        protected virtual bool UseAveragingWorkingTimes
        {
            get
            {
                return bool.TryParse(this.ApplicationConfiguration.GetOptionAsString("EffortRecorderOnline.AveragingWorkHour"), out bool val) && val;
            }
        }

        protected virtual bool UseCommentForGroupProjectAndTask
        {
            get
            {
                return bool.TryParse(this.ApplicationConfiguration.GetOptionAsString("EffortRecorderOnline.UseCommentForGroupProjectAndTask"), out bool val) && val;
            }
        }

        private IDictionary<DayOfWeek, double> calcWorkingTimes_ = new Dictionary<DayOfWeek, double>()
        {
            { DayOfWeek.Monday, 8.0 }, { DayOfWeek.Tuesday, 8.0 }, { DayOfWeek.Wednesday, 8.0 }, { DayOfWeek.Thursday, 8.0 }, { DayOfWeek.Friday, 8.0 }, { DayOfWeek.Saturday, 0.0 }, { DayOfWeek.Sunday, 0.0 }
        };
        private IDictionary<DayOfWeek, double> orgWorkingTimes_ = new Dictionary<DayOfWeek, double>()
        {
            { DayOfWeek.Monday, 8.0 }, { DayOfWeek.Tuesday, 8.0 }, { DayOfWeek.Wednesday, 8.0 }, { DayOfWeek.Thursday, 8.0 }, { DayOfWeek.Friday, 8.0 }, { DayOfWeek.Saturday, 0.0 }, { DayOfWeek.Sunday, 0.0 }
        };

        public virtual void SetWorkingTimes(IDictionary<DayOfWeek, double> workingTimes)
        {
            bool useAveraging = this.UseAveragingWorkingTimes;
            // Example: Mon–Thu 8, Fri 6 and weekend 0 give 38 / 5 = 7.6. If every day is 0,
            // Math.Max keeps the divisor at 1 and the result is 0.
            double avgValue = workingTimes.Sum(x => x.Value) / Math.Max(1, workingTimes.Count(x => x.Value > 0.0));      // The average of the days with work
            // Averaging replaces only days with hours above zero; days off keep 0.
            // orgWorkingTimes_ keeps the values as given.
            this.calcWorkingTimes_ = workingTimes.ToDictionary(x => x.Key, v => useAveraging && v.Value > 0.0 ? avgValue : v.Value);
            this.orgWorkingTimes_ = workingTimes.ToDictionary(x => x.Key, x => x.Value);
        }

        protected virtual void ExportOneDay(DateTime exportDate, List<IExportItem> elems)
        {
            DayElement thisDayElem = this.GetTryDate(exportDate);

            this.RaiseProgressChanged(exportDate.Day, string.Format("Export: {0}", exportDate));

            // Holiday and sick items take precedence: once one is found, all other items of the
            // day, work included, are skipped.
            IExportItem? onSickLeaveHoliday = elems.FirstOrDefault(x => x.Type == TimeItemTypes.Holiday || x.Type == TimeItemTypes.Ill || x.Type == TimeItemTypes.ChildSick);
            if (onSickLeaveHoliday != null)
            {
                // Holiday/sick leave → add a working time without a time range and the caption as comment
                this.SetWorkingTime(ref thisDayElem, 0, null, null, onSickLeaveHoliday.Caption);
            }
            else
            {
                List<IExportItem> holidayIll_Day = elems.Where(x => x.Type == TimeItemTypes.CompensatoryTimeOff).ToList();
                if (holidayIll_Day.Count > 0)
                {
                    // The dictionary indexer throws if the map passed to SetWorkingTimes lacks
                    // this weekday.
                    double calcWorkDurationHours = this.calcWorkingTimes_[exportDate.DayOfWeek];      // Every day of Holiday/OnSickLeave is exported with this number of hours
                    double orgWorkDurationHours = this.orgWorkingTimes_[exportDate.DayOfWeek];
                    ExportHelper.ExportHolidayIll(holidayIll_Day, calcWorkDurationHours, orgWorkDurationHours, (costUnit, task, duration, comments) =>
                    {
                        this.SetCostUnitTask(ref thisDayElem, new CostUnitTask(costUnit, task), duration, comments);
                    });
                }

                // Sorting by From hands the working times to the callback in time order with
                // increasing idx.
                var workElems = elems.Where(x => x.Type == TimeItemTypes.Work).OrderBy(x => x.From).ToList();
                if (workElems.Count > 0)
                {
                    // Home office ranges get HomeOfficeCaption as the comment; other ranges get an
                    // empty string.
                    ExportHelper.ExportWorking(workElems, this.makeTimesForLaw_, this.UseCommentForGroupProjectAndTask, (idx, from, till, homeOffice) =>
                    {
                        this.SetWorkingTime(ref thisDayElem, idx, from, till, homeOffice ? this.HomeOfficeCaption : "");
                    }, 
                    
                    (costUnit, task, duration, comment) =>
                    {
                        this.SetCostUnitTask(ref thisDayElem, new CostUnitTask(costUnit, task), duration, comment);
                    });
                }
            }
        }

        /// <summary>
        /// Each call appends a new WorkingTime, so repeated calls for one day build a list. The
        /// holiday path passes null from and till to get a comment-only entry.
        /// </summary>
        protected virtual void SetWorkingTime(ref DayElement dayElem, int idx, TimeSpan? from, TimeSpan? till, string? comments)
        {
            dayElem.WorkingTimes.Add(new WorkingTime(from, till, comments));
        }

        /// <summary>
        /// Convenience overload that forwards with a null comment.
        /// </summary>
        protected virtual void SetWorkingTime(ref DayElement dayElem, int idx, TimeSpan from, TimeSpan till)
        {
            this.SetWorkingTime(ref dayElem, idx, from, till, null);
        }

        protected virtual void SetCostUnitTask(ref DayElement dayElem, CostUnitTask costUnit, double duration, string? comments)
        {
            // Stores the duration and comments under the cost unit and task key of this day.
            dayElem.CostUnitTasks[costUnit] = new CostUnitTaskData() { Duration = duration, Comments = comments };
        }


        /// <summary>
        /// Attaches the formatted date to the exception and fills the cost unit, task and ID fields
        /// with -1 and Guid.Empty.
        /// </summary>
        protected static Exception EnrichException(Exception exc, DateTime date)
        {
            return exc.EnrichException(EffortRecorderFacade.ToDateTimeString(date), -1, -1, Guid.Empty, Guid.Empty, Guid.Empty);
        }

        /// <summary>
        /// Attaches all date, cost unit, task and ID details carried by the task hour.
        /// </summary>
        internal static Exception EnrichException(Exception exc, EffortRecorderTaskHour taskHour)
        {
            return exc.EnrichException(taskHour.strDate, taskHour.CostUnit, taskHour.Task, taskHour.CostUnitID, taskHour.TaskID, taskHour.CostTypeID);
        }

        /// <summary>
        /// Attaches the date plus cost unit and task, with Guid.Empty for the IDs.
        /// </summary>
        protected static Exception EnrichException(Exception exc, DateTime date, CostUnitTask costUnit)
        {
            return exc.EnrichException(EffortRecorderFacade.ToDateTimeString(date), costUnit.CostUnit, costUnit.Task, Guid.Empty, Guid.Empty, Guid.Empty);
        }
    }
}
