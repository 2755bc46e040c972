/*
 * Sums worked hours per cost unit and task over a chosen span of year-months and publishes them,
 * filtered, as chart shapes. The constructors fill YearMonths either from the data provider's
 * nodes or from the month span of an export file's entries, then select a month. Setting YearMonth
 * or YearMonthTill keeps the pair ordered and calls RefreshMonthData, which rebuilds _allChartData
 * and CostUnits and selects the "<All>" entry. That selection runs FilterMonthData to set Charts,
 * while later MinHours or CostUnit changes only refilter the cached shapes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Notification;
using WorkScheduler.Base.Util;

#pragma warning disable 1591

namespace WorkScheduler.ViewModel
{
	class DiagMonthOverviewViewModel : Base.Model.ViewModelBase
	{

		
		public DiagMonthOverviewViewModel()
		{
			// data for WPF-designer
			List<Shape> datas = new List<Shape>();
			YearMonths = new List<YearMonthCombo>
			{
				new YearMonthCombo { Year = DateTime.Now.Year, Month = 1 },
				new YearMonthCombo { Year = DateTime.Now.Year, Month = 2 },
				new YearMonthCombo { Year = DateTime.Now.Year, Month = 3 },
				new YearMonthCombo { Year = DateTime.Now.Year, Month = 4 }
			};
			// Because dp_ is null here, the refresh triggered by this setter returns with empty
			// data, so Charts is assigned directly below.
			YearMonth = YearMonths.FirstOrDefault();
			// Bar
			datas.Add(new Shape(25, "000014", 25.0, new List<ValueField> { new ValueField { Text = "x1", Value = 10 }, new ValueField { Text = "x2", Value = 15 } }));
			datas.Add(new Shape(24, "000024", 70.0, new List<ValueField> { new ValueField { Text = "x1", Value = 35 }, new ValueField { Text = "x2", Value = 35 } }));
			datas.Add(new Shape(34, "000034", 85.0, new List<ValueField> { new ValueField { Text = "x1", Value = 60 }, new ValueField { Text = "x2", Value = 25 } }));
			datas.Add(new Shape(74, "000074", 99.0, new List<ValueField> { new ValueField { Text = "x1", Value = 40 }, new ValueField { Text = "x2", Value = 59 } }));
			Charts = new System.Collections.ObjectModel.ReadOnlyCollection<Shape>(datas);
		}

		/// <summary>
		/// Months come from the provider's nodes; CloseCommand is created here and in the file
		/// constructor, never in the parameterless one.
		/// </summary>
		public DiagMonthOverviewViewModel(IMessenger messenger, IPluginProxy<ICostUnitProvider> costUnitProvider, IDataProvider dp)
		{
			messenger_ = messenger ?? throw new ArgumentNullException(nameof(messenger));
			costUnitProvider_ = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));
			dp_ = dp ?? throw new ArgumentNullException(nameof(dp));

			// commands
			CreateCommands();

			// defaults
			_minHours = 0;

			// Calendar-Allocations
			YearMonths = (from y in dp_.ReadINodes()
						  select new YearMonthCombo
						  {
							  Year = y.Year,
							  Month = y.Month
						  })
							.OrderBy(x => x.Year * 100 + x.Month)
							.ToList();
			// With _yearMonthTill still null, CompareTo(null) returns 1, so the setter also makes
			// the latest month the end of the span. If the list is empty, null equals the null
			// field and nothing is refreshed.
			YearMonth = YearMonths.LastOrDefault();
		}

		public DiagMonthOverviewViewModel(IMessenger messenger, IPluginProxy<ICostUnitProvider> costUnitProvider, IDataProvider dp, string file)
		{
			messenger_ = messenger ?? throw new ArgumentNullException(nameof(messenger));
			costUnitProvider_ = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));
			dp_ = dp ?? throw new ArgumentNullException(nameof(dp));
			file_ = file ?? throw new ArgumentNullException(nameof(file));
			if (!File.Exists(file_))
			{
				throw new FileNotFoundException();
			}

			// commands
			CreateCommands();

			// defaults
			_minHours = 0;

			// Calendar-Allocations
			var ya = new List<YearMonthCombo>();
			// The export is addressed by the file path without its extension.
			var allocs = dp_.ExportAllElements(PathUtil.GetFullPathWithoutExtension(file_));
			if (allocs.Length > 0)
			{
				// Only start times bound the range, e.g. earliest 15 Mar and latest 2 May: min
				// becomes 1 Mar and the loop adds Mar, Apr and May, stopping at 1 Jun. No entries
				// leave the list empty.
				var min = allocs.Min(x => x.From).LocalDateTime;
				var max = allocs.Max(x => x.From).LocalDateTime;
				// make year-months from 1th and 1st
				min = new DateTime(min.Year, min.Month, 1);
				while (min <= max)
				{
					ya.Add(new YearMonthCombo { Year = min.Year, Month = min.Month });
					min = min.AddMonths(1);
				}
			}
			YearMonths = ya;
			YearMonth = YearMonths.LastOrDefault();
		}

		public string GetTitle()
		{
			return ResManager.GetLanguageText("WorkScheduler.General", "Diag.Month.Title");
		}

		public class YearMonthCombo : IComparable<YearMonthCombo>
		{
			public int Year { get; set; }
			public int Month { get; set; }

			public override string ToString()
			{
				return $"{Year}/{Month:00}";
			}

			/// <summary>
			/// Returns a new instance, so ym++ in RefreshMonthData never changes _yearMonth;
			/// DateTime handles year rollover, e.g. 2024/12 becomes 2025/01.
			/// </summary>
			public static YearMonthCombo operator ++(YearMonthCombo ymc)
			{
				var dt = new DateTime(ymc.Year, ymc.Month, 1).AddMonths(1);
				return new YearMonthCombo { Year = dt.Year, Month = dt.Month };
			}

			public int CompareTo(YearMonthCombo other)
			{
				// Null sorts below every instance, which lets the first YearMonth assignment pull
				// YearMonthTill along.
				if (other == null)
				{
					return 1;
				}
				if (Year > other.Year)
				{
					return 1;
				}
				if (Year < other.Year)
				{
					return -1;
				}
				if (Month > other.Month)
				{
					return 1;
				}
				if (Month < other.Month)
				{
					return -1;
				}
				return 0;
			}
		}

		private readonly IMessenger messenger_;
		private readonly IPluginProxy<ICostUnitProvider> costUnitProvider_;
		private readonly IDataProvider dp_;
		private readonly string file_;

		private IList<YearMonthCombo> _yearMonths;
		public IList<YearMonthCombo> YearMonths
		{
			get { return _yearMonths; }
			set
			{
				// Reference comparison: a different instance with the same year and month still
				// raises the event.
				if (value == _yearMonths)
				{
					return;
				}
				_yearMonths = value;
				RaisePropertyChanged(() => YearMonths);
			}
		}

		private YearMonthCombo _yearMonth;
		public YearMonthCombo YearMonth
		{
			get { return _yearMonth; }
			set
			{
				if (value == _yearMonth)
				{
					return;
				}
				_yearMonth = value;
				// Keeps the start no later than the end by moving the end forward, e.g. start
				// 2024/05 with end 2024/03 makes both 2024/05.
				if (_yearMonth.CompareTo(_yearMonthTill) > 0)
				{
					_yearMonthTill = _yearMonth;
					RaisePropertyChanged(() => YearMonthTill);
				}
				RaisePropertyChanged(() => YearMonth);
				// Refreshes only after both bounds are consistent, since the month loop runs from
				// start to end inclusive.
				RefreshMonthData();
			}
		}

		private YearMonthCombo _yearMonthTill;
		public YearMonthCombo YearMonthTill
		{
			get { return _yearMonthTill; }
			set
			{
				if (value == _yearMonthTill)
				{
					return;
				}
				_yearMonthTill = value;
				// Mirror rule: an end before the start drags the start back to it.
				if (_yearMonthTill.CompareTo(_yearMonth) < 0)
				{
					_yearMonth = _yearMonthTill;
					RaisePropertyChanged(() => YearMonth);
				}
				RaisePropertyChanged(() => YearMonthTill);
				RefreshMonthData();
			}
		}

		private double _minHours;
		public double MinHours
		{
			get { return _minHours; }
			set
			{
				if (value == _minHours)
				{
					return;
				}
				_minHours = value;
				RaisePropertyChanged(() => MinHours);
				// Filters the cached shapes without reading the provider again.
				FilterMonthData();
			}
		}

		private IDictionary<int, CostUnit> _costUnits;
		public IDictionary<int, CostUnit> CostUnits
		{
			get { return _costUnits; }
			set
			{
				if (value == _costUnits)
				{
					return;
				}
				_costUnits = value;
				RaisePropertyChanged(() => CostUnits);
			}
		}

		private KeyValuePair<int, CostUnit> _costUnit;
		public KeyValuePair<int, CostUnit> CostUnit
		{
			get { return _costUnit; }
			set
			{
				// Key -1 is always accepted so that reselecting "<All>" after a refresh still
				// reaches FilterMonthData; the default starting key is 0.
				if (value.Key == _costUnit.Key && value.Key != -1)
				{
					return;
				}
				_costUnit = value;
				RaisePropertyChanged(() => CostUnit);
				FilterMonthData();
			}
		}

		private IList<Shape> _allChartData;
		private System.Collections.ObjectModel.ReadOnlyCollection<Shape> _charts;
		public System.Collections.ObjectModel.ReadOnlyCollection<Shape> Charts
		{
			get { return _charts; }
			private set
			{
				_charts = value;
				OnPropertyChanged();
			}
		}

		private void RefreshMonthData()
		{
			// The cache is reset before the null check so filtering after an early return sees no
			// stale shapes.
			_allChartData = new List<Shape>();
			if(dp_ == null)
			{
				return;
			}

			// Cost unit key, then task key, then summed hours; sorting fixes the shape order by
			// cost unit key.
			var datas = new SortedDictionary<int, SortedDictionary<int, double>>();
			if(file_ == null)
			{
				// One provider read per month, both bounds inclusive.
				for (var ym = _yearMonth; ym.CompareTo(_yearMonthTill) <= 0; ym++)
				{
					var entries = dp_.ReadElements(ym.Year, ym.Month);
					RefreshMonthData(entries, ref datas);
				}
			}
			else
			{
				var from = new DateTime(_yearMonth.Year, _yearMonth.Month, 1);
				// End is the last second of the end month, e.g. 2024/02 gives 2024-02-29 23:59:59.
				var till = new DateTime(_yearMonthTill.Year, _yearMonthTill.Month, 1).AddMonths(1).AddSeconds(-1);
				// The whole export is read again on every refresh.
				var allEntries = dp_.ExportAllElements(PathUtil.GetFullPathWithoutExtension(file_));
				var entries = allEntries.Where(x => from <= x.From && x.From <= till).ToArray();
				RefreshMonthData(entries, ref datas);
			}
			RefreshCostUnits(datas);
		}

		private void RefreshMonthData(EntryRef[] entries, ref SortedDictionary<int, SortedDictionary<int, double>> datas)
		{
			foreach (var ar in entries)
			{
				// Entries with a Type of zero or below add no hours.
				if (ar.Type > 0)
				{
					double hours = 0;
					if (!datas.ContainsKey(ar.CostUnit))
					{
						datas[ar.CostUnit] = new SortedDictionary<int, double>();
					}
					var tasks = datas[ar.CostUnit];
					if (tasks.ContainsKey(ar.Task))
					{
						hours = tasks[ar.Task];
					}
					// Duration is added as fractional hours, e.g. 08:00 to 12:30 adds 4.5 to that
					// task.
					hours += (ar.Till - ar.From).TotalHours;
					tasks[ar.Task] = hours;
				}
			}
		}

		private void RefreshCostUnits(SortedDictionary<int, SortedDictionary<int, double>> datas)
		{
			var cus = new Dictionary<int, CostUnit>();
			// Synthetic "<All>" entry under key -1, which FilterMonthData treats as no cost unit
			// filter.
			cus.Add(-1, new CostUnit(-1, "<All>"));
			foreach (var item in datas)
			{
				// A key the provider does not know gives an empty description and task texts, and
				// a null dictionary value.
				var cu = costUnitProvider_.Current.CostUnits.FirstOrDefault(x => x.Key == item.Key);
				var cuDescription = cu == null ? "" : cu.ToString();
				var shape = new Shape(
					item.Key,
					cuDescription,
					item.Value.Sum(x => x.Value),
					item.Value.Select(x =>
						new ValueField
						{
							Text = cu == null ? "" : (cu.Tasks.FirstOrDefault(t => t.Key == x.Key) ?? new Task()).Description,
							Value = x.Value
						}).ToList());
				_allChartData.Add(shape);
				cus.Add(item.Key, cu);
			}
			CostUnits = cus;
			// Assigning through the setter runs FilterMonthData, so Charts is rebuilt after every
			// refresh.
			CostUnit = CostUnits.First();
		}

		private void FilterMonthData()
		{
			var charts = new List<Shape>();
			foreach (var d in _allChartData)
			{
				// A negative key means every cost unit passes this check.
				if (CostUnit.Key >= 0)
				{
					if (d.Key != CostUnit.Key)
					{
						continue;
					}
				}
				// Compares the cost unit's total hours, so with the default of 0 every shape with
				// a non-negative total is shown.
				if (d.Value >= _minHours)
				{
					charts.Add(d);
				}
			}
			Charts = new System.Collections.ObjectModel.ReadOnlyCollection<Shape>(charts);
		}

		#region Commands
		private void CreateCommands()
		{
			CloseCommand = new RelayCommand(() =>
			{
				// Asks the host to close this view by messenger; the command is created always
				// enabled.
				messenger_.Send(new ShowViewClose(false));
			}, true);
		}
		public IRelayCommand CloseCommand { get; private set; }

		#endregion
	}
}
