/*
 * Compares a month's locally recorded working times and cost unit task hours with what the online
 * effort recorder already holds, and lets single days be uploaded or reloaded afterwards. The
 * export hooks must run in order: PreExportMonth resets the shared per-day caches and CompareDays,
 * ExportOneDay fills the caches with local items and online readings, and PostExportMonth turns
 * every calendar day into a DayCompare row. Disconnect then opens a compare window. The upload and
 * refresh commands rework single rows while the online connection stays open, and it closes when
 * that window unloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.Model;
using WorkScheduler.Plugin.Model;
using WorkScheduler.Plugin.View;

namespace WorkScheduler.Plugin.Export
{
	/// <summary>
	/// Holds the per-day caches between the export hooks and the commands, so UploadDay and
	/// RefreshDay need a finished export run first; before PreExportMonth the caches are null.
	/// </summary>
	public class EffortRecorderOverview : EffortRecorder
	{
		/// <summary>
		/// One row per calendar day of the last exported month, rebuilt by PostExportMonth and
		/// changed in place by RefreshDay.
		/// </summary>
		public List<DayCompare> CompareDays { get; set; } = new List<DayCompare>();

		#region Connection

		public EffortRecorderOverview(IApplicationConfiguration applicationConfiguration, IShowWindow showWindow, LogProviderProxy logProvider, IPluginProxy<ICostUnitProvider> costUnitProvider)
			: base(applicationConfiguration, showWindow)
		{
			LogProvider = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
			CostUnitProvider = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));

			// The online recorder gets the same configuration, window service, log and cost unit
			// providers, and does all reading and uploading of exported data.
			EffortRecorderOnline = new EffortRecorderOnline(applicationConfiguration, showWindow, logProvider, costUnitProvider);

			// Both commands take the DayCompare row they act on and are enabled only while the
			// online recorder is connected.
			UploadDayCommand = new DelegateCommand<DayCompare>("UploadDay", UploadDay, CanUploadDay);
			RefreshDayCommand = new DelegateCommand<DayCompare>("RefreshDay", RefreshDay, CanRefreshDay);
		}

		public override string PluginName => "EffortRecorderOverview";
		protected LogProviderProxy LogProvider { get; }
		protected IPluginProxy<ICostUnitProvider> CostUnitProvider { get; }

		protected EffortRecorderOnline EffortRecorderOnline { get; }

		/// <summary>
		/// Local time items per exported date, the source UploadDay sends for that date.
		/// </summary>
		protected Dictionary<DateTime, List<TimeItem>> exportingDayData_;
		/// <summary>
		/// Online readings per date; a date missing here is read again by PostExportMonth.
		/// </summary>
		internal Dictionary<DateTime, EffortRecorderRequestResult> exportedDayData_;

		public override bool IsConnected()
		{
			// Counts as connected only when both the base recorder and the online recorder are.
			return base.IsConnected() && EffortRecorderOnline.IsConnected();
		}

		public override bool Connect()
		{
			// Because of the short-circuit, the online connection is only attempted after the base
			// connection succeeds.
			return base.Connect() && EffortRecorderOnline.Connect();
		}

		public override void Disconnect()
		{
			// Without a connection nothing is compared, and the flag is only reset. Otherwise the
			// flag stays set until the compare window unloads, which is also when the online
			// connection is closed; after a cancelled export both happen at once.
			if (!IsConnected())
			{
				isConnected_ = false;
				return;
			}

			var view = new EffortRecorderCompare();
			view.Unloaded += (s, e) =>
			{
				isConnected_ = false;
				EffortRecorderOnline.Disconnect();
			};
			if (!isCancel_)
			{
				ShowWindow.Show(this, ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", "EffortRecorderOverview.Title"), PluginName, view, 640, 480, null);
			}
			else
			{
				// No window unloads after a cancelled export, so the connection is closed here.
				isConnected_ = false;
				EffortRecorderOnline.Disconnect();
			}
		}

		#endregion

		#region Export

		protected override void PreExportMonth(int month, int year, IList elems)
		{
			exportingDayData_ = new Dictionary<DateTime, List<TimeItem>>();
			exportedDayData_ = new Dictionary<DateTime, EffortRecorderRequestResult>();
			CompareDays.Clear();
		}

		protected override void ExportOneDay(DateTime exportDate, List<TimeItem> elems)
		{
			// The local items are stored before the online read, so UploadDay has them even if
			// that read fails.
			exportingDayData_[exportDate] = elems;
			try
			{
				// Without an online connection the day gets an empty result, so every local entry
				// shows as not yet exported.
				exportedDayData_[exportDate] = EffortRecorderOnline.IsConnected() ? EffortRecorderOnline.ReadExportedData(exportDate, true) : new EffortRecorderRequestResult() { WorkingTimes = new List<EffortRecorderRequestResultWorkingTime>(), TaskHours = new List<EffortRecorderRequestResultTaskHour>() };
			}
			catch (Exception ex)
			{
				// A failed read is only shown and stores no entry, so PostExportMonth tries the
				// read again; the base export still runs.
				ExcHandler.ShowException(ex);
			}
			base.ExportOneDay(exportDate, elems);
		}

		protected override void PostExportMonth(int month, int year, IList elems)
		{
			bool throwException = false;

			// bool.Parse accepts only true or false in any letter case, so any other option text
			// throws before any day is handled.
			if (bool.Parse(ApplicationConfiguration.GetOptionAsString("EffortRecorderOnline.ShowErrorOnUnknownProjectAndTask")))
			{
				throwException = true;
			}

			DateTime cur = new DateTime(year, month, 1);
			// Walks every calendar day of the month, days without local data included; February
			// 2024 gives 29 passes, the first of the next month being excluded.
			for (DateTime end = cur.AddMonths(1); cur < end; cur = cur.AddDays(1.0))
			{
				RaiseProgressChanged(cur.Day, string.Format("Process: {0}", cur));

				// Seek imported entry
				DayElement dayElem = DayElements.Contains(cur) ? DayElements[cur] : new DayElement(cur);
				EffortRecorderRequestResult expDayElem = null;
				try
				{
					// Uses the reading cached by ExportOneDay and reads online only for dates it
					// left out; a failure yields an empty result so the day still gets a row.
					expDayElem = exportedDayData_.ContainsKey(cur) ? exportedDayData_[cur] : EffortRecorderOnline.ReadExportedData(cur, true);
				}
				catch (Exception ex)
				{
					ExcHandler.ShowException(ex);
					expDayElem = new EffortRecorderRequestResult() { WorkingTimes = new List<EffortRecorderRequestResultWorkingTime>(), TaskHours = new List<EffortRecorderRequestResultTaskHour>() };
				}

				List<Guid> expTaskHourUsed = new List<Guid>();
				List<EffortRecorderRequestResultWorkingTime> expDayTimes = expDayElem.WorkingTimes.OrderBy(x => x.From).ToList();
				// Pairs local and exported working times by position after sorting both by start:
				// with local 08:00 and 13:00 and exported 08:00 only, row two has an empty
				// exported side; with one local and three exported, rows two and three are
				// exported-only, their end being start plus Duration minutes.
				List<DayCompareWorkingTime> dayCompareTimes = dayElem.WorkingTimes.OrderBy(x => x.From).Select((wt, wtIdx) =>
				{
					EffortRecorderRequestResultWorkingTime dr = wtIdx < expDayTimes.Count ? expDayTimes[wtIdx] : new EffortRecorderRequestResultWorkingTime();
					return new DayCompareWorkingTime(wt.From, wt.Till, wt.Comment, dr.From, dr.Till, dr.Comment);
				}).Concat(expDayTimes.Skip(dayElem.WorkingTimes.Count).Select(x => new DayCompareWorkingTime(null, null, null, x.From, x.From?.AddMinutes(x.Duration), x.Comment))).ToList();
				DayCompare dayCompare = new DayCompare(dayElem.Day) { WorkingTimes = new ObservableCollection<DayCompareWorkingTime>(dayCompareTimes) };

				List<DayCompareTaskHour> dayCompareTaskHours = null;
				try
				{
					// Maps each local cost unit task to the provider's cost unit and task; unknown
					// ones are dropped, or throw when the option is set, in which case the catch
					// below shows the error and the day's list starts empty.
					dayCompareTaskHours = dayElem.CostUnitTasks.Select(x =>
					{
						if (!CostUnitProvider.Current.CostUnits.Contains(x.Key.CostUnit))
						{
							if (throwException)
							{
								throw EnrichException(new ArgumentException(ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", "EffortRecorderOnline.Exception.ProjectnumberNotFound", dayElem.Day.ToShortDateString(), x.Key.CostUnit, x.Key.CostUnitCaption)), dayElem.Day, x.Key);
							}
							return null;
						}
						CostUnit cu = CostUnitProvider.Current.CostUnits[x.Key.CostUnit];
						if (!cu.Tasks.ContainsKey(x.Key.Task))
						{
							if (throwException)
							{
								throw EnrichException(new ArgumentException(ResManager.GetLanguageTextFormat("WorkScheduler.Plugin.General", "EffortRecorderOnline.Exception.TaskNotFound", dayElem.Day.ToShortDateString(), x.Key.Task, x.Key.TaskCaption, x.Key.CostUnit)), dayElem.Day, x.Key);
							}
							return null;
						}
						Task t = cu.Tasks[x.Key.Task];
						// Exported entries match on cost unit, task and cost type ids together;
						// their Guids are noted so the loop below does not list them again.
						EffortRecorderRequestResultTaskHour[] expTaskHours = expDayElem.TaskHours.Where(th => th.CostUnitId == cu.Guid && th.TaskId == t.Guid && th.CostTypeId == t.ChildGuid)?.ToArray();
						if (expTaskHours.Length > 0)
						{
							expTaskHourUsed.AddRange(expTaskHours.Select(eth => eth.Guid));
						}

						// Exported converts the summed online minutes to hours, so 30 and 60
						// minutes give 1.5; Exporting takes the local duration unchanged.
						return new DayCompareTaskHour()
						{
							CostUnitNo = cu.Key,
							CostUnitNumber = cu.Projectnumber,
							CostUnitCaption = cu.Description,
							CostUnitId = cu.Guid,
							TaskCaption = t.Description,
							TaskId = t.Guid,
							CostTypeId = t.ChildGuid,
							Exporting = x.Value.Duration,
							Exported = expTaskHours.Sum(eth => eth.Duration.GetValueOrDefault()) / 60.0
						};
					}).Where(x => x != null).ToList();
				}
				catch (Exception ex)
				{
					ExcHandler.ShowException(ex);
					dayCompareTaskHours = new List<DayCompareTaskHour>();
				}

				// Online task hours that matched no local task become rows with nothing to export,
				// carrying only the ids and captions the online data has.
				foreach (EffortRecorderRequestResultTaskHour o in expDayElem.TaskHours.Where(x => !expTaskHourUsed.Contains(x.Guid)))
				{
					dayCompareTaskHours.Add(new DayCompareTaskHour()
					{
						CostUnitCaption = o.CostUnit,
						TaskCaption = o.Task,
						CostUnitId = o.CostUnitId,
						TaskId = o.TaskId,
						CostTypeId = o.CostTypeId,
						Exporting = 0,
						Exported = o.Duration.GetValueOrDefault() / 60.0
					});
				}

				dayCompare.TaskHours = new ObservableCollection<DayCompareTaskHour>(dayCompareTaskHours);
				dayCompare.CheckCorrectnes();

				CompareDays.Add(dayCompare);
			}
		}

		#endregion

		#region Commands

		public ICommand UploadDayCommand { get; }
		private void UploadDay(DayCompare dayCompare)
		{
			try
			{
				using (OverrideCursor.ShowWaitCursor(false))
				{
					List<TimeItem> exportingDayData;
					// A date without local items uploads an empty list.
					if (!exportingDayData_.TryGetValue(dayCompare.Date, out exportingDayData)) exportingDayData = new List<TimeItem>();
					((IExportSynchronizationProvider)EffortRecorderOnline).ExportDate(dayCompare.Date.Day, dayCompare.Date.Month, dayCompare.Date.Year, exportingDayData);
					// RefreshDay reloads the online state afterwards; it catches its own errors,
					// so those never reach the catch here.
					RefreshDay(dayCompare);
				}
			}
			catch (Exception ex)
			{
				ExcHandler.ShowException(ex);
			}
		}
		private bool CanUploadDay(DayCompare dayCompare)
		{
			return EffortRecorderOnline.IsConnected();
		}

		public ICommand RefreshDayCommand { get; }
		private void RefreshDay(DayCompare dayCompare)
		{
			try
			{
				using (OverrideCursor.ShowWaitCursor(false))
				{
					// The fresh reading also replaces the cached one for this date.
					EffortRecorderRequestResult expDayElem = EffortRecorderOnline.ReadExportedData(dayCompare.Date, true);
					exportedDayData_[dayCompare.Date] = expDayElem;

					int wtIdx = 0;
					// Updates rows by the same position pairing as PostExportMonth, appending
					// exported-only rows when the online side now has more entries.
					foreach (EffortRecorderRequestResultWorkingTime wtItem in expDayElem.WorkingTimes.OrderBy(x => x.From))
					{
						if (wtIdx >= dayCompare.WorkingTimes.Count)
						{
							dayCompare.WorkingTimes.Add(new DayCompareWorkingTime(null, null, null, wtItem.From, wtItem.From?.AddMinutes(wtItem.Duration), wtItem.Comment));
							wtIdx++;
						}
						else
						{
							DayCompareWorkingTime wtCmp = dayCompare.WorkingTimes[wtIdx];
							wtCmp.SetExported(wtItem.From, wtItem.From?.AddMinutes(wtItem.Duration), wtItem.Comment);
							wtIdx++;
						}
					}
					// Rows beyond the online count keep their local side but lose the exported
					// one; working time rows are never removed here.
					foreach (DayCompareWorkingTime wtCmp in dayCompare.WorkingTimes.Skip(expDayElem.WorkingTimes.Count))
					{
						wtCmp.SetExported(null, null, null);
					}

					List<Guid> expTaskHourUsed = new List<Guid>();
					// Existing task rows get their exported hours recomputed, and 0 when nothing
					// online matches any more.
					foreach (DayCompareTaskHour tmCmp in dayCompare.TaskHours)
					{
						EffortRecorderRequestResultTaskHour[] expTaskHours = expDayElem.TaskHours.Where(th => th.CostUnitId == tmCmp.CostUnitId && th.TaskId == tmCmp.TaskId && th.CostTypeId == tmCmp.CostTypeId)?.ToArray();
						if (expTaskHours.Length <= 0)
						{
							tmCmp.Exported = 0;
						}
						else
						{
							expTaskHourUsed.AddRange(expTaskHours.Select(x => x.Guid));
							tmCmp.Exported = expTaskHours.Sum(x => x.Duration.GetValueOrDefault()) / 60.0;
						}
					}

					foreach (var eth in expDayElem.TaskHours.Where(x => !expTaskHourUsed.Contains(x.Guid)))
					{
						dayCompare.TaskHours.Add(new DayCompareTaskHour()
						{
							CostUnitCaption = eth.CostUnit,
							TaskCaption = eth.Task,
							CostUnitId = eth.CostUnitId,
							TaskId = eth.TaskId,
							CostTypeId = eth.CostTypeId,
							Exporting = 0,
							Exported = eth.Duration.GetValueOrDefault() / 60.0
						});
					}

					// Rows with nothing on either side, such as an exported-only row whose online
					// entries are gone, are dropped; ToList takes a snapshot because removing from
					// the collection while enumerating it would throw.
					foreach (var item in dayCompare.TaskHours.Where(x => x.Exporting == 0 && x.Exported == 0).ToList())
					{
						dayCompare.TaskHours.Remove(item);
					}

					dayCompare.CheckCorrectnes();
				}
			}
			catch (Exception ex)
			{
				ExcHandler.ShowException(ex);
			}
		}
		private bool CanRefreshDay(DayCompare dayCompare)
		{
			return EffortRecorderOnline.IsConnected();
		}

		#endregion
	}
}
