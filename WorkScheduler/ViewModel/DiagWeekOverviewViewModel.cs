/*
 * Turns recorded work entries into a weekly bar chart of hours. ReadData fills a sorted map from
 * day index to hours, splitting entries at day boundaries. CreateCalenderWeeks must run after it,
 * because it derives the selectable weeks from the first and last recorded day and picks the first
 * selection. The YearWeek and YearWeekTill setters keep the chosen range ordered and call
 * RefreshData, which sums each week's days into a Shape and publishes the list through Charts. The
 * parameterless constructor skips all of this and shows fixed sample weeks and bars.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Util;

namespace WorkScheduler.ViewModel
{
    internal class DiagWeekOverviewViewModel : ViewModelBase
    {
        private readonly IMessenger messenger_;
        private readonly IDataProvider dp_;
        private readonly string file_;

        /// <summary>
        /// Identifies a calendar week by year and week number, ordered by Year first and then by
        /// Week.
        /// </summary>
        public class YearWeekCombo : IComparable<YearWeekCombo>
        {
            public int Year { get; set; }
            public int Week { get; set; }

            /// <summary>
            /// Packs the week into one sortable number, e.g. year 2024 week 5 gives 202405;
            /// RefreshData uses it as the bar's id.
            /// </summary>
            public int GetIndex() { return this.Year * 100 + this.Week; }
            /// <summary>
            /// Week is padded to two digits, so the same week prints as 2024/05.
            /// </summary>
            public override string ToString() { return $"{this.Year}/{this.Week:00}"; }

            /// <summary>
            /// Moves the week's calendar date forward seven days and recomputes year and week, so
            /// stepping past a year's last week lands in the next year rather than on a higher week
            /// number. A new instance is returned, so i++ in RefreshData leaves _yearWeek
            /// untouched.
            /// </summary>
            public static YearWeekCombo operator ++(YearWeekCombo ymc)
            {
                DateUtils.CalendarWeek cw = DateUtils.GetCalenderWeek(ymc.GetDateTime().AddDays(7));
                return new YearWeekCombo() { Year = cw.Year, Week = cw.Week };
            }

            public int CompareTo(YearWeekCombo other)
            {
                // Any instance sorts after null; the YearWeek setter relies on this when
                // _yearWeekTill is still unset.
                if (other == null)
                {
                    return 1;
                }
                if (this.Year > other.Year)
                {
                    return 1;
                }
                if (this.Year < other.Year)
                {
                    return -1;
                }
                if (this.Week > other.Week)
                {
                    return 1;
                }
                if (this.Week < other.Week)
                {
                    return -1;
                }
                return 0;
            }
            public override int GetHashCode()
            {
                return this.Year.GetHashCode() ^ this.Week.GetHashCode();
            }
            public override bool Equals(object obj)
            {
                // A non-YearWeekCombo argument becomes null through as, and CompareTo ranks that
                // lower, so Equals returns false.
                return CompareTo(obj as YearWeekCombo) == 0;
            }

            public DateTime GetDateTime() { return new DateUtils.CalendarWeek(Year, Week).GetDateTime(); }
        }

        private IList<YearWeekCombo> _yearWeeks;
        /// <summary>
        /// Inclusive start and end of the week range shown in the chart.
        /// </summary>
        private YearWeekCombo _yearWeek;
        private YearWeekCombo _yearWeekTill;

        /// <summary>
        /// Hours worked per day, keyed by DateUtils.GetIndex of the day; CreateCalenderWeeks reads
        /// these keys back as year, month and day digits.
        /// </summary>
        private IDictionary<int, double> _allChartData;
        private ReadOnlyCollection<Shape> _charts;

        /// <summary>
        /// Sample data: four weeks of the current year and four fixed bars. No data is read and
        /// CloseCommand stays null. Setting YearWeek here calls RefreshData, which returns at once
        /// because _allChartData is null.
        /// </summary>
        public DiagWeekOverviewViewModel()
        {
            List<Shape> collection = new List<Shape>();

            YearWeeks = new List<YearWeekCombo>()
            {
                new YearWeekCombo() { Year = DateTime.Now.Year, Week = 1 },
                new YearWeekCombo() { Year = DateTime.Now.Year, Week = 2 },
                new YearWeekCombo() { Year = DateTime.Now.Year, Week = 3 },
                new YearWeekCombo() { Year = DateTime.Now.Year, Week = 4 }
            };
            YearWeek = YearWeeks.FirstOrDefault();

            collection.Add(new Shape(14, DateTime.Now.Year.ToString() + "01", 25.0, new List<ValueField>() { new ValueField() { Text = "", Value = 10 }, new ValueField() { Text = "", Value = 15 } }));
            collection.Add(new Shape(24, DateTime.Now.Year.ToString() + "02", 50, new List<ValueField>() { new ValueField() { Text = "", Value = 35 }, new ValueField() { Text = "", Value = 15 } }));
            collection.Add(new Shape(34, DateTime.Now.Year.ToString() + "03", 75, new List<ValueField>() { new ValueField() { Text = "", Value = 60 }, new ValueField() { Text = "", Value = 15 } }));
            collection.Add(new Shape(35, DateTime.Now.Year.ToString() + "04", 99, new List<ValueField>() { new ValueField() { Text = "", Value = 40 }, new ValueField() { Text = "", Value = 59 } }));

            Charts = new ReadOnlyCollection<Shape>(collection);
        }
        /// <summary>
        /// Loads every year and month listed by the provider's ReadINodes.
        /// </summary>
        public DiagWeekOverviewViewModel(IMessenger messenger, IDataProvider dp)
        {
            this.messenger_ = messenger ?? throw new ArgumentNullException("messenger");
            this.dp_ = dp ?? throw new ArgumentNullException("dp");

            CreateCommands();
            this.ReadData();
            this.CreateCalenderWeeks();
        }
        /// <summary>
        /// Reads the entries exported from the given file instead of the provider's months. A null
        /// path throws ArgumentNullException and a missing file throws FileNotFoundException before
        /// anything is read.
        /// </summary>
        public DiagWeekOverviewViewModel(IMessenger messenger, IDataProvider dp, string file)
        {
            this.messenger_ = messenger ?? throw new ArgumentNullException("messenger");
            this.dp_ = dp ?? throw new ArgumentNullException("dp");
            this.file_ = file ?? throw new ArgumentNullException("file");
            if (!File.Exists(this.file_))
            {
                throw new FileNotFoundException();
            }

            CreateCommands();
            this.ReadData();
            this.CreateCalenderWeeks();
        }
        public string GetTitle()
        {
            return ResManager.GetLanguageText("WorkScheduler.General", "Diag.Week.Title");
        }

        public IList<YearWeekCombo> YearWeeks
        {
            get { return this._yearWeeks; }
            set
            {
                if (value != this._yearWeeks)
                {
                    this._yearWeeks = value;
                    this.RaisePropertyChanged(() => this.YearWeeks);
                }
            }
        }
        public YearWeekCombo YearWeek
        {
            get { return this._yearWeek; }
            set
            {
                // Null is ignored, so the selection cannot be cleared.
                if(value == null)
                {
                    return;
                }
                if (!value.Equals(this._yearWeek))
                {
                    this._yearWeek = value;
                    // A start after the end drags the end along, keeping start <= end. On the
                    // first assignment the end is null and is set to the start, so a single week
                    // is shown.
                    if (this._yearWeek.CompareTo(this._yearWeekTill) > 0)
                    {
                        this._yearWeekTill = this._yearWeek;
                        this.RaisePropertyChanged(() => this.YearWeekTill);
                    }
                    this.RaisePropertyChanged(() => this.YearWeek);
                    this.RefreshData();
                }
            }
        }
        public YearWeekCombo YearWeekTill
        {
            get { return this._yearWeekTill; }
            set
            {
                if (!value.Equals(this._yearWeekTill))
                {
                    this._yearWeekTill = value;
                    // Mirror rule: an end before the start pulls the start back to it.
                    if (this._yearWeekTill.CompareTo(this._yearWeek) < 0)
                    {
                        this._yearWeek = this._yearWeekTill;
                        this.RaisePropertyChanged(() => this.YearWeek);
                    }
                    this.RaisePropertyChanged(() => this.YearWeekTill);
                    this.RefreshData();
                }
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
                _charts = value;
                OnPropertyChanged("Charts");
            }
        }

        private void ReadData()
        {
            // Created before the provider check, so later steps always find a map, which stays
            // empty when there is no provider.
            this._allChartData = new SortedDictionary<int, double>();
            if (this.dp_ == null)
            {
                return;
            }
            if (this.file_ == null)
            {
                foreach (var nRef in this.dp_.ReadINodes())
                {
                    var entries = this.dp_.ReadElements(nRef.Year, nRef.Month);
                    ReadData(entries);
                }
            }
            else
            {
                var entries = this.dp_.ExportAllElements(PathUtil.GetFullPathWithoutExtension(this.file_));
                ReadData(entries);
            }
        }
        private void ReadData(EntryRef[] entries)
        {
            foreach (var entry in entries)
            {
                // Entries with Type zero or below add no hours.
                if (entry.Type <= 0)
                {
                    continue;
                }

                DateTime from = entry.From.LocalDateTime;
                DateTime till = entry.Till.LocalDateTime;
                // Splits the span at day boundaries. Each pass credits the part up to till, or up
                // to GetMidnight(from) when till is on a later date, to from's day, then continues
                // from that point. For example, 22:00 to 01:30 next day gives 2 hours to the first
                // day and 1.5 to the second when the split falls at the first day's end.
                while(from < till)
                {
                    int idx = DateUtils.GetIndex(from);
                    if (!this._allChartData.ContainsKey(idx))
                    {
                        this._allChartData[idx] = 0;
                    }
                    DateTime smaller = till;
                    if (from.Date != till.Date)
                    {
                        smaller = DateUtils.GetMidnight(from);
                    }
                    _allChartData[idx] += (DateUtils.ToTimestamp(smaller) - DateUtils.ToTimestamp(from)) / 3600.0;
                    from = smaller;
                }
            }
        }
        private void CreateCalenderWeeks()
        {
            // With no recorded hours, YearWeeks and YearWeek stay unset and no chart is built.
            if (this._allChartData.Count == 0)
            {
                return;
            }

            int from = this._allChartData.Keys.Min();
            int till = this._allChartData.Keys.Max();

            // Decodes the index digit by digit: 20240315 becomes year 2024, month 3, day 15.
            DateTime fromDate = new DateTime(from / 10000, (from / 100) % 100, (from % 100));
            DateTime tillDate = new DateTime(till / 10000, (till / 100) % 100, (till % 100));

            List<YearWeekCombo> calWeeks = new List<YearWeekCombo>();
            // Stepping seven days from the Monday of the first recorded day yields one entry per
            // calendar week, up to the week holding the last day.
            for(fromDate = DateUtils.GetFirstDayOfNextWeek(fromDate).AddDays(-7); fromDate <= tillDate; fromDate = fromDate.AddDays(7))
            {
                var week = DateUtils.GetCalenderWeek(fromDate);
                YearWeekCombo ywc = new YearWeekCombo() { Year = week.Year, Week = week.Week };
                calWeeks.Add(ywc);
            }
            this.YearWeeks = calWeeks;

            // Preselects the current week when it is in range, otherwise the latest one; the
            // YearWeek setter then builds the chart.
            DateUtils.CalendarWeek cyw = DateUtils.GetCalenderWeek(DateTime.Now.Date);
            var entry = calWeeks.LastOrDefault(x => (x.Year == cyw.Year) && (x.Week == cyw.Week));
            this.YearWeek = entry ?? this.YearWeeks.LastOrDefault();
        }
        private void RefreshData()
        {
            if(this._allChartData == null)
            {
                return;
            }

            List<Shape> collection = new List<Shape>();
            // Walks from the start week to the end week inclusive, each step creating a new
            // instance through operator ++.
            for (var i = this._yearWeek; i.CompareTo(this._yearWeekTill) <= 0; i++)
            {
                double sum = 0.0;
                DateTime curMon = i.GetDateTime();
                // Adds the stored hours of each day from the week's date up to, but not including,
                // the first day of the next week; days without an entry count as zero.
                for(var next = DateUtils.GetFirstDayOfNextWeek(curMon); curMon < next; curMon = curMon.AddDays(1))
                {
                    int date = DateUtils.GetIndex(curMon);
                    if (this._allChartData.ContainsKey(date))
                    {
                        sum += this._allChartData[date];
                    }
                }
                collection.Add(new Shape(i.GetIndex(), i.ToString(), sum, new List<ValueField>() { new ValueField() { Value = sum } }));
            }

            Charts = new ReadOnlyCollection<Shape>(collection);
        }

        private void CreateCommands()
        {
            // Closing sends ShowViewClose(false) through the messenger.
            this.CloseCommand = new RelayCommand(new Action(() =>
            {
                this.messenger_.Send(new Base.Notification.ShowViewClose(false));
            }), true);
        }
        public IRelayCommand CloseCommand { get; private set; }
    }
}
