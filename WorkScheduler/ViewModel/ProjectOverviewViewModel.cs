/*
 * Builds the figures for a project overview dialog from time entries. Entries come either from the
 * data provider, read month by month, or from an export of one file. Only entries inside the
 * selected day range are kept, and they become per-cost-unit hour charts, counts of day types and
 * a few summary values. The constructors fix the allowed range and call SetTimesAndLoadData. That
 * method sets the selection and runs RefreshProjectData, whose steps share the fields
 * _allChartData, _dayListData and _extraData and must run in order. Changing the selection reloads
 * everything, while CostUnit and MinHours only refilter the cached charts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Notification;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.Util;

namespace WorkScheduler.ViewModel
{
    /// <summary>
    /// The view model for project overviews.
    /// </summary>
    internal class ProjectOverviewViewModel : Base.Model.ViewModelBase, IDialogViewModel
    {
        #region class fields

        private readonly IMessenger messenger_;
        private readonly IPluginProxy<ICostUnitProvider> costUnitProvider_;
        /// <summary>
        /// Null only after the parameterless constructor; RefreshProjectData then stops after
        /// zeroing the day list.
        /// </summary>
        private readonly IDataProvider dp_;
        /// <summary>
        /// When set, every refresh takes its entries from an export of this file instead of reading
        /// the provider month by month.
        /// </summary>
        private readonly string file_;

        /// <summary>
        /// Default hours per weekday, used as a day's expected hours in CountDay unless a
        /// working-time provider replaces them in the constructor.
        /// </summary>
        private static readonly Dictionary<DayOfWeek, double> c_WorkingTimes = new Dictionary<DayOfWeek, double>()
        {
            { DayOfWeek.Monday, 8 },
            { DayOfWeek.Tuesday, 8 },
            { DayOfWeek.Wednesday, 8 },
            { DayOfWeek.Thursday, 8 },
            { DayOfWeek.Friday, 8 },
            { DayOfWeek.Saturday, 0 },
            { DayOfWeek.Sunday, 0 },
        };

        /// <summary>
        /// Default pattern for cost unit texts that count as non-project hours in RefreshExtraData;
        /// ReadSettings replaces it with the configured pattern.
        /// </summary>
        private static readonly Regex c_FilterNotProject = new Regex("^(DPI|AA).*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Key -1 marks the no-filter choice: FilterOverviewData only filters by cost unit for keys
        /// of zero or more.
        /// </summary>
        private static readonly CostUnit AllCostUnit = new CostUnit(-1, "<All>");

        #endregion

        /// <summary>
        /// Builds the view model without services, using fixed chart values.
        /// </summary>
        public ProjectOverviewViewModel()
        {
            // dp_ is null here, so this only sets the range and selection and zeroes the day list.
            // AllowTill is the first day of the year, so the selection becomes that single day.
            SetTimesAndLoadData(new DateTime(DateTime.Now.Year, 4, 30), new DateTime(DateTime.Now.Year, 1, 1));

            List<Shape> charts = new List<Shape>
            {
                new Shape(25, "000014", 25, new List<ValueField>
                {
                    new ValueField
                    {
                        Text = "x1",
                        Value = 10,
                    },
                    new ValueField
                    {
                        Text = "x2",
                        Value = 15,
                    },
                }),
                new Shape(24, "000024", 70, new List<ValueField>
                {
                    new ValueField
                    {
                        Text = "x1",
                        Value = 35,
                    },
                    new ValueField
                    {
                        Text = "x2",
                        Value = 35,
                    },
                }),
                new Shape(34, "000034", 85, new List<ValueField>
                {
                    new ValueField
                    {
                        Text = "x1",
                        Value = 60,
                    },
                    new ValueField
                    {
                        Text = "x2",
                        Value = 25,
                    },
                }),
                new Shape(74, "000074", 99, new List<ValueField>
                {
                    new ValueField
                    {
                        Text = "x1",
                        Value = 40,
                    },
                    new ValueField
                    {
                        Text = "x2",
                        Value = 59,
                    },
                }),
            };
            // With no services, these charts stay until MinHours or CostUnit changes.
            // FilterOverviewData then replaces them with the filtered _allChartData, which is
            // empty here.
            Charts = new ReadOnlyCollection<Shape>(charts);

            List<Shape> dayListCharts = new List<Shape>
            {
                new Shape((int)TimeItemTypes.Work, $"#{TimeItemTypes.Work}", 240, null),
                new Shape((int)TimeItemTypes.Holiday, $"#{TimeItemTypes.Holiday}", 35, null),
                new Shape((int)TimeItemTypes.Ill, $"#{TimeItemTypes.Ill}", 15, null),
            };
            // RefreshProjectData returns before DisplayUnfilteredData when dp_ is null, so this
            // list is not overwritten by the load above.
            DayListCharts = new ReadOnlyCollection<Shape>(dayListCharts);
        }
        public ProjectOverviewViewModel(IMessenger messenger, IApplicationConfiguration applicationConfiguration, IPluginProxy<ICostUnitProvider> costUnitProvider, IDataProvider dp, WorkingTimeProvider wtp)
        {
            messenger_ = messenger ?? throw new ArgumentNullException(nameof(messenger));
            costUnitProvider_ = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));
            dp_ = dp ?? throw new ArgumentNullException(nameof(dp));
            ArgumentNullException.ThrowIfNull(wtp, nameof(wtp));

            // ReadSettings must run before SetTimesAndLoadData so that comment grouping and the
            // project filter apply to the first load.
            CreateCommands();
            ReadSettings(applicationConfiguration);

            _minHours = 0;
            // These assignments replace the field initializer defaults with the provider's work
            // week and hours per weekday.
            startOfWeek_ = wtp.StartWorkWeek;
            endOfWeek_ = wtp.EndWorkWeek;
            calcWorkingTimes_ = wtp.CalcWorkingTimes;

            // Year*100+Month sorts chronologically because a month never exceeds 99: month 11 of
            // one year gives Y*100+11, which is below January of the next year, (Y+1)*100+1.
            List<INodeRef> allNodes = dp_.ReadINodes().OrderBy(x => x.Year * 100 + x.Month).ToList();
            DateTime from, till;
            if (allNodes.Count == 0)
            {
                till = DateTime.Now;
                // From the first of the current month up to now. For example, on day 17
                // AddDays(-16) lands on day 1, and the time of day is kept.
                from = till.AddDays(-till.Day + 1);
            }
            else
            {
                INodeRef first = allNodes.First();
                INodeRef last = allNodes.Last();
                from = new(first.Year, first.Month, 1);
                // The range covers whole months: nodes for months 3 and 5 of one year give the
                // first day of month 3 up to the last day of month 5.
                till = new DateTime(last.Year, last.Month, 1).AddMonths(1).AddDays(-1);
            }
            SetTimesAndLoadData(from, till);
        }
        public ProjectOverviewViewModel(IMessenger messenger, IApplicationConfiguration applicationConfiguration, IPluginProxy<ICostUnitProvider> costUnitProvider, IDataProvider dp, string file, WorkingTimeProvider wtp)
        {
            messenger_ = messenger ?? throw new ArgumentNullException(nameof(messenger));
            costUnitProvider_ = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));
            dp_ = dp ?? throw new ArgumentNullException(nameof(dp));
            file_ = file ?? throw new ArgumentNullException(nameof(file));
            // Existence is checked before any reading, so a missing file fails here rather than in
            // the export.
            if (!File.Exists(file_)) throw new FileNotFoundException();

            CreateCommands();
            ReadSettings(applicationConfiguration);

            _minHours = 0;
            startOfWeek_ = wtp.StartWorkWeek;
            endOfWeek_ = wtp.EndWorkWeek;
            calcWorkingTimes_ = wtp.CalcWorkingTimes;

            EntryRef[] entries = dp_.ExportAllElements(PathUtil.GetFullPathWithoutExtension(file_));
            if (entries.Length > 0)
            {
                DateTime from, till;

                from = entries.Min(x => x.From).LocalDateTime;
                // The upper bound is the latest start time, not the latest end. If the export is
                // empty, SetTimesAndLoadData is never called and nothing is loaded until a
                // selection property changes.
                till = entries.Max(x => x.From).LocalDateTime;
                from = new(from.Year, from.Month, 1);
                SetTimesAndLoadData(from, till);
            }
        }

        #region IDialogViewModel Member

        /// <summary>
        /// The dialog title comes from the language resources.
        /// </summary>
        public string GetTitle() => ResManager.GetLanguageText("WorkScheduler.General", "Diag.Project.Title");

        #endregion

        #region methods

        /// <summary>
        /// Initializers used only by the parameterless constructor; the other constructors
        /// overwrite these three.
        /// </summary>
        private readonly DayOfWeek startOfWeek_ = DayOfWeek.Monday;
        private readonly DayOfWeek endOfWeek_ = DayOfWeek.Friday;
        private readonly Dictionary<DayOfWeek, double> calcWorkingTimes_ = c_WorkingTimes;
        /// <summary>
        /// Share of a day's hours worked at home from which CountDay counts a full home office day.
        /// </summary>
        private double _fullHomeofficeDayQuota = 0.9;
        private Regex _filterNotProject = c_FilterNotProject;
        private CostUnit _costUnit = AllCostUnit;

        private void ReadSettings(IApplicationConfiguration applicationConfiguration)
        {
            // The option is a whole percentage. For example, 90 becomes 0.9.
            _fullHomeofficeDayQuota = applicationConfiguration.GetOptionAsInt(Settings.FullHomeofficeDayQuota) / 100d;
            // A missing or unparsable option turns grouping off, since TryParse must succeed and
            // yield true.
            _useCommentForGrouping = bool.TryParse(applicationConfiguration.GetOptionAsString(Settings.UseCommentForGrouping), out bool res) && res;
            // The configured pattern replaces the default and is matched without regard to case.
            _filterNotProject = new Regex(applicationConfiguration.GetOptionAsString(Settings.ProjectOverviewProjectFilter), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }
        /// <summary>
        /// Sets the allowed range and selects its last month. Writing the backing fields avoids the
        /// property setters, which would each trigger a reload.
        /// </summary>
        private void SetTimesAndLoadData(DateTime allowFrom, DateTime allowTill)
        {
            AllowFrom = allowFrom;
            AllowTill = allowTill;
            // The first day of AllowTill's month. For example, AllowTill on the 30th gives
            // AddDays(-29), so the selection runs from the 1st to the 30th.
            _selectionFrom = AllowTill.Date.AddDays(-AllowTill.Day + 1);
            _selectionTill = AllowTill;
            RefreshProjectData();
        }

        public DateTime AllowFrom
        {
            get;
            private set;
        }

        public DateTime AllowTill
        {
            get;
            private set;
        }
        public DateTime SelectionFrom
        {
            get
            {
                return _selectionFrom;
            }
            set
            {
                if (_selectionFrom != value)
                {
                    _selectionFrom = value;
                    // Keeps From ≤ Till by pulling Till along. For example, moving From past Till
                    // makes both the new From date.
                    if (_selectionFrom > SelectionTill)
                    {
                        _selectionTill = _selectionFrom;
                        OnPropertyChanged(nameof(SelectionTill));
                    }
                    OnPropertyChanged(nameof(SelectionFrom));
                    using (OverrideCursor.ShowWaitCursor())
                    {
                        // A selection change reloads and recalculates all data, shown with a wait
                        // cursor.
                        RefreshProjectData();
                    }
                }
            }
        }

        public DateTime SelectionTill
        {
            get
            {
                return _selectionTill;
            }
            set
            {
                if (_selectionTill != value)
                {
                    _selectionTill = value;
                    // The mirror of the SelectionFrom rule: moving Till before From pulls From
                    // down to it.
                    if (_selectionTill < _selectionFrom)
                    {
                        _selectionFrom = _selectionTill;
                        OnPropertyChanged(nameof(SelectionFrom));
                    }
                    OnPropertyChanged(nameof(SelectionTill));
                    using (OverrideCursor.ShowWaitCursor())
                    {
                        RefreshProjectData();
                    }
                }
            }
        }

        /// <summary>
        /// Charts only show cost units whose total hours reach this value; zero or less turns the
        /// filter off. Changing it refilters without reloading.
        /// </summary>
        public double MinHours
        {
            get
            {
                return _minHours;
            }
            set
            {
                if (SetField(ref _minHours, value))
                {
                    using (OverrideCursor.ShowWaitCursor())
                    {
                        FilterOverviewData();
                    }
                }
            }
        }
        private void SetCostUnits(IDictionary<int, CostUnit> newValue)
        {
            SetField(ref _costUnits, newValue, nameof(CostUnits));
        }
        /// <summary>
        /// Values of the dictionary built in RefreshCostUnits, including the no-filter entry with
        /// key -1.
        /// </summary>
        public ICollection<CostUnit> CostUnits
        {
            get
            {
                return _costUnits.Values;
            }
        }
        public CostUnit CostUnit
        {
            get
            {
                return _costUnit;
            }
            set
            {
                // Reselecting the key -1 entry still refilters. A null value is ignored.
                if (value is not null && (value.Key != _costUnit.Key || value.Key == -1))
                {
                    _costUnit = value;
                    using (OverrideCursor.ShowWaitCursor())
                    {
                        FilterOverviewData();
                    }
                }
                // Raised even when nothing changed, so a bound selector re-reads the value
                // actually kept, for example after a null was rejected.
                OnPropertyChanged(nameof(CostUnit));
            }
        }

        public ReadOnlyCollection<Shape> Charts
        {
            get
            {
                return _charts;
            }
            private set
            {
                SetField(ref _charts, value);
            }
        }

        public ReadOnlyCollection<Shape> DayListCharts
        {
            get
            {
                return _dayListCharts;
            }
            private set
            {
                SetField(ref _dayListCharts, value);
            }
        }

        public ReadOnlyDictionary<string, string> ExtraCharts
        {
            get
            {
                return _extraCharts;
            }
            private set
            {
                SetField(ref _extraCharts, value);
            }
        }

        /// <summary>
        /// Recomputes every figure for the current selection. A new chart list is started each time
        /// so charts from the previous selection are not kept.
        /// </summary>
        private void RefreshProjectData()
        {
            _allChartData = new List<Shape>();

            // Zeroed before the null check so the day list has every category even when no
            // provider exists.
            CreateDayList(out _dayListData);
            if (dp_ is null)
            {
                return;
            }
            List<EntryRef> relevantEntries = new();
            if (file_ is not null)
            {
                relevantEntries.AddRange(dp_.ExportAllElements(PathUtil.GetFullPathWithoutExtension(file_)));
            }
            else
            {
                // Reads month by month from the first of SelectionFrom's month up to SelectionTill's
                // month. The filter below trims entries outside the exact day range.
                for (DateTime monthStart = SelectionFrom.Date.AddDays(1 - SelectionFrom.Day); monthStart <= SelectionTill; monthStart = monthStart.AddMonths(1))
                {
                    relevantEntries.AddRange(dp_.ReadElements(monthStart.Year, monthStart.Month));
                }
            }
            // Entries are kept by their start date only, within SelectionFrom..SelectionTill
            // inclusive.
            EntryRef[] workEntries = [.. relevantEntries.Where(x => SelectionFrom <= x.From.Date && x.From.Date <= SelectionTill)];

            SortedDictionary<int, SortedDictionary<int, SortedDictionary<string, double>>> interim = new();
            double workdayHours = 0;
            // Order matters here. RefreshDayList yields the expected workday hours, and
            // RefreshCostUnits fills _allChartData. RefreshExtraData needs both.
            RefreshOverviewData(workEntries, out interim, _useCommentForGrouping);
            RefreshDayList(workEntries, out _dayListData, ref workdayHours);
            RefreshCostUnits(interim);
            RefreshExtraData(workdayHours);

            DisplayUnfilteredData();
        }
        /// <summary>
        /// Every DayDataTypes value gets a zero count so that all categories are shown. The sorted
        /// dictionary orders them by enum value, PublicHoliday first.
        /// </summary>
        private static void CreateDayList(out SortedDictionary<DayDataTypes, int> datas)
        {
            datas = new SortedDictionary<DayDataTypes, int>();
            foreach (var item in Enum.GetValues(typeof(DayDataTypes)))
            {
                datas[(DayDataTypes)item] = 0;
            }
        }
        /// <summary>
        /// Counts one category per calendar day and adds up the expected hours of working days.
        /// Only days with at least one entry are visited, so days without entries add no expected
        /// hours.
        /// </summary>
        private void RefreshDayList(EntryRef[] entries, out SortedDictionary<DayDataTypes, int> datas, ref double workdayHours)
        {
            CreateDayList(out datas);
            if (entries.Length == 0)
            {
                return;
            }
            List<EntryRef> dayEntries = [];
            bool isHoliday = false;

            // Sorting by start, then end, fixes the entry order within each day, which decides
            // which absence CountDay sees first.
            var groupedEntries = from x in entries
                                 orderby x.From, x.Till
                                 group x by x.From.Date;
            foreach (var currentDay in groupedEntries)
            {
                foreach (var item in currentDay)
                {
                    // A public holiday entry only flags its day. Break entries are left out of
                    // dayEntries altogether.
                    if ((TimeItemTypes)item.Type == TimeItemTypes.OfficialHoliday)
                    {
                        isHoliday = true;
                    }
                    else if ((TimeItemTypes)item.Type != TimeItemTypes.Break)
                    {
                        dayEntries.Add(item);
                    }
                }
                // dayEntries and isHoliday are reset after each day so nothing carries over to the
                // next date.
                CountDay(currentDay.Key, isHoliday, dayEntries, ref datas, ref workdayHours);
                dayEntries.Clear();
                isHoliday = false;
            }
        }
        /// <summary>
        /// Adds the day's expected hours and places the day in one category. A day counts as a
        /// public holiday or an absence if any such entry exists; otherwise it counts as office,
        /// half home office or home office by its share of home office hours.
        /// </summary>
        private void CountDay(DateTime date, bool isPublicHoliday, List<EntryRef> dayEntries, ref SortedDictionary<DayDataTypes, int> target, ref double workdayHours)
        {
            // DayOfWeek values run from Sunday 0 to Saturday 6, so the work week is matched as a
            // numeric range. A weekday public holiday adds no expected hours.
            if (startOfWeek_ <= date.DayOfWeek && date.DayOfWeek <= endOfWeek_)
            {
                if (isPublicHoliday)
                {
                    target[DayDataTypes.PublicHoliday] += 1;
                }
                else
                {
                    workdayHours += calcWorkingTimes_[date.DayOfWeek];
                }
            }
            if (dayEntries.Count == 0)
            {
                return;
            }

            // Only the first absence in time order decides, so a day with both vacation and
            // illness counts once.
            List<EntryRef> absences = dayEntries.Where(x => (TimeItemTypes)x.Type == TimeItemTypes.Holiday
                                                         || (TimeItemTypes)x.Type == TimeItemTypes.CompensatoryTimeOff
                                                         || (TimeItemTypes)x.Type == TimeItemTypes.Ill
                                                         || (TimeItemTypes)x.Type == TimeItemTypes.ChildSick).Take(1).ToList();
            if (absences.Count > 0)
            {
                switch ((TimeItemTypes)absences[0].Type)
                {
                    case TimeItemTypes.Holiday:
                        target[DayDataTypes.Vacation] += 1;
                        break;
                    case TimeItemTypes.CompensatoryTimeOff:
                        target[DayDataTypes.CompensatoryTimeOff] += 1;
                        break;
                    case TimeItemTypes.ChildSick:
                        target[DayDataTypes.ChildSick] += 1;
                        break;
                    case TimeItemTypes.Ill:
                        target[DayDataTypes.Ill] += 1;
                        break;
                }
                return;
            }

            // Home office share of the day's hours. For example, 6 h at home out of 8 h gives
            // 0.75, which with a 0.9 threshold counts as half home office. Below 0.001 counts as
            // office, which absorbs rounding noise.
            double totalHours = dayEntries.Sum(x => (x.Till - x.From).TotalHours);
            double homeofficeQuota = dayEntries.Where(x => x.HomeOffice).Sum(x => (x.Till - x.From).TotalHours) / totalHours;
            if (homeofficeQuota < 0.001)
            {
                target[DayDataTypes.Office] += 1;
            }
            else if (homeofficeQuota >= _fullHomeofficeDayQuota)
            {
                target[DayDataTypes.Homeoffice] += 1;
            }
            else
            {
                target[DayDataTypes.HalfHomeoffice] += 1;
            }
        }
        /// <summary>
        /// Sums hours into a tree of cost unit → task → caption.
        /// </summary>
        private static void RefreshOverviewData(EntryRef[] entries, out SortedDictionary<int, SortedDictionary<int, SortedDictionary<string, double>>> datas, bool useCommentforGrouping)
        {
            datas = new();
            foreach (var item in entries)
            {
                // Only types above Break contribute hours: work and absences, not breaks and
                // public holidays.
                if ((TimeItemTypes)item.Type > TimeItemTypes.Break)
                {
                    if (!datas.TryGetValue(item.CostUnit, out var task))
                    {
                        task = new SortedDictionary<int, SortedDictionary<string, double>>();
                        datas[item.CostUnit] = task;
                    }
                    if (!task.TryGetValue(item.Task, out var detail))
                    {
                        detail = new SortedDictionary<string, double>();
                        task[item.Task] = detail;
                    }
                    // Without comment grouping every caption is empty, so all entries of a task
                    // merge into one sum. For example, 1.5 h and 2 h give 3.5 h under "".
                    string caption = useCommentforGrouping ? item.Caption ?? string.Empty : string.Empty;
                    if (!detail.TryGetValue(caption, out var value))
                    {
                        value = 0;
                    }
                    value += (item.Till - item.From).TotalHours;
                    detail[caption] = value;
                }
            }
        }
        private void RefreshCostUnits(SortedDictionary<int, SortedDictionary<int, SortedDictionary<string, double>>> datas)
        {
            // The current choice is remembered so the selection can be kept across reloads.
            CostUnit costUnit = CostUnit;
            Dictionary<int, CostUnit> costUnits = new()
            {
                [AllCostUnit.Key] = AllCostUnit
            };
            foreach (var item in datas)
            {
                // Cost units unknown to the provider still get a chart, under a placeholder name.
                if (!costUnitProvider_.Current.CostUnits.TryGetValue(item.Key, out var refer))
                {
                    refer = new CostUnit(item.Key, $"<<<error>>>");
                }
                string referText = refer.ToString();
                // The chart value is the cost unit's total over all tasks and captions; each task
                // and caption pair becomes one ValueField.
                Shape chart = new(item.Key, referText, item.Value.Sum(x => x.Value.Sum(y => y.Value)), item.Value.SelectMany(x =>
                {

                    // Text is the task description, or a default Task's description when the task
                    // is unknown. A caption is appended after " - ".
                    string text = refer is null ? "" : (refer.Tasks.FirstOrDefault(e => e.Key == x.Key) ?? new WorkScheduler.Base.Model.Task()).Description;
                    return x.Value.Select(k => new ValueField
                    {
                        Text = k.Key.Length == 0 ? text : $"{text} - {k.Key}",
                        Value = k.Value
                    });
                }).ToList());
                _allChartData.Add(chart);
                costUnits.Add(item.Key, refer);
            }

            SetCostUnits(costUnits);
            // Keeps the previous cost unit when it still occurs in the new data, otherwise falls
            // back to the no-filter entry.
            _costUnit = costUnit is not null && costUnits.TryGetValue(costUnit.Key, out var consider) ? consider : AllCostUnit;
            FilterOverviewData();
            OnPropertyChanged(nameof(CostUnit));
        }
        /// <summary>
        /// Sorts each cost unit's hours into project or other by matching its chart text against
        /// the filter pattern. It uses all charts, so the cost unit and MinHours filters do not
        /// change these figures.
        /// </summary>
        private void RefreshExtraData(double workdayHours)
        {
            _extraData.Clear();
            double projectHours = 0;
            double otherHours = 0;
            foreach (var item in _allChartData)
            {
                if (_filterNotProject.IsMatch(item.Text))
                {
                    otherHours += item.Value;
                }
                else
                {
                    projectHours += item.Value;
                }
            }
            _extraData[ExtraDataTypes.ProjectHours] = projectHours.ToString("0.00 h");
            _extraData[ExtraDataTypes.OtherHours] = otherHours.ToString("0.00 h");
            _extraData[ExtraDataTypes.WorkdayHours] = workdayHours.ToString("0.00 h");
            // The "%" format multiplies by 100. For example, 120 h of project time over 160
            // expected hours gives "75.00 %".
            _extraData[ExtraDataTypes.Utilization] = (projectHours / workdayHours).ToString("0.00 %");
        }
        /// <summary>
        /// Turns the day counts and summary values into localized display data. Resource keys are
        /// built from the enum value names.
        /// </summary>
        private void DisplayUnfilteredData()
        {
            var list = (from x in _dayListData
                        select new Shape((int)x.Key, ResManager.GetLanguageText("WorkScheduler.General", "Diag.Overview.DayList.DayDataTypes." + x.Key.ToString()), x.Value)).ToList();
            DayListCharts = new ReadOnlyCollection<Shape>(list);

            Dictionary<string, string> dict =
                (from k in _extraData
                 select new
                 {
                     Key = ResManager.GetLanguageText("WorkScheduler.General", $"Diag.Overview.ExtraData.{nameof(ExtraDataTypes)}.{k.Key}"),
                     Value = k.Value
                 }).ToDictionary(v => v.Key, v => v.Value);
            ExtraCharts = new ReadOnlyDictionary<string, string>(dict);
        }
        /// <summary>
        /// Rebuilds Charts from _allChartData using the cost unit and minimum hour filters.
        /// </summary>
        private void FilterOverviewData()
        {
            IEnumerable<Shape> datas = _allChartData;
            if (CostUnit.Key >= 0)
            {
                datas = datas.Where(x => x.Key == CostUnit.Key);
            }
            if (_minHours > 0d)
            {
                datas = datas.Where(x => x.Value >= _minHours);
            }
            // ReadOnlyCollection needs an IList, so filtered sequences are copied. Unfiltered, the
            // collection wraps _allChartData itself.
            if (datas is not IList<Shape>)
            {
                List<Shape> list = new();
                list.AddRange(datas);
                datas = list;
            }
            Charts = new ReadOnlyCollection<Shape>((IList<Shape>)datas);
        }

        private bool _useCommentForGrouping;
        private DateTime _selectionFrom;
        private DateTime _selectionTill;
        private double _minHours;
        private IDictionary<int, CostUnit> _costUnits;
        /// <summary>
        /// Unfiltered charts of the current selection, one per cost unit; the filters read from
        /// here.
        /// </summary>
        private IList<Shape> _allChartData;
        private ReadOnlyCollection<Shape> _charts;
        private SortedDictionary<DayDataTypes, int> _dayListData;
        private ReadOnlyCollection<Shape> _dayListCharts;
        private ReadOnlyDictionary<string, string> _extraCharts;

        #endregion

        #region IClose Member

        private void CreateCommands()
        {
            // Closing sends a ShowViewClose(false) message rather than closing a view directly.
            CloseCommand = new RelayCommand((Action)(() => messenger_.Send(new ShowViewClose(false))));
        }
        public IRelayCommand CloseCommand { get; private set; }

        /// <summary>
        /// Summary values keyed by type, cleared and refilled on each refresh.
        /// </summary>
        private readonly Dictionary<ExtraDataTypes, string> _extraData = [];

        #endregion

        #region subtypes

        /// <summary>
        /// Day categories for the day list. The value -1 puts public holidays first in the sorted
        /// counts and is also their chart key.
        /// </summary>
        private enum DayDataTypes
        {
            PublicHoliday = -1,
            Office,
            HalfHomeoffice,
            Homeoffice,
            Ill,
            ChildSick,
            Vacation,
            CompensatoryTimeOff,
        }
        /// <summary>
        /// Summary figures filled by RefreshExtraData; their names also form the resource keys for
        /// the labels.
        /// </summary>
        private enum ExtraDataTypes
        {
            ProjectHours,
            OtherHours,
            WorkdayHours,
            Utilization,
        }

        #endregion
    }
}
