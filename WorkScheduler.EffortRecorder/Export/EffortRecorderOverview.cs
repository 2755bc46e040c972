/*
 * Compares effort recorded locally for a date range with what an online effort recorder holds, and
 * lets the user upload, refresh and finalize days. The export pipeline runs in order:
 * PreExportRange clears the per-day caches, ExportOneDay caches each day's local items and the
 * server's data, and PostExportRange pairs them into DayCompare rows and sums per-task differences
 * into remaining-effort warnings. The commands reuse those caches: uploading a day sends its
 * cached items and then refreshes that row in place from the server. Server data for one day can
 * also be rebuilt into timeline entries by slicing its working times into task-hour pieces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;

using WorkScheduler.EffortRecorder.Model;
using WorkScheduler.EffortRecorder.View;

namespace WorkScheduler.EffortRecorder.Export
{
    /// <summary>
    /// The base class supplies the local side (DayElements and the export steps), while a separate
    /// EffortRecorderOnline instance does every server read, upload and finalize call.
    /// </summary>
    public class EffortRecorderOverview : EffortRecorder, IExportProviderRefreshData, IExportProvider, IPlugin, IExportDownloadProvider
    {
        /// <summary>
        /// Also serves as the window key passed to ShowWindow.Show and ShowWindow.Close, so the
        /// compare window opened in Disconnect is the one closed in Connect.
        /// </summary>
        internal const string c_PluginName = "EffortRecorderOverview";

        #region Ressources keys

        public const string clk_UploadDay_ToolTip = "EffortRecorderOverview.UploadDay.ToolTip";
        public const string clk_RefreshDay_ToolTip = "EffortRecorderOverview.RefreshDay.ToolTip";

        public const string clk_UploadAllDay_ToolTip = "EffortRecorderOverview.UploadAllDay.ToolTip";
        public const string clk_RefreshAllDay_ToolTip = "EffortRecorderOverview.RefreshAllDay.ToolTip";

        public const string clk_CloseWeek_ToolTip = "EffortRecorderOverview.CloseWeek.ToolTip";
        /// <summary>
        /// Formatted with the latest compared date in CloseWeek, so the confirmation names the day
        /// being finalized.
        /// </summary>
        private const string clk_CloseWeek_Demand = "EffortRecorderOverview.CloseWeek.Demand";
        private const string clk_CloseWeek_Demand_Title = "EffortRecorderOverview.CloseWeek.Demand.Title";

        #endregion

        /// <summary>
        /// Both providers are required and checked before anything else is built; the online helper
        /// gets the same dependencies, so cost units resolve identically on both sides.
        /// </summary>
        public EffortRecorderOverview(IApplicationConfiguration applicationConfiguration, IShowWindow showWindow, ILogProvider logProvider, IPluginProxy<ICostUnitProvider> costUnitProvider) : base(applicationConfiguration, showWindow)
        {
            LogProvider = logProvider ?? throw new ArgumentNullException("logProvider");
            CostUnitProvider = costUnitProvider ?? throw new ArgumentNullException("costUnitProvider");

            EffortRecorderOnline = new EffortRecorderOnline(applicationConfiguration, showWindow, logProvider, costUnitProvider);

            UploadDayCommand = new RelayCommand<DayCompare>(UploadDay, CanUploadDay, false);
            RefreshDayCommand = new RelayCommand<DayCompare>(RefreshDay, CanRefreshDay, false);

            // Built as an async command because UploadAllDay awaits a worker task; the other
            // commands run synchronously on the calling thread.
            UploadAllDayCommand = AsyncCommands.Create(UploadAllDay, CanUploadAllDay);
            RefreshAllDayCommand = new RelayCommand(RefreshAllDay, CanRefreshAllDay, false);

            CloseWeekCommand = new RelayCommand(CloseWeek, CanCloseWeek, false);
        }

        public override string PluginName => c_PluginName;

        protected ILogProvider LogProvider { get; }
        protected IPluginProxy<ICostUnitProvider> CostUnitProvider { get; }

        protected EffortRecorderOnline EffortRecorderOnline { get; }


        /// <summary>
        /// True only while Connect runs; closing the compare window in Connect fires the Unloaded
        /// handler from Disconnect, and this flag stops that handler from disconnecting the online
        /// side mid-connect.
        /// </summary>
        private bool connecting_ = false;
        /// <summary>
        /// Set by PostExportRange and cleared by CloseWeek; it gates uploading a day, uploading all
        /// days and closing the week.
        /// </summary>
        private bool canEditTimeRange_;

        public override bool IsConnected()
        {
            // Connected only when the base connection and the online connection are both up.
            return base.IsConnected() && EffortRecorderOnline.IsConnected();
        }

        public override bool Connect()
        {
            try
            {
                connecting_ = true;

                // Closing any open compare window first unloads its content while connecting_ is
                // true, so the pending disconnect in its Unloaded handler is skipped.
                ShowWindow.Close(false, PluginName);
                // Short-circuits: the online connection is attempted only after the base
                // connection succeeds.
                bool result = base.Connect() && EffortRecorderOnline.Connect();

                // Every command's CanExecute depends on IsConnected, so all five are re-queried
                // once the connection state may have changed.
                UploadDayCommand.RaiseCanExecuteChanged();
                RefreshDayCommand.RaiseCanExecuteChanged();
                UploadAllDayCommand.RaiseCanExecuteChanged();
                RefreshAllDayCommand.RaiseCanExecuteChanged();
                CloseWeekCommand.RaiseCanExecuteChanged();

                return result;
            }
            finally
            {
                // Reset in finally so a throwing Connect does not leave later window unloads
                // unable to disconnect.
                connecting_ = false;
            }
        }

        /// <summary>
        /// When connected, the actual disconnect is deferred until the compare window is unloaded,
        /// letting the user review the comparison first; when not connected only the flag is
        /// cleared.
        /// </summary>
        public override void Disconnect()
        {
            if (!IsConnected())
            {
                isConnected_ = false;
                return;
            }

            var content = new EffortRecorderCompare();
            content.Unloaded +=
                delegate (object s, System.Windows.RoutedEventArgs e)
                {
                    if (connecting_)
                        return;

                    isConnected_ = false;
                    EffortRecorderOnline.Disconnect();
                };

            // The window is shown only when the export was not cancelled; without a shown window
            // the Unloaded handler has nothing to fire on.
            if (!isCancel_)
                ShowWindow.Show(
                    this,
                    WorkScheduler.Base.Localization.ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", "EffortRecorderOverview.Title"),
                    PluginName,
                    content,
                    width: 640,
                    height: 480
                );
        }

        /// <summary>
        /// Both sides receive the same schedule, so local and online calculations use identical
        /// working times.
        /// </summary>
        public override void SetWorkingTimes(IDictionary<DayOfWeek, double> workingTimes)
        {
            base.SetWorkingTimes(workingTimes);
            EffortRecorderOnline.SetWorkingTimes(workingTimes);
        }

        #region Properties INotifyPropertyChange

        private List<DayCompare> compareDays_ = new List<DayCompare>();
        /// <summary>
        /// Replaced as a whole list by PostExportRange, which raises a single change notification;
        /// RefreshDayCore instead edits the collections inside each DayCompare.
        /// </summary>
        public List<DayCompare> CompareDays
        {
            get { return compareDays_; }
            private set { SetField(ref compareDays_, value, "CompareDays"); }
        }

        private List<DayCompareRequiredEffort> remainingEfforts_ = new List<DayCompareRequiredEffort>();
        public List<DayCompareRequiredEffort> RemainingEfforts
        {
            get => remainingEfforts_;
            private set => SetField(ref remainingEfforts_, value, "RemainingEfforts");
        }

        #endregion

        /// <summary>
        /// Local items per date, filled by ExportOneDay and read by UploadDayCore; a date missing
        /// here uploads an empty list.
        /// </summary>
        protected Dictionary<DateTime, List<IExportItem>> exportingDayData_ = new Dictionary<DateTime, List<IExportItem>>();
        /// <summary>
        /// Server data per date, filled by ExportOneDay, read by PostExportRange and overwritten by
        /// RefreshDayCore.
        /// </summary>
        internal Dictionary<DateTime, EffortRecorderRequestResult> exportedDayData_ = new Dictionary<DateTime, EffortRecorderRequestResult>();

        protected override void PreExportRange(DateTime from, DateTime till, IList elems)
        {
            // Cleared so dates from a previous range are neither compared nor uploaded again.
            exportingDayData_.Clear();
            exportedDayData_.Clear();

            CompareDays = new List<DayCompare>();

            base.PreExportRange(from, till, elems);
        }

        protected override void ExportOneDay(DateTime exportDate, List<IExportItem> elems)
        {
            // Stored before the server read, so the local items stay uploadable even when that
            // read fails.
            exportingDayData_[exportDate] = elems;

            try
            {
                // While offline an empty result with empty lists is cached, so the day compares
                // against nothing instead of being read again later.
                EffortRecorderRequestResult expDayElem = EffortRecorderOnline.IsConnected()
                    ? EffortRecorderOnline.ReadExportedData(exportDate, true)
                    : null;
                exportedDayData_[exportDate] = expDayElem ?? new EffortRecorderRequestResult
                { WorkingTimes = new List<EffortRecorderRequestResultWorkingTime>(), TaskHours = new List<EffortRecorderRequestResultTaskHour>() };
            }
            catch (Exception exception)
            {
                // A failed read leaves no cache entry for the date, so PostExportRange tries
                // ReadExportedData again for it.
                ExcHandler.ShowException(exception);
            }

            base.ExportOneDay(exportDate, elems);
        }

        protected override void PostExportRange(DateTime from, DateTime till, IList elems)
        {
            bool throwException = false;
            // A missing or non-boolean option makes bool.Parse throw here, before any day is
            // processed; when true, unknown cost units or tasks throw instead of being dropped.
            if (bool.Parse(ApplicationConfiguration.GetOptionAsString("EffortRecorderOnline.ShowErrorOnUnknownProjectAndTask")))
                throwException = true;

            bool canEdit = false;
            var compareDays = new List<DayCompare>();
            // Half-open range: till itself is excluded, so a week set by SetRefreshWeekFunction
            // yields seven rows.
            for (DateTime dateIdx = from; dateIdx < till; dateIdx = dateIdx.AddDays(1))
            {
                // The progress value is the day of the month, not a position within the range.
                RaiseProgressChanged(dateIdx.Day, $"Process: {dateIdx}");

                // Dates without local data still get an empty DayElement, so every date in the
                // range produces a row.
                DayElement dayElem = DayElements.Contains(dateIdx)
                    ? DayElements[dateIdx]
                    : new DayElement(dateIdx);

                EffortRecorderRequestResult expDayElem;
                try
                {
                    // Falls back to a direct server read for dates ExportOneDay did not cache; the
                    // later steps use null-conditional access because these lists may be absent.
                    var expDayTmp = exportedDayData_.ContainsKey(dateIdx) ? exportedDayData_[dateIdx] : EffortRecorderOnline.ReadExportedData(dateIdx, true) ?? new EffortRecorderRequestResult();
                    expDayElem = expDayTmp;
                }
                catch (Exception exception)
                {
                    ExcHandler.ShowException(exception);
                    expDayElem = new EffortRecorderRequestResult { WorkingTimes = new List<EffortRecorderRequestResultWorkingTime>(), TaskHours = new List<EffortRecorderRequestResultTaskHour>() };
                }

                // Editing stays allowed unless every day has a non-empty task list with no
                // editable entry; a null list yields true via the ?? and skips the right operand.
                // Example: a week whose days all hold only non-editable server hours leaves
                // canEdit false.
                canEdit |= (expDayElem.TaskHours?.Any(x => x.CanEdit) ?? true) || !expDayElem.TaskHours.Any();

                // Collects the server task hours matched to local rows, so the unmatched ones can
                // be appended as server-only rows afterwards.
                var expTaskHourUsed = new List<Guid>();
                // Working times are paired purely by position after sorting by start: with two
                // local and three server entries, the first two are paired and the third becomes a
                // server-only row whose end is its start plus Duration minutes.
                var expDayTimes = expDayElem.WorkingTimes?.OrderBy(x => x.From).ToList() ?? new List<EffortRecorderRequestResultWorkingTime>();
                var dayTimes = dayElem.WorkingTimes.OrderBy(x => x.From)
                    .Select((wt, wtIdx) =>
                    {
                        EffortRecorderRequestResultWorkingTime el = wtIdx < expDayTimes.Count ? expDayTimes[wtIdx] : new EffortRecorderRequestResultWorkingTime();
                        return new DayCompareWorkingTime(wt.From, wt.Till, wt.Comment, el.From, el.Till, el.Comment);
                    })
                    .Concat(
                        expDayTimes
                            .Skip(dayElem.WorkingTimes.Count)
                            .Select(x => new DayCompareWorkingTime((TimeSpan?)null, (TimeSpan?)null, null, x.From, x.From?.AddMinutes((double)x.Duration), x.Comment))
                    )
                    .ToList();

                var dayCompare = new DayCompare(dayElem.Day)
                {
                    WorkingTimes = new System.Collections.ObjectModel.ObservableCollection<DayCompareWorkingTime>(dayTimes)
                };

                List<DayCompareTaskHour> taskHours;
                try
                {
                    // Without a cost unit provider no local task rows can be resolved; with the
                    // option on, the throw is caught below and the day keeps only server-only
                    // rows.
                    if (CostUnitProvider.Current == null)
                    {
                        if (throwException)
                            throw new InvalidOperationException(WorkScheduler.Base.Localization.ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", "EffortRecorderOnline.Exception.ProjectnumberProviderNotFound"));

                        taskHours = new List<DayCompareTaskHour>();
                    }
                    else
                    {
                        taskHours = dayElem.CostUnitTasks.Select(x =>
                        {
                            // An unknown cost unit or task returns null and is dropped by OfType;
                            // when throwing is enabled, one unknown entry aborts the whole
                            // projection, so none of the day's local rows survive.
                            if (!CostUnitProvider.Current.CostUnits.Contains(x.Key.CostUnit))
                            {
                                if (throwException)
                                    throw EnrichException(
                                        new ArgumentException(WorkScheduler.Base.Localization.ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", "EffortRecorderOnline.Exception.ProjectnumberNotFound", dayElem.Day.ToShortDateString(), x.Key.CostUnit, x.Key.CostUnitCaption)),
                                        dayElem.Day, x.Key);

                                return null;
                            }
                            var cu = CostUnitProvider.Current.CostUnits[x.Key.CostUnit];

                            if (!cu.Tasks.Contains(x.Key.Task))
                            {
                                if (throwException)
                                    throw EnrichException(
                                        new ArgumentException(WorkScheduler.Base.Localization.ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", "EffortRecorderOnline.Exception.TaskNotFound", dayElem.Day.ToShortDateString(), x.Key.Task, x.Key.TaskCaption, x.Key.CostUnit)),
                                        dayElem.Day, x.Key);

                                return null;
                            }
                            var t = cu.Tasks[x.Key.Task];


                            // Server entries match on cost unit, task and cost type (the task's
                            // ChildGuid), plus the comment when grouping by comment is on; several
                            // matches are summed into one row.
                            var exportedTaskHours = expDayElem.TaskHours?
                                .Where(th => (th.CostUnitId == cu.Guid && th.TaskId == t.Guid && th.CostTypeId == t.ChildGuid && (!UseCommentForGroupProjectAndTask || th.Comment == x.Value.Comments)))
                               .ToArray();

                            if (!(exportedTaskHours == null || exportedTaskHours.Length == 0))
                                expTaskHourUsed.AddRange(exportedTaskHours.Select(eth => eth.Guid));

                            return new DayCompareTaskHour
                            {
                                CostUnitNo = cu.Key,
                                CostUnitNumber = cu.Projectnumber,
                                CostUnitCaption = cu.Description,
                                CostUnitId = cu.Guid,
                                TaskCaption = t.Description,
                                TaskId = t.Guid,
                                CostTypeId = t.ChildGuid,
                                Comment = x.Value.Comments,
                                Exporting = x.Value.Duration,
                                Exported = (exportedTaskHours?.Sum(eth => eth.Duration ?? 0) ?? 0) / 60.0
                            };
                        })
                            .OfType<DayCompareTaskHour>()
                            .ToList();
                    }
                }
                catch (Exception exception)
                {
                    ExcHandler.ShowException(exception);
                    taskHours = new List<DayCompareTaskHour>();
                }

                // Server entries no local row claimed are shown with Exporting 0, so they appear
                // as hours present only online.
                if (expDayElem.TaskHours != null)
                    foreach (EffortRecorderRequestResultTaskHour item in expDayElem.TaskHours.Where(x => !expTaskHourUsed.Contains(x.Guid)))
                        taskHours.Add(new DayCompareTaskHour
                        {
                            CostUnitCaption = item.CostUnit ?? string.Empty,
                            TaskCaption = item.Task ?? string.Empty,
                            CostUnitId = item.CostUnitId,
                            TaskId = item.TaskId,
                            CostTypeId = item.CostTypeId,
                            Exporting = 0,
                            Exported = (item.Duration ?? 0) / 60.0
                        });

                dayCompare.TaskHours = new System.Collections.ObjectModel.ObservableCollection<DayCompareTaskHour>(taskHours);
                dayCompare.CheckCorrectnes();

                compareDays.Add(dayCompare);
            }
            // Sums the outstanding difference per cost unit, task and cost type over all days, in
            // minutes. Example: Exporting 3.0 and Exported 1.5 add 90; a server-only row with
            // Exported 1.0 adds -60.
            var compareTaskHoursGroup = new Dictionary<(Guid CostUnitId, Guid TaskId, Guid CostTypeId), double>();
            foreach (var day in compareDays)
            {
                if (day.TaskHours != null)
                    foreach (var th in day.TaskHours)
                    {
                        var duration = th.Exporting - th.Exported;
                        var key = (th.CostUnitId, th.TaskId, th.CostTypeId);
                        if (!compareTaskHoursGroup.TryGetValue(key, out double dur))
                            dur = 0;
                        compareTaskHoursGroup[key] = dur + duration * 60;
                    }
            }
            var remainingEfforts = new List<DayCompareRequiredEffort>();
            if (CostUnitProvider.Current != null)
            {
                foreach (var item in compareTaskHoursGroup)
                {
                    // Resolved by cost unit and task Guid only; a task whose RemainingEffort is
                    // below the summed minutes is listed with that sum, e.g. 120 against a
                    // remaining 90.
                    var cuItem = CostUnitProvider.Current.CostUnits.FirstOrDefault(x => x.Guid == item.Key.CostUnitId);
                    if (cuItem != null)
                    {
                        var tItem = cuItem.Tasks.FirstOrDefault(t => t.Guid == item.Key.TaskId);
                        if (tItem != null && tItem.RemainingEffort < item.Value)
                            remainingEfforts.Add(new DayCompareRequiredEffort() { CostUnitCaption = cuItem.Description, TaskCaption = tItem.Description, Required = item.Value });
                    }
                }
            }

            // Stored before the lists are published, so the CanExecute re-queries below see the
            // state of this range.
            canEditTimeRange_ = canEdit;

            CompareDays = compareDays;
            RemainingEfforts = remainingEfforts;

            // RefreshAllDay is not re-queried because its CanExecute ignores canEditTimeRange_.
            UploadAllDayCommand.RaiseCanExecuteChanged();
            CloseWeekCommand.RaiseCanExecuteChanged();
            UploadDayCommand.RaiseCanExecuteChanged();
        }

        #region UploadDay command

        public IRelayCommand UploadDayCommand { get; }
        private void UploadDayCore(DayCompare dayCompare)
        {
            // A date with no cached local items uploads an empty list for that date.
            if (!exportingDayData_.TryGetValue(dayCompare.Date, out List<IExportItem> elems))
                elems = new List<IExportItem>();

            (EffortRecorderOnline as IExportSynchronizationProvider).ExportDate(dayCompare.Date.Day, dayCompare.Date.Month, dayCompare.Date.Year, elems);

            // Upload all runs on a worker; the bound collections change on the UI thread.
            DispatcherHelper.CheckInvokeOnUI(() => RefreshDayCore(dayCompare));
        }
        /// <summary>
        /// The null check throws inside the try, so a missing row is reported through ExcHandler
        /// rather than escaping the command.
        /// </summary>
        private void UploadDay(DayCompare dayCompare)
        {
            try
            {
                if (dayCompare == null) throw new ArgumentNullException("dayCompare");
                using (OverrideCursor.ShowWaitCursor(false))
                    UploadDayCore(dayCompare);
            }
            catch (Exception exception)
            {
                ExcHandler.ShowException(exception);
            }
        }
        /// <summary>
        /// The row parameter is ignored; every day shares one enablement state.
        /// </summary>
        private bool CanUploadDay(DayCompare dayCompare)
        {
            return EffortRecorderOnline.IsConnected() && canEditTimeRange_;
        }

        #endregion

        #region RefreshDay command

        public IRelayCommand RefreshDayCommand { get; }
        /// <summary>
        /// Updates the row in place from a fresh server read and refreshes the cache so later
        /// comparisons see the same data; UploadDayCore also calls it, which is why null
        /// collections are replaced here and not only rejected in RefreshDay.
        /// </summary>
        private void RefreshDayCore(DayCompare dayCompare)
        {
            EffortRecorderRequestResult expDayElem = EffortRecorderOnline.ReadExportedData(dayCompare.Date, true) ?? new EffortRecorderRequestResult();
            exportedDayData_[dayCompare.Date] = expDayElem;

            if (dayCompare.WorkingTimes == null)
                dayCompare.WorkingTimes = new System.Collections.ObjectModel.ObservableCollection<DayCompareWorkingTime>();
            if (dayCompare.TaskHours == null)
                dayCompare.TaskHours = new System.Collections.ObjectModel.ObservableCollection<DayCompareTaskHour>();

            // Working times are matched by position after sorting, as in PostExportRange; server
            // entries beyond the local count become new server-only rows.
            int wtIdx = 0;
            if (expDayElem.WorkingTimes != null)
                foreach (var item in expDayElem.WorkingTimes.OrderBy(x => x.From))
                {
                    if (wtIdx >= dayCompare.WorkingTimes.Count)
                        dayCompare.WorkingTimes.Add(new DayCompareWorkingTime(null, null, null, item.From, (item.From == null) ? null : item.From.Value.AddMinutes((double)item.Duration), item.Comment));
                    else
                        dayCompare.WorkingTimes[wtIdx].SetExported(item.From, (item.From == null) ? null : item.From.Value.AddMinutes((double)item.Duration), item.Comment);
                    wtIdx++;
                }
            // Rows past the server's count lose their server side: with three rows and one server
            // entry, rows two and three are cleared.
            foreach (var item in dayCompare.WorkingTimes.Skip<DayCompareWorkingTime>(expDayElem.WorkingTimes?.Count ?? 0))
                item.SetExported(null, null, null);


            var expTaskHourUsed = new List<Guid>();
            foreach (var taskHour in dayCompare.TaskHours)
            {
                // Uses the same matching as PostExportRange, but on the Guids stored in the row,
                // so rows that were never resolved to a cost unit still match.
                var exportedTaskHours = expDayElem.TaskHours?
                    .Where(th => (th.CostUnitId == taskHour.CostUnitId && th.TaskId == taskHour.TaskId && th.CostTypeId == taskHour.CostTypeId && (!UseCommentForGroupProjectAndTask || th.Comment == taskHour.Comment)))
                    .ToArray();

                if (exportedTaskHours == null || exportedTaskHours.Length == 0)
                    taskHour.Exported = 0;
                else
                {
                    expTaskHourUsed.AddRange(exportedTaskHours.Select(x => x.Guid));
                    taskHour.Exported = exportedTaskHours.Sum(x => x.Duration ?? 0) / 60.0;
                }
            }

            if (expDayElem.TaskHours != null)
                foreach (EffortRecorderRequestResultTaskHour item in expDayElem.TaskHours.Where(x => !expTaskHourUsed.Contains(x.Guid)))
                    dayCompare.TaskHours.Add(new DayCompareTaskHour
                    {
                        CostUnitCaption = item.CostUnit ?? string.Empty,
                        TaskCaption = item.Task ?? string.Empty,
                        CostUnitId = item.CostUnitId,
                        TaskId = item.TaskId,
                        CostTypeId = item.CostTypeId,
                        Exporting = 0,
                        Exported = (item.Duration ?? 0) / 60.0
                    });
            // Rows with nothing on either side, such as a server-only row whose server entry is
            // gone, are removed; ToList copies first because removing while enumerating the
            // collection would throw.
            foreach (DayCompareTaskHour item in dayCompare.TaskHours.Where(x => x.Exporting == 0 && x.Exported == 0).ToList())
                dayCompare.TaskHours.Remove(item);

            dayCompare.CheckCorrectnes();
        }
        private void RefreshDay(DayCompare dayCompare)
        {
            try
            {
                if (dayCompare == null || dayCompare.WorkingTimes == null || dayCompare.TaskHours == null) throw new ArgumentNullException("dayCompare");
                using (OverrideCursor.ShowWaitCursor(false))
                    RefreshDayCore(dayCompare);
            }
            catch (Exception exception)
            {
                ExcHandler.ShowException(exception);
            }
        }
        private bool CanRefreshDay(DayCompare dayCompare)
        {
            return EffortRecorderOnline.IsConnected();
        }

        #endregion

        #region UploadAllDay command

        public IRelayCommand UploadAllDayCommand { get; }
        /// <summary>
        /// Days upload one after another on a worker task, each refreshing on the UI thread; an
        /// exception stops the remaining days and is rethrown by the await and shown.
        /// </summary>
        private async System.Threading.Tasks.Task UploadAllDay()
        {
            try
            {
                using (OverrideCursor.ShowWaitCursor(false))
                    await System.Threading.Tasks.Task.Factory.StartNew(() => { foreach (DayCompare item in CompareDays) UploadDayCore(item); });
            }
            catch (Exception exception)
            {
                ExcHandler.ShowException(exception);
            }
        }

        private bool CanUploadAllDay()
        {
            return EffortRecorderOnline.IsConnected() && canEditTimeRange_;
        }

        #endregion

        #region RefreshAllDay command

        public IRelayCommand RefreshAllDayCommand { get; }
        private void RefreshAllDay()
        {
            try
            {
                using (OverrideCursor.ShowWaitCursor(false))
                {
                    // Re-runs the whole pipeline only when a data function and range were set
                    // through SetRefreshWeekFunction or SetRefreshMonthFunction; a null result
                    // returns early without the DayElements notification.
                    if (getData_ != null && from_.HasValue && till_.HasValue)
                    {
                        var data = getData_();
                        if (data == null)
                            return;
                        PreExportRange(from_.Value, till_.Value, data);
                        // ExportOneDay is called per date found in the data, and partitioning
                        // stops once isCancel_ becomes true.
                        ExportHelper.PartitionListByDate(data, ExportOneDay, () => { return isCancel_; });
                        PostExportRange(from_.Value, till_.Value, data);
                    }

                    OnPropertyChanged("DayElements");
                }
            }
            catch (Exception exception)
            {
                ExcHandler.ShowException(exception);
            }
        }
        private bool CanRefreshAllDay()
        {
            return EffortRecorderOnline.IsConnected();
        }

        #endregion

        #region CloseWeek command

        public IRelayCommand CloseWeekCommand { get; }
        private void CloseWeek()
        {
            try
            {
                // Uses the latest compared date; with no compared days First throws, which lands
                // in the catch below.
                var date = CompareDays.OrderByDescending(x => x.Date).First().Date;
                if (System.Windows.MessageBox.Show(
                        WorkScheduler.Base.Localization.ResManager.GetLanguageTextFormat("WorkScheduler.EffortRecorder.General", clk_CloseWeek_Demand, date),
                        WorkScheduler.Base.Localization.ResManager.GetLanguageText("WorkScheduler.EffortRecorder.General", clk_CloseWeek_Demand_Title),
                        System.Windows.MessageBoxButton.YesNo
                    ) != System.Windows.MessageBoxResult.Yes
                )
                    return;

                using (OverrideCursor.ShowWaitCursor(false))
                    EffortRecorderOnline.FinializeData(date);

                // Editing stays off for this range until a later PostExportRange computes canEdit
                // again.
                canEditTimeRange_ = false;
                UploadAllDayCommand.RaiseCanExecuteChanged();
                CloseWeekCommand.RaiseCanExecuteChanged();
                UploadDayCommand.RaiseCanExecuteChanged();
            }
            catch (Exception exception)
            {
                ExcHandler.ShowException(exception);
            }
        }
        private bool CanCloseWeek()
        {
            return EffortRecorderOnline.IsConnected() && canEditTimeRange_;
        }

        #endregion

        #region IExportProviderRefreshData

        private Func<IList> getData_;
        private DateTime? from_;
        private DateTime? till_;
        /// <summary>
        /// till is exclusive, so start plus seven days covers exactly seven dates.
        /// </summary>
        public void SetRefreshWeekFunction(Func<IList> getData, DateTime start)
        {
            getData_ = getData ?? throw new ArgumentNullException("getData");
            from_ = start;
            till_ = start.AddDays(7);
        }
        public void SetRefreshMonthFunction(Func<IList> getData, DateTime start)
        {
            getData_ = getData ?? throw new ArgumentNullException("getData");
            from_ = start;
            // AddMonths clamps the day to the target month's length, so a start on the 31st still
            // gets a valid till.
            till_ = start.AddMonths(1);
        }

        /// <summary>
        /// Entries from here carry Type 1, while gaps built in GetExportedItems carry Type 0. Home
        /// office is set when the working-time comment equals HomeOfficeCaption ignoring case.
        /// </summary>
        private EntryRef CreateEntryRef(DateTime from, DateTime till, string wtComment, EffortRecorderRequestResultTaskHour th)
        {
            var er = new EntryRef()
            {
                Idx = -1,
                From = from,
                Till = till,
                Type = 1,
                HomeOffice = HomeOfficeCaption.Equals(wtComment, StringComparison.InvariantCultureIgnoreCase),
                Caption = th.Comment ?? string.Empty,
            };

            if (CostUnitProvider.Current != null)
            {
                // Only active cost units and active tasks matching task and cost type count; if
                // several cost units match, the last sets the keys, and with none CostUnit and
                // Task stay unset.
                foreach (var item in CostUnitProvider.Current.CostUnits.Where(x => !x.Inactive && x.Guid == th.CostUnitId))
                {
                    var tasks = item.Tasks.Where(x => !x.Inactive && x.Guid == th.TaskId && x.ChildGuid == th.CostTypeId);
                    if (tasks.Any())
                    {
                        Task task = tasks.First();
                        er.CostUnit = item.Key;
                        er.Task = task.Key;
                    }
                }
            }
            return er;
        }
        /// <summary>
        /// Walks the working times in server order, cutting each interval into consecutive
        /// task-hour pieces; a task larger than what is left of an interval carries its remainder
        /// into the next one, and gaps between intervals become Type 0 entries. Example:
        /// 08:00-12:00 with tasks of 180 and 120 minutes gives A 08:00-11:00 and B 11:00-12:00 with
        /// 60 left.
        /// </summary>
        IEnumerable<EntryRef> IExportDownloadProvider.GetExportedItems(DateTime date)
        {
            EffortRecorderRequestResult dataRead = EffortRecorderOnline.ReadExportedData(date, false);
            // Empty output when the result or either list is missing, so callers never get partial
            // data.
            if (dataRead == null || dataRead.WorkingTimes == null || dataRead.TaskHours == null) return Array.Empty<EntryRef>();

            var result = new List<EntryRef>();

            var taskHours = new Queue<EffortRecorderRequestResultTaskHour>(dataRead.TaskHours);
            // A Duration 0 placeholder stands for an exhausted queue; the loops treat zero as no
            // task left.
            var currentTh = taskHours.TryDequeue(out EffortRecorderRequestResultTaskHour firstTh) ? firstTh : new EffortRecorderRequestResultTaskHour { Duration = 0 };
            long thDuration = currentTh.Duration ?? 0;
            DateTime? last = null;
            foreach (var wt in dataRead.WorkingTimes)
            {
                if (wt == null) continue;
                // Only the time of day is taken from From and Till; a missing start means
                // midnight, a missing end means the end of the day.
                var start = wt.From == null ? date : date + wt.From.Value.TimeOfDay;
                var end = wt.Till == null ? date.AddHours(24) : date + wt.Till.Value.TimeOfDay;
                if (last.HasValue)
                    result.Add(new EntryRef()
                    {
                        Idx = -1,
                        From = last.Value,
                        Till = start,
                        Type = 0
                    });
                last = end;

                // The thDuration > 0 guard matters: with a zero duration the end test is always
                // true and the loop would keep producing empty pieces.
                while (end >= start.AddMinutes(thDuration) && thDuration > 0)
                {
                    EntryRef erSplit = CreateEntryRef(start, start.AddMinutes(thDuration), wt.Comment, currentTh);
                    result.Add(erSplit);
                    start = start.AddMinutes(thDuration);

                    currentTh = taskHours.TryDequeue(out EffortRecorderRequestResultTaskHour th) ? th : new EffortRecorderRequestResultTaskHour { Duration = 0 };
                    thDuration = currentTh.Duration ?? 0;
                }

                // Time left in the interval goes to the current task, possibly the zero-duration
                // placeholder once tasks run out, leaving thDuration negative.
                if (start < end)
                {
                    EntryRef erWholeTh = CreateEntryRef(start, end, wt.Comment, currentTh);
                    result.Add(erWholeTh);

                    // Subtracts only the minutes used, so the task's rest is placed first in the
                    // next interval.
                    thDuration -= (long)(erWholeTh.Till - erWholeTh.From).TotalMinutes;
                }
            }

            // Task minutes that did not fit into any working time are chained after the last
            // entry, or from 08:00 when nothing was emitted.
            while (thDuration > 0)
            {
                DateTime start = result.Count <= 0 ? date.AddHours(8) : result.LastOrDefault().Till.DateTime;
                EntryRef erWholeTh = CreateEntryRef(start, start.AddMinutes(thDuration), string.Empty, currentTh);
                result.Add(erWholeTh);
                currentTh = taskHours.TryDequeue(out EffortRecorderRequestResultTaskHour th) ? th : new EffortRecorderRequestResultTaskHour { Duration = 0 };
                thDuration = currentTh.Duration ?? 0;
            }

            return result;
        }

        #endregion
    }
}
