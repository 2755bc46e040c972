/*
 * Turns one week of time items into two tables for SAP time booking: working-time rows per day,
 * and project lines that sum hours per network, activity and attendance type for each weekday.
 * ExportWeek clears both tables, feeds each date to ExportOneDay, which books hours through
 * SetCostUnitTask, and then moves hours above each day's planned limit into overtime lines.
 * Connect resets cancellation before an export, and Disconnect opens the result view titled with
 * the week that ExportWeek stored. Settings, read in the constructor and on every change, shape
 * how lines are built. Commands start an SAP GUI session, connect it and upload the project lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using WorkScheduler.Base;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.SAP.Common;
using WorkScheduler.SAP.Model;
using WorkScheduler.SAP.View;

namespace WorkScheduler.SAP.Export
{
    /// <summary>
    /// Supports weekly export, working-time input and reading back from SAP; month export is not
    /// supported and throws.
    /// </summary>
    internal class SAPExport : NotifyableObject, IExportProviderWeek, IExportProviderWorkingTime, IExportDownloadProvider
    {
        #region Constants
        /// <summary>
        /// Serves both as the plugin name and as the window key passed to Show and Close, so both
        /// calls address the same window.
        /// </summary>
        private const string pluginName_ = "SAPExport";

        /// <summary>
        /// Language-text keys; the exception keys are built at compile time by appending a suffix
        /// to the common exception prefix.
        /// </summary>
        private const string clk_Title = "SAPExport.Title";
        private const string clk_Exception = "SAPExport.Exception";
        internal const string clk_Exception_ProjectnumberProviderNotFound = $"{clk_Exception}.ProjectnumberProviderNotFound";
        private const string clk_Exception_CosttypeProviderNotFound = $"{clk_Exception}.CosttypeProviderNotFound";
        private const string clk_Exception_ProjectnumberNotFound = $"{clk_Exception}.ProjectnumberNotFound";
        private const string clk_Exception_ProjectnumberHasNoNumber = $"{clk_Exception}.ProjectnumberHasNoNumber";
        private const string clk_Exception_TaskNotFound = $"{clk_Exception}.TaskNotFound";
        private const string clk_Exception_TaskHasNoDescription = $"{clk_Exception}.TaskHasNoDescription";
        private const string clk_Exception_CosttypeNotFound = $"{clk_Exception}.CosttypeNotFound";

        /// <summary>
        /// Setting names handled by ApplicationConfiguration_SettingChanged; the constructor also
        /// reads each of them once.
        /// </summary>
        internal const string SettingAveragingWorkHour = "SAPExport.AveragingWorkHour";
        internal const string SettingReceiverCostCenter = "SAPExport.ReceiverCostCenter";
        internal const string SettingAATypeRequiresRecCCtr = "SAPExport.AATypeRequiresRecCCtr";
        internal const string SettingShowErrorOnUnknownProjectAndTask = "SAPExport.ShowErrorOnUnknownProjectAndTask";
        internal const string SettingUseCommentForGroupProjectAndTask = "SAPExport.UseCommentForGroupProjectAndTask";
        internal const string SettingNetworkNumber = "SAPExport.NetworkNumber";
        internal const string SettingActivityNumber = "SAPExport.ActivityNumber";
        internal const string SettingAttendanceAbsenceNumber = "SAPExport.AttendanceAbsenceNumber";
        #endregion

        #region DefaultHours
        /// <summary>
        /// Default plans of eight hours Monday to Friday and none at the weekend; they seed
        /// calcWorkingTimes_ and orgWorkingTimes_ until SetWorkingTimes is called. SetWorkingTimes
        /// assigns new dictionaries and never writes into these shared statics.
        /// </summary>
        private static readonly IDictionary<DayOfWeek, double> calcWKT_ =
            new Dictionary<DayOfWeek, double>
            {
                {DayOfWeek.Monday, 8 },
                {DayOfWeek.Tuesday, 8 },
                {DayOfWeek.Wednesday, 8 },
                {DayOfWeek.Thursday, 8 },
                {DayOfWeek.Friday, 8 },
                {DayOfWeek.Saturday, 0 },
                {DayOfWeek.Sunday, 0 }
            };
        private static readonly IDictionary<DayOfWeek, double> orgWKT_ =
            new Dictionary<DayOfWeek, double>
            {
                {DayOfWeek.Monday, 8 },
                {DayOfWeek.Tuesday, 8 },
                {DayOfWeek.Wednesday, 8 },
                {DayOfWeek.Thursday, 8 },
                {DayOfWeek.Friday, 8 },
                {DayOfWeek.Saturday, 0 },
                {DayOfWeek.Sunday, 0 }
            };
        #endregion

        #region Fields
        /// <summary>
        /// Passed to ExportWorkingDirectMove for each workday; false unless the setting parses as
        /// true.
        /// </summary>
        protected bool makeTimesForLaw_;
        /// <summary>
        /// Null when the setting is empty or not a valid pattern; handed to PartitionListByDate
        /// with each export.
        /// </summary>
        protected Regex ignoreCommentProjectFilter_;
        /// <summary>
        /// Read only inside SetWorkingTimes, so a change takes effect at the next SetWorkingTimes
        /// call, not on the plan already stored.
        /// </summary>
        protected bool useAveragingWorkingTimes_;
        /// <summary>
        /// When true, SetCostUnitTask throws on the first booking it cannot resolve; when false,
        /// that booking is dropped without notice.
        /// </summary>
        protected bool throwException_;
        protected bool useCommentForGroupProjectAndTask_;
        protected string receiverCostCenter_ = "";
        /// <summary>
        /// Attendance types for which a new project line gets receiverCostCenter_; built by
        /// splitting the setting on '|'.
        /// </summary>
        protected List<string> aatypeRequiresRecCCtr_ = [];
        /// <summary>
        /// A network that starts with this value has its network and activity cleared in
        /// SetCostUnitTask.
        /// </summary>
        protected string attendanceAbsencePostfix_ = string.Empty;
        protected string networkNumber_ = string.Empty;
        protected string activityNumber_ = string.Empty;
        protected string attendanceAbsence_ = string.Empty;
        /// <summary>
        /// A network equal to this value marks its line as IsNotCorrect and keeps it out of the
        /// upload.
        /// </summary>
        protected string costUnitDefault_ = string.Empty;

        /// <summary>
        /// Planned hours per weekday, averaged when that setting is on; used for absence hours and
        /// the daily balance. orgWorkingTimes_ keeps the unaveraged hours and serves as the
        /// overtime limit. Both are indexed by any DayOfWeek, so each must hold all seven days.
        /// </summary>
        private IDictionary<DayOfWeek, double> calcWorkingTimes_ = calcWKT_;   // key DayOfWeek, value Hours
        private IDictionary<DayOfWeek, double> orgWorkingTimes_ = orgWKT_;   // key DayOfWeek, value Hours

        private readonly IApplicationConfiguration applicationConfiguration_;
        private readonly IShowWindow showWindow_;
        private readonly IAppInformation appInformation_;
        private readonly ILogProvider logProvider_;
        private readonly IPluginProxy<ICostUnitProvider> costUnitProvider_;
        private readonly IPluginProxy<ICostTypeProvider> costTypeProvider_;
        /// <summary>
        /// Week start plus five days; it names the calendar week in the caption and window title
        /// and is the date passed to SAP on upload. It keeps its default value until ExportWeek
        /// runs.
        /// </summary>
        private DateTime midOfRange_;
        private bool isConnected_;
        /// <summary>
        /// Set by Cancel, read by the export through a callback, reset by Connect; while set,
        /// Disconnect does not open the result view.
        /// </summary>
        private bool isCancel_;
        private string caption_ = string.Empty;
        #endregion // Fields

        #region Properties
        /// <summary>
        /// Working-time rows built during ExportWeek, one per SetWorkingTime call; ExportOneDay
        /// writes each day's balance into the last row.
        /// </summary>
        public List<WorkingTimeLine> WorkingTimeLines { get; } = [];
        /// <summary>
        /// Element 0 is the total line from PreExportRange onward; SetCostUnitTask and
        /// PostExportRange read it by index.
        /// </summary>
        public List<ProjectLine> ProjectLines { get; } = [];
        #endregion

        #region Constructor
        public SAPExport(IApplicationConfiguration applicationConfiguration, IShowWindow showWindow, IAppInformation appInformation, ILogProvider logProvider, IPluginProxy<ICostUnitProvider> costUnitProvider, IPluginProxy<ICostTypeProvider> costTypeProvider)
        {
            applicationConfiguration_ = applicationConfiguration ?? throw new ArgumentNullException(nameof(applicationConfiguration));
            showWindow_ = showWindow ?? throw new ArgumentNullException(nameof(showWindow));
            appInformation_ = appInformation ?? throw new ArgumentNullException(nameof(appInformation));
            logProvider_ = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
            costUnitProvider_ = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));
            costTypeProvider_ = costTypeProvider ?? throw new ArgumentNullException(nameof(costTypeProvider));

            // Subscribes first, then replays every setting through the same handler so the fields
            // start with the stored values; these calls are the only initial load, so a new
            // setting case needs a matching call here.
            applicationConfiguration_.SettingChanged += ApplicationConfiguration_SettingChanged;
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs("GeneralExport.MakeTimesForLaw", applicationConfiguration_.GetOptionAsString("GeneralExport.MakeTimesForLaw")));
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs("GeneralExport.IgnoreCommentForExportProjectRegexFilter", applicationConfiguration_.GetOptionAsString("GeneralExport.IgnoreCommentForExportProjectRegexFilter")));
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingReceiverCostCenter, applicationConfiguration_.GetOptionAsString(SettingReceiverCostCenter)));
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingAATypeRequiresRecCCtr, applicationConfiguration_.GetOptionAsString(SettingAATypeRequiresRecCCtr)));
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingAveragingWorkHour, applicationConfiguration_.GetOptionAsString(SettingAveragingWorkHour)));
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingShowErrorOnUnknownProjectAndTask, applicationConfiguration_.GetOptionAsString(SettingShowErrorOnUnknownProjectAndTask)));
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingUseCommentForGroupProjectAndTask, applicationConfiguration_.GetOptionAsString(SettingUseCommentForGroupProjectAndTask)));
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs("SAPProjectNumber.AttendanceAbsencePostfix", applicationConfiguration_.GetOptionAsString("SAPProjectNumber.AttendanceAbsencePostfix")));
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingNetworkNumber, applicationConfiguration_.GetOptionAsString(SettingNetworkNumber)));
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingActivityNumber, applicationConfiguration_.GetOptionAsString(SettingActivityNumber)));
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(SettingAttendanceAbsenceNumber, applicationConfiguration_.GetOptionAsString(SettingAttendanceAbsenceNumber)));
            // An enum member's ToString gives its name, which matches the nameof case in the
            // handler.
            ApplicationConfiguration_SettingChanged(applicationConfiguration_, new SettingEventArgs(Settings.CostUnitDefault.ToString(), applicationConfiguration_.GetOptionAsString(Settings.CostUnitDefault)));

            // Created after the settings load; each command pairs an action with a predicate on
            // the SAP session state.
            this.SAPGUIStart = new RelayCommand(RaiseSAPGUIStart, CanSAPGUIStart);
            this.SAPGUIStop = new RelayCommand(RaiseSAPGUIStop, CanSAPGUIStop);
            this.SAPGUIConnect = new RelayCommand(RaiseSAPGUIConnect, CanSAPGUIConnect);
            this.SAPGUIUpload = new RelayCommand(RaiseSAPGUIUpload, CanSAPGUIUpload);
        }

        protected override void OnDispose(bool disposing)
        {
            // Releases the SAP session if one was started; a later Start creates a fresh one.
            sapGui_?.Dispose();
            sapGui_ = null;
            GC.SuppressFinalize(this);
        }

        #endregion // Constructor

        #region Events
        /// <summary>
        /// Returns null for an empty pattern or one with a syntax error, which turns the comment
        /// filter off. The first instance, built with a timeout, only checks the syntax. The
        /// returned instance has no match timeout.
        /// </summary>
        private Regex RegexTryParse(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
                return null;

            try
            {
                // Validate the syntax of the regular expression
                _ = new Regex(pattern, RegexOptions.None, TimeSpan.FromMilliseconds(100));
            }
            catch (ArgumentException)
            {
                // Syntax error in the regular expression
                return null;
            }
            catch (RegexMatchTimeoutException)
            {
            }

            // If the given pattern compiled correctly, it will not cause an exception here
            return new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        /// <summary>
        /// One switch serves both the initial load and later changes; unknown names leave every
        /// field unchanged. Boolean settings become true only for text that bool.TryParse reads as
        /// true, so null or malformed values give false.
        /// </summary>
        protected virtual void ApplicationConfiguration_SettingChanged(object sender, SettingEventArgs e)
        {
            switch (e.SettingName)
            {
                case "GeneralExport.MakeTimesForLaw":
                    makeTimesForLaw_ = bool.TryParse(e.NewValue, out bool result) && result;
                    break;
                case "GeneralExport.IgnoreCommentForExportProjectRegexFilter":
                    ignoreCommentProjectFilter_ = RegexTryParse(e.NewValue);
                    break;
                case SettingReceiverCostCenter:
                    receiverCostCenter_ = e.NewValue ?? "";
                    break;
                case SettingAATypeRequiresRecCCtr:
                    // An empty or null value yields a one-element list holding an empty string, so
                    // an empty attendance type then counts as requiring the receiver cost center.
                    aatypeRequiresRecCCtr_ = (e.NewValue ?? "").Split('|').ToList();
                    break;
                case SettingAveragingWorkHour:
                    useAveragingWorkingTimes_ = bool.TryParse(e.NewValue, out bool result2) && result2;
                    break;
                case SettingShowErrorOnUnknownProjectAndTask:
                    throwException_ = bool.TryParse(e.NewValue, out bool result3) && result3;
                    break;
                case SettingUseCommentForGroupProjectAndTask:
                    useCommentForGroupProjectAndTask_ = bool.TryParse(e.NewValue, out bool result4) && result4;
                    break;
                case "SAPProjectNumber.AttendanceAbsencePostfix":
                    attendanceAbsencePostfix_ = e.NewValue ?? "";
                    break;
                case SettingNetworkNumber:
                    networkNumber_ = e.NewValue ?? "";
                    break;
                case SettingActivityNumber:
                    activityNumber_ = e.NewValue ?? "";
                    break;
                case SettingAttendanceAbsenceNumber:
                    attendanceAbsence_ = e.NewValue ?? "";
                    break;
                case nameof(Settings.CostUnitDefault):
                    costUnitDefault_ = e.NewValue ?? "";
                    break;
            }
        }

        /// <summary>
        /// Setting it raises change notification through SetField; ExportWeek sets it to "#week
        /// year".
        /// </summary>
        public string Caption
        {
            set { SetField(ref caption_, value); }
            get { return caption_; }
        }

        /// <summary>
        /// Stores two plans: the original hours and, when averaging is on, a copy in which each
        /// working day gets the mean of all working days. Example: 8, 8, 8, 8 and 6 from Monday to
        /// Friday with 0 at the weekend sum to 38 over five days, so each weekday becomes 7.6 and
        /// the weekend stays 0.
        /// </summary>
        public virtual void SetWorkingTimes(IDictionary<DayOfWeek, double> workingTimes)
        {
            // Math.Max guards an all-zero week: 0 divided by 1 gives an average of 0 instead of
            // NaN.
            double avgValue = workingTimes.Sum(x => x.Value) / Math.Max(1, workingTimes.Count(x => x.Value > 0)); // value per day
            calcWorkingTimes_ = workingTimes.ToDictionary(x => x.Key, v => useAveragingWorkingTimes_ && v.Value > 0 ? avgValue : v.Value);
            // A separate copy, so later changes to the caller's dictionary do not alter the stored
            // plan.
            orgWorkingTimes_ = workingTimes.ToDictionary(x => x.Key, x => x.Value);
        }

        #endregion // Events

        #region IPlugin
        public string PluginName { get { return pluginName_; } }
        #endregion // IPlugin

        #region IExportProvider

        public event EventHandler<ExportProgressEventArgs> ProgressChanged;
        /// <summary>
        /// exportedDay is the day of the month, as ExportOneDay passes it.
        /// </summary>
        protected void RaiseProgressChanged(int exportedDay, string statusMsg)
        {
            ProgressChanged?.Invoke(this, new ExportProgressEventArgs(exportedDay, statusMsg));
        }

        /// <summary>
        /// Only sets the flag; the running export sees it through the callback that ExportWeek
        /// hands to PartitionListByDate, and Disconnect then skips the view.
        /// </summary>
        public void Cancel()
        {
            isCancel_ = true;
        }
        /// <summary>
        /// Resets cancellation and closes any window still open under the plugin name from a
        /// previous export.
        /// </summary>
        public bool Connect()
        {
            isConnected_ = true;
            isCancel_ = false;
            showWindow_.Close(false, pluginName_);
            return true;
        }

        /// <summary>
        /// Unless cancelled, opens the result view titled with the calendar week of midOfRange_, so
        /// ExportWeek must have run before; this instance is passed to Show.
        /// </summary>
        public void Disconnect()
        {
            if (!isCancel_)
            {
                var c = DateUtils.GetCalenderWeek(midOfRange_);
                showWindow_.Show(this, BasePlugin.GetLanguageText(clk_Title, c.Week, c.Year), pluginName_, new View.SAPExport(), 800, 600);
            }
            isConnected_ = false;
        }

        public bool IsConnected()
        {
            return isConnected_;
        }

        public void ExportMonth(int month, int year, IList elems)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Order matters: PreExportRange resets the tables and the total line, the partition step
        /// calls ExportOneDay per date and stops once isCancel_ turns true, and only then does
        /// PostExportRange move overtime, because it needs each day's full total.
        /// </summary>
        public void ExportWeek(DateTime weekStart, IList elems)
        {
            var weekEnd = weekStart.AddDays(7);

            PreExportRange(weekStart, weekEnd, elems);
            ExportHelper.PartitionListByDate(elems
                                            , ExportOneDay
                                            , () => isCancel_
                                            , ignoreCommentProjectFilter_
                                            );
            PostExportRange(weekStart, weekEnd, elems);

            // Five days after weekStart, so for a Monday start this is the Saturday inside the
            // same week; this date names the week in every later use.
            midOfRange_ = weekStart.AddDays(5);
            var calendarWeek = DateUtils.GetCalenderWeek(midOfRange_);
            Caption = $"#{calendarWeek.Week} {calendarWeek.Year}";
        }
        #endregion // IExportProvider

        #region IExportDownloadProvider
        /// <summary>
        /// Reading needs a session: one is started on demand, and a session that is not connected
        /// is connected first.
        /// </summary>
        public IEnumerable<EntryRef> GetExportedItems(DateTime date)
        {
            if (sapGui_ is null)
                RaiseSAPGUIStart();
            // A start that failed has shown its error.
            if (sapGui_ is null)
                return Enumerable.Empty<EntryRef>();
            if (!sapGui_.IsConnected())
                sapGui_.Connect();

            var result = sapGui_.Read(date);
            return result.Select(x => default(EntryRef));
        }
        #endregion // IExportDownloadProvider

        #region Private Functions
        /// <summary>
        /// Rebuilds both tables for a new range and puts the total line at index 0, which later
        /// steps read by position.
        /// </summary>
        protected virtual void PreExportRange(DateTime from, DateTime till, IList elem)
        {
            WorkingTimeLines.Clear();
            ProjectLines.Clear();
            ProjectLines.Add(ProjectLine.TotalLine());
        }

        /// <summary>
        /// Moves the hours above a day's limit (diff) from normal lines into overtime lines, taking
        /// first from lines with the largest weekly Total. Each line gives up at most its own value
        /// for that day. Example: diff 2 and the largest line has 6 that day: it keeps 4, its Total
        /// drops by 2, and an overtime line gets 2 with the same comment. The delegates pick the
        /// weekday, so one routine serves all seven days.
        /// </summary>
        protected void MoveOvertimePerDay(double diff
                                        , Func<ProjectLine, double?> getValue
                                        , Action<ProjectLine, double> setValue
                                        , Action<ProjectLine, ProjectLine> copyCommentFromTo
                                        )
        {
            // OrderByDescending buffers the filtered lines before the loop starts, so overtime
            // lines added inside the loop do not change the sequence being walked.
            foreach (var elem in ProjectLines.Where(x => x.Type == ProjectLineTypes.Normal && getValue(x).HasValue).OrderByDescending(x => x.Total))
            {
                var pVal = getValue(elem).GetValueOrDefault();
                // Takes the smaller of the remaining excess and this line's value for the day.
                var cutVal = diff > pVal ? pVal : diff;
                setValue(elem, pVal - cutVal);
                elem.Total -= cutVal;
                diff -= cutVal;
                // An overtime line of the same booking is reused only if it has no value yet for
                // this day. Otherwise a new one is created from the current line. This keeps at
                // most one value per overtime line per day.
                var overtimeLine = ProjectLines.FirstOrDefault(x => x.Equals(ProjectLine.OvertimeLine(elem)) && !getValue(x).HasValue);
                if (overtimeLine is null)
                {
                    overtimeLine = ProjectLine.OvertimeLine(elem);
                    ProjectLines.Add(overtimeLine);
                }
                overtimeLine.Total += cutVal;
                setValue(overtimeLine, cutVal);
                copyCommentFromTo(elem, overtimeLine);
                // Stops once the excess is used up; if every line runs out first, the remainder
                // stays where it was booked.
                if (diff <= 0)
                    break;
            }
        }

        /// <summary>
        /// For each weekday, compares the total line's hours with the original planned hours and
        /// passes any excess to MoveOvertimePerDay. Unaveraged hours are the limit here, so
        /// averaging changes absence hours and balances but not where overtime starts.
        /// </summary>
        protected virtual void PostExportRange(DateTime from, DateTime till, IList elem)
        {
            var totalLine = ProjectLines[0];

            double diff;
            // Subtracting from a null day value yields null, which GetValueOrDefault turns into 0,
            // so a day with no booking moves nothing. Example: 10 booked on Monday against 8
            // planned gives diff 2.
            diff = (totalLine.Monday - orgWorkingTimes_[DayOfWeek.Monday]).GetValueOrDefault(); if (diff > 0) MoveOvertimePerDay(diff, el => el.Monday, (el, val) => el.Monday = val, (dq, to) => to.MondayComment = dq.MondayComment);
            diff = (totalLine.Tuesday - orgWorkingTimes_[DayOfWeek.Tuesday]).GetValueOrDefault(); if (diff > 0) MoveOvertimePerDay(diff, el => el.Tuesday, (el, val) => el.Tuesday = val, (dr, to) => to.TuesdayComment = dr.TuesdayComment);
            diff = (totalLine.Wednesday - orgWorkingTimes_[DayOfWeek.Wednesday]).GetValueOrDefault(); if (diff > 0) MoveOvertimePerDay(diff, el => el.Wednesday, (el, val) => el.Wednesday = val, (ds, to) => to.WednesdayComment = ds.WednesdayComment);
            diff = (totalLine.Thursday - orgWorkingTimes_[DayOfWeek.Thursday]).GetValueOrDefault(); if (diff > 0) MoveOvertimePerDay(diff, el => el.Thursday, (el, val) => el.Thursday = val, (du, to) => to.ThursdayComment = du.ThursdayComment);
            diff = (totalLine.Friday - orgWorkingTimes_[DayOfWeek.Friday]).GetValueOrDefault(); if (diff > 0) MoveOvertimePerDay(diff, el => el.Friday, (el, val) => el.Friday = val, (dv, to) => to.FridayComment = dv.FridayComment);
            diff = (totalLine.Saturday - orgWorkingTimes_[DayOfWeek.Saturday]).GetValueOrDefault(); if (diff > 0) MoveOvertimePerDay(diff, el => el.Saturday, (el, val) => el.Saturday = val, (dw, to) => to.SaturdayComment = dw.SaturdayComment);
            diff = (totalLine.Sunday - orgWorkingTimes_[DayOfWeek.Sunday]).GetValueOrDefault(); if (diff > 0) MoveOvertimePerDay(diff, el => el.Sunday, (el, val) => el.Sunday = val, (dx, to) => to.SundayComment = dx.SundayComment);

            // Drops lines left with a zero Total, such as lines whose hours all moved to overtime;
            // this includes the total line if its Total is zero.
            ProjectLines.RemoveAll(x => x.Total == 0);
        }

        /// <summary>
        /// Books one date: first absences, using the weekday's calculated and original planned
        /// hours, then work items sorted by start time. Both paths end in SetCostUnitTask for the
        /// hours, and work items also add working-time rows through SetWorkingTime.
        /// </summary>
        protected virtual void ExportOneDay(DateTime exportDate, List<IExportItem> elems)
        {
            RaiseProgressChanged(exportDate.Day, $"Export: {exportDate}");

            var overtimeAndErrorsAndVacations = elems.Where(x => x.Type == TimeItemTypes.Holiday
                                                    || x.Type == TimeItemTypes.Ill
                                                    || x.Type == TimeItemTypes.ChildSick
                                                    || x.Type == TimeItemTypes.CompensatoryTimeOff).ToList();
            // Holidays, sick leave and compensatory time off get both the calculated and the
            // original planned hours of that weekday.
            if (overtimeAndErrorsAndVacations.Count > 0)
            {
                var calceDur = calcWorkingTimes_[exportDate.DayOfWeek];
                var origDur = orgWorkingTimes_[exportDate.DayOfWeek];
                ExportHelper.ExportHolidayIll(overtimeAndErrorsAndVacations, calceDur, origDur, (costUnit, task, duration, comment) => SetCostUnitTask(exportDate, costUnit, task, duration, comment));
            }

            // Sorting by From hands the helper the day's work items in time order.
            var worktime = elems.Where(x => x.Type == TimeItemTypes.Work).OrderBy(x => x.From).ToList();
            if (worktime.Count > 0)
            {
                // Home office items get the comment "HO" on their working-time row.
                ExportHelper.ExportWorkingDirectMove(worktime, makeTimesForLaw_, useCommentForGroupProjectAndTask_, (idx, from, till, homeOffice) => SetWorkingTime(exportDate, idx, from, till, homeOffice ? "HO" : ""), (costUnit, task, duration, comment) => SetCostUnitTask(exportDate, costUnit, task, duration, comment));
                var totalWorkingTime = worktime.Sum(x => x.Duration.TotalHours);
                // The day's balance is worked hours minus the calculated plan, e.g. 9.5 worked
                // against 7.6 planned gives +1.9 hours. It goes to the last working-time row, so
                // the callback above must have added at least one; Last throws on an empty list.
                WorkingTimeLines.Last().Saldo = TimeSpan.FromHours(totalWorkingTime - calcWorkingTimes_[exportDate.DayOfWeek]);
            }
        }

        /// <summary>
        /// Each call appends one row; idx is passed through unchanged as the row's index within the
        /// day.
        /// </summary>
        protected virtual void SetWorkingTime(DateTime exportedDate, int idx, TimeSpan? from, TimeSpan? till, string comments)
        {
            var timeLine = new WorkingTimeLine(exportedDate, idx, from, till, comments);
            WorkingTimeLines.Add(timeLine);
        }

        /// <summary>
        /// Resolves cost unit and task to network, activity and attendance type strings and adds
        /// the hours to a project line. Checks run in order: both providers present, cost unit
        /// known and with a project number, task known and described, cost type found. At the first
        /// failure the method throws if throwException_ is set; otherwise it returns without
        /// booking, so those hours are missing from ProjectLines and from the total.
        /// </summary>
        protected virtual void SetCostUnitTask(DateTime exportedDate, int costUnit, int task, double duration, string comments)
        {
            if (costUnitProvider_.Current is null)
            {
                if (throwException_)
                    throw new InvalidOperationException(BasePlugin.GetLanguageText(clk_Exception_ProjectnumberProviderNotFound));
                return;
            }

            if (costTypeProvider_.Current is null)
            {
                if (throwException_)
                    throw new InvalidOperationException(BasePlugin.GetLanguageText(clk_Exception_CosttypeProviderNotFound));
                return;
            }

            if (!costUnitProvider_.Current.CostUnits.Contains(costUnit))
            {
                if (throwException_)
                    throw new ArgumentException(BasePlugin.GetLanguageText(clk_Exception_ProjectnumberNotFound, exportedDate.ToString("d"), costUnit));
                return;
            }
            var cu = costUnitProvider_.Current.CostUnits[costUnit];

            // Only an empty string stops here; a null Projectnumber passes this check.
            if (cu.Projectnumber == "")
            {
                if (throwException_)
                    throw new InvalidOperationException(BasePlugin.GetLanguageText(clk_Exception_ProjectnumberHasNoNumber, exportedDate.ToString("d"), costUnit, cu.Description));
                return;
            }

            if (!cu.Tasks.Contains(task))
            {
                if (throwException_)
                    throw new ArgumentException(BasePlugin.GetLanguageText(clk_Exception_TaskNotFound, exportedDate.ToString("d"), task, costUnit, cu.Description));
                return;
            }
            var t = cu.Tasks[task];

            if (t.TaskDescription is null)
            {
                if (throwException_)
                    throw new InvalidOperationException(BasePlugin.GetLanguageText(clk_Exception_TaskHasNoDescription, exportedDate.ToString("d"), task, costUnit, cu.Description));
                return;
            }

            // The cost type is looked up by the task's ChildGuid, not by the task number.
            if (!costTypeProvider_.Current.CostTypes.TryGetValue(t.ChildGuid, out var ct))
            {
                if (throwException_)
                    throw new InvalidOperationException(BasePlugin.GetLanguageText(clk_Exception_CosttypeNotFound, exportedDate.ToString("d"), task, t.Description, costUnit, cu.Description));
                return;
            }

            // Stays empty unless the attendance type is listed in aatypeRequiresRecCCtr_.
            string receiverCostCenter = "";
            string network = Util.GetValue(cu.Projectnumber, networkNumber_);
            string activity = Util.GetValue(t.TaskDescription, activityNumber_);
            string attAbs = Util.GetValue(ct.Description, attendanceAbsence_);
            // StartsWith with an empty prefix is true for every string, so an empty postfix
            // setting clears network and activity on every booking.
            if (network.StartsWith(attendanceAbsencePostfix_))
            {
                network = "";
                activity = "";
            }
            if (aatypeRequiresRecCCtr_.Contains(attAbs))
                receiverCostCenter = receiverCostCenter_;

            var totalLine = ProjectLines[0];
            // Lines are grouped by network, activity and attendance type only; the receiver cost
            // center is not part of the key.
            var currentLines = ProjectLines.Where(x => x.Network == network && x.Activity == activity && x.AttendanceAbsence == attAbs);
            // Only a line with no value yet for this weekday is reused. Example: two bookings of
            // the same network and activity on one Monday give two lines, while bookings on Monday
            // and Tuesday share one line.
            switch (exportedDate.DayOfWeek)
            {
                case DayOfWeek.Sunday: currentLines = currentLines.Where(x => !x.Sunday.HasValue); break;
                case DayOfWeek.Monday: currentLines = currentLines.Where(x => !x.Monday.HasValue); break;
                case DayOfWeek.Tuesday: currentLines = currentLines.Where(x => !x.Tuesday.HasValue); break;
                case DayOfWeek.Wednesday: currentLines = currentLines.Where(x => !x.Wednesday.HasValue); break;
                case DayOfWeek.Thursday: currentLines = currentLines.Where(x => !x.Thursday.HasValue); break;
                case DayOfWeek.Friday: currentLines = currentLines.Where(x => !x.Friday.HasValue); break;
                case DayOfWeek.Saturday: currentLines = currentLines.Where(x => !x.Saturday.HasValue); break;
            }
            var currentLine = currentLines.FirstOrDefault();
            if (currentLine is null)
            {
                // Lines booked to the default cost unit are flagged here and later left out of the
                // upload.
                bool isNotCorrect = network == costUnitDefault_;
                currentLine = new ProjectLine(ProjectLineTypes.Normal) { IsNotCorrect = isNotCorrect, ReceiverCostCenter = receiverCostCenter, Network = network, Activity = activity, AttendanceAbsence = attAbs };
                ProjectLines.Add(currentLine);
            }
            // Day values are assigned rather than added, since the chosen line had no value for
            // this day; the total line adds up every booking.
            currentLine.Total += duration;
            totalLine.Total += duration;
            switch (exportedDate.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    currentLine.Sunday = duration;
                    currentLine.SundayComment = comments;
                    totalLine.Sunday += duration;
                    break;
                case DayOfWeek.Monday:
                    currentLine.Monday = duration;
                    currentLine.MondayComment = comments;
                    totalLine.Monday += duration;
                    break;
                case DayOfWeek.Tuesday:
                    currentLine.Tuesday = duration;
                    currentLine.TuesdayComment = comments;
                    totalLine.Tuesday += duration;
                    break;
                case DayOfWeek.Wednesday:
                    currentLine.Wednesday = duration;
                    currentLine.WednesdayComment = comments;
                    totalLine.Wednesday += duration;
                    break;
                case DayOfWeek.Thursday:
                    currentLine.Thursday = duration;
                    currentLine.ThursdayComment = comments;
                    totalLine.Thursday += duration;
                    break;
                case DayOfWeek.Friday:
                    currentLine.Friday = duration;
                    currentLine.FridayComment = comments;
                    totalLine.Friday += duration;
                    break;
                case DayOfWeek.Saturday:
                    currentLine.Saturday = duration;
                    currentLine.SaturdayComment = comments;
                    totalLine.Saturday += duration;
                    break;
            }
        }
        #endregion // Private Functions

        #region SAPGUI
        private SAPGUI sapGui_;

        /// <summary>
        /// Any change in the session's connection state refreshes the enabled state of all four
        /// commands.
        /// </summary>
        private void SapGui_ConnectionChanged(object sender, EventArgs e)
        {
            SAPGUIStart.RaiseCanExecuteChanged();
            SAPGUIStop.RaiseCanExecuteChanged();
            SAPGUIConnect.RaiseCanExecuteChanged();
            SAPGUIUpload.RaiseCanExecuteChanged();
        }

        public IRelayCommand SAPGUIStart { get; }

        /// <summary>
        /// Creates the session; if its constructor throws, sapGui_ is not assigned and the error is
        /// shown instead of passed on.
        /// </summary>
        private void RaiseSAPGUIStart()
        {
            try
            {
                using (OverrideCursor.ShowWaitCursor())
                {
                    sapGui_ = new SAPGUI(applicationConfiguration_, appInformation_, logProvider_);
                    sapGui_.ConnectionChanged += SapGui_ConnectionChanged;
                }
                SAPGUIStart.RaiseCanExecuteChanged();
                SAPGUIStop.RaiseCanExecuteChanged();
                SAPGUIConnect.RaiseCanExecuteChanged();
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Start is possible only while no session exists.
        /// </summary>
        private bool CanSAPGUIStart()
        {
            return sapGui_ == null;
        }

        public IRelayCommand SAPGUIStop { get; }

        /// <summary>
        /// Unsubscribes before disposing so the disposed session triggers no further refreshes,
        /// then clears the field so Start is enabled again.
        /// </summary>
        private void RaiseSAPGUIStop()
        {
            try
            {
                if (sapGui_ is null)
                    return;
                using (OverrideCursor.ShowWaitCursor())
                {
                    sapGui_.ConnectionChanged -= SapGui_ConnectionChanged;
                    sapGui_.Dispose();
                    sapGui_ = null;
                }
                SAPGUIStart.RaiseCanExecuteChanged();
                SAPGUIStop.RaiseCanExecuteChanged();
                SAPGUIConnect.RaiseCanExecuteChanged();
                SAPGUIUpload.RaiseCanExecuteChanged();
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        private bool CanSAPGUIStop()
        {
            return sapGui_ != null;
        }

        public IRelayCommand SAPGUIConnect { get; }

        /// <summary>
        /// A failed connect shows the error and then tears the session down, so the user begins
        /// again with Start.
        /// </summary>
        private void RaiseSAPGUIConnect()
        {
            try
            {
                if (sapGui_ is null)
                    return;

                using (OverrideCursor.ShowWaitCursor())
                {
                    sapGui_.Connect();
                }
                SAPGUIConnect.RaiseCanExecuteChanged();
                SAPGUIUpload.RaiseCanExecuteChanged();
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
                RaiseSAPGUIStop();
            }
        }

        private bool CanSAPGUIConnect()
        {
            return sapGui_ != null;
        }

        public IRelayCommand SAPGUIUpload { get; }

        /// <summary>
        /// Writes every line except the total line and lines booked to the default cost unit, dated
        /// midOfRange_; a failure also closes the session.
        /// </summary>
        private void RaiseSAPGUIUpload()
        {
            try
            {
                if (sapGui_ is null)
                    return;
                using (OverrideCursor.ShowWaitCursor())
                {
                    sapGui_.Write(midOfRange_, ProjectLines.Where(x => x.Type != ProjectLineTypes.Total && x.Network != costUnitDefault_));
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
                RaiseSAPGUIStop();
            }
        }

        /// <summary>
        /// Enabled only for a started and connected session; with no session it is false.
        /// </summary>
        private bool CanSAPGUIUpload()
        {
            return sapGui_?.IsConnected() ?? false;
        }
        #endregion // SAPGUI

    }
}
