/*
 * Base class for export providers that turn a list of export items into calls, one day at a time,
 * on virtual hooks that do nothing by default. ExportMonth and ExportTask hand the list to
 * ExportHelper.PartitionListByDate along with a per-day handler and a lambda that reads the cancel
 * flag. Cancel sets that flag, and Connect and Disconnect clear it. The monthly path reports
 * either an absence day or start, break and end times plus hours per cost unit. The task path
 * merges back-to-back work items into spans.
 */
using System;
using System.Collections;
using System.Linq;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Common.Auxiliary;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Util;

namespace WorkScheduler.Base.Provider
{
	public abstract class ViewReportProviderBase : Disposable, IExportReportProvider
	{
		/// <summary>
		/// This setting is handled here and is never forwarded to
		/// ApplicationConfiguration_SettingChangedCore.
		/// </summary>
		private const string SettingMakeTimesForLaw = "GeneralExport.MakeTimesForLaw";

		private bool isCancel_ = false;
		private bool isConnected_ = false;
		private DateTime exportStart_ = DateTime.MinValue;

		#region Interface
		public abstract string PluginName { get; }
		#endregion

		#region Constructors
		public ViewReportProviderBase(IApplicationConfiguration applicationConfiguration) : base()
		{
			ApplicationConfiguration = applicationConfiguration ?? throw new ArgumentNullException(nameof(applicationConfiguration));
			ApplicationConfiguration.SettingChanged += ApplicationConfiguration_SettingChanged;
			// Calling the handler once with the stored value sets MakeTimesForLaw at construction;
			// otherwise it would stay false until the setting next changes.
			ApplicationConfiguration_SettingChanged(ApplicationConfiguration, new SettingEventArgs(SettingMakeTimesForLaw, ApplicationConfiguration.GetOptionAsString(SettingMakeTimesForLaw), false));
		}
		#endregion

		protected IApplicationConfiguration ApplicationConfiguration { get; }

		protected bool MakeTimesForLaw { get; private set; }

		protected void ApplicationConfiguration_SettingChanged(object? sender, SettingEventArgs e)
		{
			// Null or unparsable text, or anything other than true, turns the flag off.
			if (e.SettingName == SettingMakeTimesForLaw)
				MakeTimesForLaw = bool.TryParse(e.NewValue, out bool value) && value;
			else
				ApplicationConfiguration_SettingChangedCore(e);
		}

		/// <summary>
		/// Hook for derived classes, called for every setting change except MakeTimesForLaw.
		/// </summary>
		protected virtual void ApplicationConfiguration_SettingChangedCore(SettingEventArgs e) { }



		#region events

		public event EventHandler<ExportProgressEventArgs>? ProgressChanged;

		protected void RaiseProgressChanged(int exportedDay, string statusMsg)
		{
			ProgressChanged?.Invoke(this, new ExportProgressEventArgs(exportedDay, statusMsg));
		}
		#endregion   // events

		public bool Connect()
		{
			// Clearing the flag lets a new export run after an earlier Cancel.
			isCancel_ = false;
			isConnected_ = ConnectCore();
			return isConnected_;
		}

		protected virtual bool ConnectCore() => true;

		public virtual bool IsConnected()
		{
			return isConnected_;
		}
		public void Disconnect()
		{
			isCancel_ = false;
			DisconnectCore();
		}

		protected virtual void DisconnectCore() { }

		public void Cancel()
		{
			// Only sets the flag; ExportHelper.PartitionListByDate reads it through the lambda
			// passed by ExportMonth and ExportTask.
			isCancel_ = true;
		}

		public void ExportMonth(int month, int year, IList elems)
		{
			ArgumentNullException.ThrowIfNull(elems, nameof(elems));

			PreExportMonth(month, year, elems);
			ExportHelper.PartitionListByDate(elems, ExportMonthOneDay, () => isCancel_);
			PostExportMonth(month, year, elems);
		}

		#region Private helpers

		private void ExportMonthOneDay(DateTime exportDate, System.Collections.Generic.List<IExportItem> elems)
		{
			RaiseProgressChanged(exportDate.Day, $"Export: {exportDate}");

			// Feiertag, Krankheit prüfen
			IExportItem? sickholiday = elems.Where(x => x.Type == TimeItemTypes.Holiday || x.Type == TimeItemTypes.Ill || x.Type == TimeItemTypes.ChildSick).FirstOrDefault();
			// The first holiday, ill or child-sick item makes the whole day an absence day: only
			// that hook is called, and times and cost units are skipped. SetChildSick falls back
			// to SetIll by default.
			if (sickholiday != null)
			{
				if (sickholiday.Type == TimeItemTypes.ChildSick)
					SetChildSick(exportDate, sickholiday.CostUnit, sickholiday.Caption);
				else if (sickholiday.Type == TimeItemTypes.Ill)
					SetIll(exportDate, sickholiday.CostUnit);
				else
					SetHoliday(exportDate, sickholiday.CostUnit);
				return;
			}

			// The day runs from the earliest start to the latest end of all its items, breaks
			// included.
			DateTime startP = elems.Min(x => x.From);
			DateTime stopP = elems.Max(x => x.Till);

			DateTime? startBreak = null;
			DateTime? stopBreak = null;
			var breaks = elems.Where(x => x.Type == TimeItemTypes.Break);
			// The break starts where the longest break starts (the earliest one on a tie) and
			// lasts as long as all breaks together; breaks 12:00–12:30 and 15:00–15:15 give
			// 12:00–12:45.
			var pauseWithMaxDuration = breaks.OrderByDescending(x => x.Duration).ThenBy(x => x.From).Take(1).FirstOrDefault();
			if (pauseWithMaxDuration != null)
			{
				startBreak = pauseWithMaxDuration.From;
				stopBreak = pauseWithMaxDuration.From.AddMinutes(breaks.Sum(x => x.Duration.TotalMinutes));
			}

			// The flag and all four times go by reference, so SetTimes gets whatever values
			// CheckTimesForLaw leaves.
			ExportHelper.CheckTimesForLaw(MakeTimesForLaw, ref startP, ref startBreak, ref stopBreak, ref stopP);
			SetTimes(exportDate, startP, startBreak, stopBreak, stopP);

			// Work is summed per cost unit in hours; 90 and 30 minutes on one unit give 2.0.
			foreach (var worktimes in elems.Where(x => x.Type == TimeItemTypes.Work).GroupBy(x => x.CostUnit))
				SetCostUnit(exportDate, worktimes.Key, worktimes.Sum(x => x.Duration.TotalMinutes / 60d));

			// Compensatory time off is reported per cost unit as negative hours.
			foreach (var worktimes in elems.Where(x => x.Type == TimeItemTypes.CompensatoryTimeOff).GroupBy(x => x.CostUnit))
				SetCostUnit(exportDate, worktimes.Key, -1 * worktimes.Sum(x => x.Duration.TotalMinutes / 60d));
		}

		protected virtual void PreExportMonth(int month, int year, IList elems) { }
		protected virtual void PostExportMonth(int month, int year, IList elems) { }

		protected virtual void SetIll(DateTime exportDate, int costUnit) { }

		protected virtual void SetChildSick(DateTime exportDate, int costUnit, string comment) => SetIll(exportDate, costUnit);

		protected virtual void SetHoliday(DateTime exportDate, int costUnit) { }

		protected virtual void SetTimes(DateTime exportDate, DateTime startDate, DateTime? startBreak, DateTime? stopBreak, DateTime stopDate) { }

		protected virtual void SetCostUnit(DateTime exportDate, int costUnit, double timeInHour) { }
		#endregion // Private helpers


		public void ExportTask(DateTime exportStart, IList elems)
		{
			ArgumentNullException.ThrowIfNull(elems, nameof(elems));

			PreExportTask(exportStart, elems);
			// Stored before partitioning so ExportTaskOneDay can number progress days from it.
			exportStart_ = exportStart;
			ExportHelper.PartitionListByDate(elems, ExportTaskOneDay, () => isCancel_);
			PostExportTask(exportStart, elems);
		}

		#region Private helpers

		private void ExportTaskOneDay(DateTime exportDate, System.Collections.Generic.List<IExportItem> elems)
		{
			// Progress days count from 1; a start on the 3rd and a date on the 5th give 3.
			RaiseProgressChanged((exportDate - exportStart_).Days + 1, $"Export: {exportDate} #{elems.Count}");

			PreExportTaskOneDay(exportDate);
			// One official-holiday item flags every span of the day.
			bool isPublicHoliday = elems.Any(x => x.Type == TimeItemTypes.OfficialHoliday);

			string toComment = string.Empty;

			var works = elems
				.Where(x => x.Type == TimeItemTypes.Work) 
				.OrderBy(x => x.From)
				.ThenBy(x => x.Till)
				.ToList();

			// Returning here skips PostExportTaskOneDay even though PreExportTaskOneDay already
			// ran.
			if (works.Count == 0)
				return;

			// merge times
			DateTime listStart = works.First().From;
			// Because listEnd starts at the first item's start, the first item extends the span
			// instead of flushing an empty one.
			DateTime listEnd = listStart;
			foreach (IExportItem time in works)
			{
				// A span closes only when the next item does not start exactly at its end;
				// 8:00–10:00 and 10:00–12:00 merge into 8:00–12:00.
				if (time.From != listEnd)
				{
					SetValue(isPublicHoliday, listStart, listEnd, toComment);

					listStart = time.From;
					listEnd = time.Till;

					toComment = time.Caption ?? "";
				}
				listEnd = time.Till;
				// A caption is added only if the comment does not already contain it as text.
				if (!string.IsNullOrEmpty(time.Caption) && !toComment.Contains(time.Caption))
					toComment += Separator + time.Caption;
			}
			// Flushes the last open span.
			SetValue(isPublicHoliday, listStart, listEnd, toComment);

			PostExportTaskOneDay(exportDate);
		}

		/// <summary>
		/// Derived classes override this to change how captions are joined.
		/// </summary>
		protected virtual string Separator => Environment.NewLine;

		protected virtual void PreExportTask(DateTime exportStart, IList elems) { }
		protected virtual void PostExportTask(DateTime exportStart, IList elems) { }

		protected virtual void PreExportTaskOneDay(DateTime exportDate) { }
		protected virtual void PostExportTaskOneDay(DateTime exportDate) { }

		protected virtual void SetValue(bool isPublicHoliday, DateTime start, DateTime end, string comment) { }

		#endregion // Private helpers

	}
}
