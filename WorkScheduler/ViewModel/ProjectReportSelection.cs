/*
 * Backs the dialog that exports a project report for a date range, a cost unit and one of its
 * tasks. The constructor reads the months that have data and picks the first cost unit and
 * provider. Each change to the range, cost unit or task rebuilds a per-day hour summary through
 * the same filter the export later uses. Report shows a status dialog, runs the chosen provider's
 * export inside it, and then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Notification;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.Model;

namespace WorkScheduler.ViewModel
{
	/// <summary>
	/// Provides the bindable properties and commands for controling the project report selection dialog.
	/// </summary>
	class ProjectReportSelection : Base.Model.ViewModelBase, IDialogViewModel
	{
		/// <summary>
		/// Resource set for the dialog title and the status messages.
		/// </summary>
		const string c_ResxName = "WorkScheduler.General";

		protected readonly IMessenger messenger_;
		protected readonly IShowWindow showWindow_;
		protected readonly IPluginProxy<IDataProvider> dataProvider_;
		protected readonly IPluginProxy<ICostUnitProvider> costUnit_;
		protected readonly IPluginProxy<IExportReportProvider> reportExportProvider_;
		/// <summary>
		/// First day of each month that has data, in ascending order, used to find the whole months
		/// between the selected bounds.
		/// </summary>
		protected readonly List<DateTime> sortedNodes_;
		DateTime selectedFrom_;
		DateTime selectedTill_;
		CostUnit selectedCostUnit_;
		string selectedCostUnitText_;
		int selectedTask_;
		string selectedTaskText_;
		IExportReportProvider selectedProvider_;
		List<string> searchedData_;
		string statusText_;

		/// <summary>
		/// Constructor for the project report selection dialog supports DI.
		/// </summary>
		/// <param name="messenger">The messanger to use.</param>
		/// <param name="showWindow">The show window to use.</param>
		/// <param name="dataProvider">The data provider to use.</param>
		/// <param name="costUnit">The cost unit provider to use.</param>
		/// <param name="reportExport">The report exporter to use.</param>

		[PreferredConstructor]
		public ProjectReportSelection(IMessenger messenger, IShowWindow showWindow
			, IPluginProxy<IDataProvider> dataProvider
			, IPluginProxy<ICostUnitProvider> costUnit
			, IPluginProxy<IExportReportProvider> reportExport)
		{
			this.messenger_ = messenger ?? throw new ArgumentNullException(nameof(messenger));
			this.showWindow_ = showWindow ?? throw new ArgumentNullException(nameof(showWindow));
			this.dataProvider_ = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
			this.costUnit_ = costUnit ?? throw new ArgumentNullException(nameof(costUnit));
			this.reportExportProvider_ = reportExport ?? throw new ArgumentNullException(nameof(reportExport));

			this.Close = new RelayCommand(this.RaiseClose);
			this.Report = AsyncCommands.Create(this.RaiseReport, this.CanRaiseReport);

			sortedNodes_ = dataProvider.Current.ReadINodes()
				.OrderBy(x => x.Year).ThenBy(x => x.Month)
				.Select(x => new DateTime(x.Year, x.Month, 1))
				.ToList();
			// AllowTill is the last day of the latest month: a node for March becomes the 1st of
			// March, plus one month minus one day gives the 31st of March.
			if (sortedNodes_.Count > 0)
			{
				DateTime from = sortedNodes_[0];
				DateTime till = sortedNodes_[sortedNodes_.Count - 1];
				this.AllowFrom = from;
				this.AllowTill = till.AddMonths(1).AddDays(-1);
			}
			else
			{
				// With no data months, the allowed range is the start of the current year up to
				// now.
				this.AllowFrom = new DateTime(DateTime.Now.Year, 1, 1);
				this.AllowTill = DateTime.Now;
			}
			this.CostUnits = CostUnitBindingList.CreateActiveWithSorting(costUnit.Current.CostUnits);
			this.Provider = reportExport.Elements;
			// Backing fields are set directly so no search runs yet, because the filter reads the
			// selected cost unit's key and no cost unit is chosen at this point.
			this.selectedFrom_ = DateTime.Now.Date.AddDays(-7);
			this.selectedTill_ = DateTime.Now.Date;
			// Going through the property picks the first task and runs the first search; with no
			// cost units it stays null and nothing runs.
			this.SelectedCostUnit = this.CostUnits.FirstOrDefault();
			this.SelectedProvider = this.Provider.FirstOrDefault();
		}

		/// <summary>
		/// Gets the dialog title.
		/// </summary>
		/// <returns>String value which represents the title.</returns>
		public string GetTitle()
		{
			return ResManager.GetLanguageText(c_ResxName, "ProjectReportSelection.Title");
		}

		public DateTime AllowFrom { get; }
		public DateTime AllowTill { get; }
		public KeyedCollection<int, CostUnit> CostUnits { get; }

		public DateTime SelectedFrom
		{
			get { return this.selectedFrom_; }
			set 
			{ 
				// A changed bound re-checks whether Report may run and refreshes the preview.
				if (this.SetField(ref this.selectedFrom_, value, nameof(SelectedFrom)))
				{
					Report.RaiseCanExecuteChanged();
					CalculateSearchedData();
				}
			}
		}

		public DateTime SelectedTill
		{
			get { return this.selectedTill_; }
			set
			{
				if (this.SetField(ref this.selectedTill_, value, nameof(SelectedTill)))
				{
					Report.RaiseCanExecuteChanged();
					CalculateSearchedData();
				}
			}
		}

		public CostUnit SelectedCostUnit
		{
			get { return this.selectedCostUnit_; }
			set 
			{ 
				// Runs only on a real change to a non-null unit. The first task, or 0 with
				// fallback text, is written to the fields and announced by hand, so the
				// SelectedTask setter does not start a second search.
				if (this.SetField(ref this.selectedCostUnit_, value, nameof(SelectedCostUnit)) && this.selectedCostUnit_ != null)
				{
					this.SelectedCostUnitText = this.selectedCostUnit_.ToString();
					var selectedTask = this.selectedCostUnit_.Tasks.FirstOrDefault();
					this.selectedTask_ = selectedTask?.Key ?? 0;
					this.selectedTaskText_ = selectedTask?.Description ?? "0 #NotFound#";
					this.OnPropertyChanged("SelectedTask");
					this.OnPropertyChanged("SelectedTaskText");
					// Call after Task P and Text P is set.
					this.CalculateSearchedData();
				}
			}
		}

		public string SelectedCostUnitText
		{
			get { return this.selectedCostUnitText_; }
			set { this.SetField(ref this.selectedCostUnitText_, value, nameof(SelectedCostUnitText)); }
		}
		public int SelectedTask
		{
			get { return this.selectedTask_; }
			set
			{
				if (this.SetField(ref this.selectedTask_, value, nameof(SelectedTask)))
				{
					CalculateSearchedData();
				}
			}
		}

		public string SelectedTaskText
		{
			get { return this.selectedTaskText_; }
			set { this.SetField(ref this.selectedTaskText_, value, nameof(SelectedTaskText)); }
		}

		public IList<IExportReportProvider> Provider { get; }

		public IExportReportProvider SelectedProvider
		{
			get { return this.selectedProvider_; }
			set { this.SetField(ref this.selectedProvider_, value, nameof(SelectedProvider)); }
		}

		public List<string> SearchedData
		{
			get { return this.searchedData_; }
			private set { this.SetField(ref this.searchedData_, value, nameof(SearchedData)); }
		}

		private void CalculateSearchedData()
		{
			try
			{
				var items = GetFilteredItems();
				// One line per day of the entry start: the date and the summed hours with two
				// decimals, so entries from 8:00 to 12:00 and from 13:00 to 17:30 on one day give
				// 8.50h. On error the old list stays.
				this.SearchedData = items.GroupBy(x => x.From.Date)
					.Select(x => $"{x.Key} ({x.Sum(y => (y.Till - y.From).TotalHours):0.00}h)")
					.ToList();
			}
			catch (Exception exc)
			{
				ExcHandler.ShowException(exc);
			}
		}

		/// <summary>
		/// Gets or sets the text in the <see cref="StatusInfoViewModel"/> windows.
		/// </summary>
		public string StatusText
		{
			get { return this.statusText_; }
			private set { this.SetField(ref this.statusText_, value, nameof(StatusText)); }
		}

		private void SetStatusInfoText(string resxKey, params object[] args)
		{
			// The resource text serves as a format string for args.
			this.StatusText = string.Format(ResManager.GetLanguageText(c_ResxName, resxKey), args);
		}

		public IRelayCommand Close { get; private set; }
		private void RaiseClose()
		{
			this.messenger_.TrySend(new ShowViewClose(false));
		}

		private IEnumerable<EntryRef> GetFilteredItems()
		{
			IEnumerable<EntryRef> selection;
			// From mid-January to mid-April: January is read and cut at From, the nodes for
			// February and March fall in [start, end) and are added whole, and April is read and
			// cut at Till.
			DateTime start = new DateTime(this.SelectedFrom.Year, this.SelectedFrom.Month, 1).AddMonths(1);
			DateTime end = new DateTime(this.SelectedTill.Year, this.SelectedTill.Month, 1);
			bool isSameMonth = this.SelectedFrom.Year == this.SelectedTill.Year && this.SelectedFrom.Month == this.SelectedTill.Month;
			selection = this.dataProvider_.Current.ReadElements(this.SelectedFrom.Year, this.SelectedFrom.Month).Where(x => x.From > this.SelectedFrom);
			// Within one month, the single read is cut at both bounds.
			if (isSameMonth)
			{
				selection = selection.Where(x => x.From < this.SelectedTill);
			}
			else
			{
				foreach (DateTime d in this.sortedNodes_.Where(x => start <= x && x < end))
				{
					var nSelection = this.dataProvider_.Current.ReadElements(d.Year, d.Month);
					selection = selection.Union(nSelection);
				}
				selection = selection.Union(this.dataProvider_.Current.ReadElements(this.SelectedTill.Year, this.SelectedTill.Month)
					.Where(x => x.From < this.selectedTill_));
			}
			// Entries with Type -1 pass whatever the cost unit; all others must match the selected
			// cost unit's key and task.
			return selection.Where(x => x.Type == -1 || (x.CostUnit == this.selectedCostUnit_.Key && x.Task == this.selectedTask_))
				.OrderBy(x => x.From);
		}

		public IRelayCommand Report { get; private set; }
		private async Task RaiseReport()
		{
			try
			{
				DateTime start = this.SelectedFrom;
				DateTime end = this.SelectedTill;
				IExportReportProvider prov = this.SelectedProvider;
				// Progress runs from 0 to the whole days between the bounds. The cancel action
				// stops the provider and closes the dialog tagged "prs".
				StatusInfoViewModel statInfo = new StatusInfoViewModel(0, (end - start).Days, () =>
				{
					prov.Cancel();
					messenger_.TrySend(new ShowViewClose(false), "prs");
				})
				{ StatusText = "" };
				// Provider progress is marshalled to the UI thread before it updates the dialog.
				EventHandler<ExportProgressEventArgs> setStat = (s, e) =>
				{
					DispatcherHelper.CheckBeginInvokeOnUI(() =>
					{
						statInfo.SetValue(e.ExportedDay);
						statInfo.StatusText = e.StatusMsg;
					});
				};
				using (OverrideCursor.ShowWaitCursor())
				{
					await showWindow_.ShowDialogAsync(statInfo, "prs", () =>
					{
						// The finally block always closes the dialog, unsubscribes and
						// disconnects, also after a failed connect or an exception.
						try
						{
							prov.ProgressChanged += setStat;
							// On a failed connect the status text is set and the export is
							// skipped.
							if (!prov.Connect())
							{
								this.SetStatusInfoText("Main.Export.DidNotConnect");
								return;
							}
							// Entries are filtered again from the current selection and passed
							// with the start date only.
							List<TimeItem> entries = GetFilteredItems().Select(x => new TimeItem(x)).ToList();
							prov.ExportTask(start, entries);

							this.SetStatusInfoText("Main.Export.Completed");
						}
						catch (Exception exc)
						{
							ExcHandler.ShowException(exc);
						}
						finally
						{
							DispatcherHelper.CheckInvokeOnUI(() =>
							{
								messenger_.TrySend(new ShowViewClose(false), "prs");
							});
							prov.ProgressChanged -= setStat;
							prov.Disconnect();
						}
					});
				}
			}
			catch (Exception exc)
			{
				ExcHandler.ShowException(exc);
			}
		}

		private bool CanRaiseReport()
		{
			// Report is enabled only while From is strictly before Till.
			return this.SelectedFrom < this.SelectedTill;
		}
	}
}
