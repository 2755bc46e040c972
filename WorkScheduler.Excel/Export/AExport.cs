/*
 * Common base class for the Excel export providers. Connect takes a workbook path from a file
 * dialog and then lets the subclass rebuild its connection. ExportMonth calls the subclass hooks
 * in order: PreExportMonth, then ExportOneDay for each day's group of items until the cancel flag
 * is set, then PostExportMonth. ExportOneDay turns one day's items into a single hook call. That
 * is an absence (ill or holiday), or else the start and end times plus the hours booked to each
 * cost unit. The law-related time adjustment follows the "GeneralExport.MakeTimesForLaw" setting,
 * which the class keeps in step through the SettingChanged event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Util;

namespace WorkScheduler.Excel.Export
{
	public abstract class AExport : IExportProvider
	{
		protected IApplicationConfiguration ApplicationConfiguration { get; private set; }

		/// <summary>
		/// Set by Cancel and cleared again on each successful Connect; ExportMonth reads it through
		/// a lambda so every check sees the current value.
		/// </summary>
		protected bool isCancel_;
		protected bool isConnected_;

		protected bool makeTimesForLaw_ = true;

		/// <summary>
		/// Holds the workbook path chosen in Connect; empty until a dialog is confirmed.
		/// </summary>
		protected string _filePath="";

		public AExport(IApplicationConfiguration applicationConfiguration)
		{
			ApplicationConfiguration = applicationConfiguration;

			// The constructor subscribes first and then calls the handler once with the current
			// option value. Without that call the flag would keep its default of true until the
			// option changed.
			ApplicationConfiguration.SettingChanged += ApplicationConfiguration_SettingChanged;

			ApplicationConfiguration_SettingChanged(ApplicationConfiguration, new SettingEventArgs("GeneralExport.MakeTimesForLaw", ApplicationConfiguration.GetOptionAsString("GeneralExport.MakeTimesForLaw"), false));
		}

		private void ApplicationConfiguration_SettingChanged(object sender, SettingEventArgs e)
		{
			if (e.SettingName == "GeneralExport.MakeTimesForLaw")
			{
				// Any value that bool.TryParse rejects, including a missing option, counts as
				// false: "True" gives true, and "yes" gives false.
				makeTimesForLaw_ = (bool.TryParse(e.NewValue, out bool value) && value);
			}
		}

		public abstract bool OnConnectionStringChanged();

		public abstract string PluginName { get; }

		public virtual void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns false if the dialog is closed or cancelled; _filePath then stays unchanged. If
		/// OnConnectionStringChanged fails, the new path stays stored but the provider is not
		/// marked connected.
		/// </summary>
		public virtual bool Connect()
		{
			var openFileDlg = new OpenFileDialog
			{
				DefaultExt = "xlsx",
				Filter = "Excel Workbooks only (*.xls*)|*.xls*",
				FilterIndex = 1,
				CheckFileExists = false
			};

			var result = openFileDlg.ShowDialog();
			if (result == null || result.Value == false)
			{
				return false;
			}
			_filePath = openFileDlg.FileName;

			if (!OnConnectionStringChanged())
			{
				return false;
			}

			isConnected_ = true;
			// Clearing the cancel flag here keeps an earlier Cancel from stopping the next export.
			isCancel_ = false;

			return true;
		}

		public virtual void Disconnect()
		{
			isConnected_ = false;
		}

		public virtual void Cancel()
		{
			isCancel_ = true;
		}

		public virtual bool IsConnected()
		{
			return isConnected_;
		}

		protected void RaiseProgressChanged(int exportedDay, string statusMsg)
		{
			ProgressChanged?.Invoke(this, new ExportProgressEventArgs(exportedDay, statusMsg));
		}

		public event EventHandler<ExportProgressEventArgs> ProgressChanged;

		protected abstract void PreExportMonth(int month, int year, IList elems);

		protected abstract void PostExportMonth(int month, int year, IList elems);

		protected abstract void SetIll(DateTime exportDate, int costUnit);

		protected abstract void SetHoliday(DateTime exportDate, int costUnit);

		protected abstract void SetTimes(DateTime exportDate, DateTime startDate, DateTime? startBreak,
			DateTime? stopBreak,
			DateTime stopDate);

		protected abstract void SetCostUnit(DateTime exportDate, int costUnit, double timeInHour);

		public void ExportMonth(int month, int year, IList elems)
		{
			PreExportMonth(month, year, elems);

			ExportHelper.PartitionListByDate(elems, ExportOneDay, () => isCancel_);

			PostExportMonth(month, year, elems);
		}

		protected virtual void ExportOneDay(DateTime exportDate, List<IExportItem> elems)
		{
			// The day of the month is the progress value, so a month's export reports values from
			// 1 up to 31.
			RaiseProgressChanged(exportDate.Day, string.Format("Export: {0}", exportDate));
			
			// Absence items outrank everything else: the first absence item in list order decides
			// the day, and work items on that day are not exported.
			var typical = elems.Where(x => x.Type == TimeItemTypes.Holiday ||
			                               x.Type == TimeItemTypes.Ill ||
			                               x.Type == TimeItemTypes.ChildSick).FirstOrDefault();

			if (typical != null)
			{
				if (typical.Type == TimeItemTypes.ChildSick)
				{
					SetChildSick(exportDate, typical.CostUnit, typical.Caption);
					return;
				}
				if (typical.Type == TimeItemTypes.Ill)
				{
					SetIll(exportDate, typical.CostUnit);
					return;
				}

				SetHoliday(exportDate, typical.CostUnit);
				return;
			}

			// The span runs from the earliest start to the latest end of any item on the day,
			// breaks included.
			var from = elems.Min(x => x.From);
			var till = elems.Max(x => x.Till);

			DateTime? breakFrom = null;
			DateTime? breakTill = null;

			var breaks = elems.Where(x => x.Type == TimeItemTypes.Break);
			// The longest break, with ties going to the earliest, fixes the break start. The end
			// is that start plus the total of all breaks. For example, breaks 12:00–12:30 and
			// 15:00–15:15 export as 12:00–12:45.
			var longBreak = breaks.OrderByDescending(x => x.Duration).ThenBy(x => x.From).Take(1).FirstOrDefault();
			if (longBreak != null)
			{
				breakFrom = longBreak.From;
				breakTill = longBreak.From.AddMinutes(breaks.Sum(x => x.Duration.TotalMinutes));
			}
			
			// All four times are passed by reference, so SetTimes receives the values after the
			// law check has adjusted them.
			ExportHelper.CheckTimesForLaw(makeTimesForLaw_, ref from, ref breakFrom, ref breakTill, ref till);
			
			SetTimes(exportDate, from, breakFrom, breakTill, till);

			foreach (var groupByCostUnit in elems.Where(x => x.Type == TimeItemTypes.Work).GroupBy(x => x.CostUnit))
			{
				// Minutes are summed per cost unit and turned into hours: 90 and 45 minutes on one
				// unit give 2.25.
				SetCostUnit(exportDate, groupByCostUnit.Key, groupByCostUnit.Sum(x => x.Duration.TotalMinutes / 60.0));
			}

			foreach (var groupByCostUnit in elems.Where(x => x.Type == TimeItemTypes.CompensatoryTimeOff).GroupBy(x => x.CostUnit))
			{
				// Compensatory time off is booked as negative hours, so 120 minutes gives -2.0. A
				// cost unit that has both kinds of item gets two SetCostUnit calls.
				SetCostUnit(exportDate, groupByCostUnit.Key, groupByCostUnit.Sum(x => x.Duration.TotalMinutes / 60.0) * (-1));
			}
		}

		/// <summary>
		/// The default maps a sick-child day to SetIll and ignores the caption; subclasses can
		/// override this to use the comment.
		/// </summary>
		protected virtual void SetChildSick(DateTime exportDate, int costUnit, string comment)
		{
			SetIll(exportDate, costUnit);
		}
	}
}
