/*
 * Exports scheduled work into a timesheet workbook chosen by the user, using one worksheet as a
 * template that is copied once per calendar week. Connecting opens or creates the file. Before an
 * export, project and user header cells are filled into the template from the first item. Each day
 * then clones the template whenever the week changes and places that day's block of rows by its
 * distance from the week's first exported date. Each entry writes its times into the next row of
 * the block, and the day's collected comments are written when the day ends. Cell positions come
 * from configuration, and disconnecting saves and closes the workbook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Provider;
using WorkScheduler.Base.Util;
using WorkScheduler.Excel.Common;

namespace WorkScheduler.Excel.Export
{
	public sealed class ExcelTimesheetReport : ViewReportProviderBase
	{
		private const string pluginName_ = "ExcelTimesheetReport";

		internal const string clk_Exception = "ExcelTimesheetReport.Exception";
		/// <summary>
		/// Resource key of the message raised when a day has more entries than the rows reserved
		/// for it.
		/// </summary>
		internal const string clk_Exception_ToMuchRowsPerDay = "ExcelTimesheetReport.Exception.ToMuchRowsPerDay";

		/// <summary>
		/// Names of the configuration options that override the layout fields below; each is read
		/// once in the constructor and again whenever the setting changes.
		/// </summary>
		internal const string SettingTableName = "ExcelTimesheetReport.TableName";
		internal const string SettingStartRow = "ExcelTimesheetReport.StartRow";
		internal const string SettingDayRows = "ExcelTimesheetReport.DayRows";
		internal const string SettingPublicHolidayCol = "ExcelTimesheetReport.PublicHolidayCol";
		internal const string SettingDateCol = "ExcelTimesheetReport.DateCol";
		internal const string SettingFromTimeCol = "ExcelTimesheetReport.FromTimeCol";
		internal const string SettingCommentCol = "ExcelTimesheetReport.CommentCol";
		internal const string SettingProjectNoCol = "ExcelTimesheetReport.ProjectNoCol";
		internal const string SettingProjectNoRow = "ExcelTimesheetReport.ProjectNoRow";
		internal const string SettingProjectCol = "ExcelTimesheetReport.ProjectCol";
		internal const string SettingProjectRow = "ExcelTimesheetReport.ProjectRow";
		internal const string SettingUserCol = "ExcelTimesheetReport.UserCol";
		internal const string SettingUserRow = "ExcelTimesheetReport.UserRow";

		private readonly IPluginProxy<ICostUnitProvider> costUnitProvider_;

		// Table settings
		private string tableName_ = "KW xxx";
		/// <summary>
		/// Row and column numbers are passed straight to the worksheet, and the defaults apply
		/// until a setting parses as an integer.
		/// </summary>
		private int startRow_ = 18;
		/// <summary>
		/// Rows reserved for one day; this limits the entries per day and is also the stride
		/// between day blocks.
		/// </summary>
		private int dayRows_ = 3;

		private int publicHolidyCol_ = 1;
		private int dateCol_ = 2;
		private int fromTimeCol_ = 4;
		private int commentCol_ = 8;
		private int projectNoCol_ = 17;
		private int projectNoRow_ = 4;
		private int projectCol_ = 6;
		private int projectRow_ = 5;
		/// <summary>
		/// A column of 0 or less disables the user header, and the same holds for the project
		/// number and project description columns.
		/// </summary>
		private int userCol_ = 17;
		private int userRow_ = 5;

		// Current values
		private OpenXmlWorkbook? owb_;
		/// <summary>
		/// The template sheet, named by tableName_, which receives the header values before the
		/// export.
		/// </summary>
		private OpenXmlWorksheet? ows_;
		/// <summary>
		/// The copy of the template for the calendar week being written; all day rows go here.
		/// </summary>
		private OpenXmlWorksheet? owsNow_;
		/// <summary>
		/// First row of the current day's block.
		/// </summary>
		private int currentRow_;
		/// <summary>
		/// Number of entries already written for the current day.
		/// </summary>
		private int dayOffsetRow_;
		/// <summary>
		/// First exported date of the current week's sheet, null until the first day of an export.
		/// </summary>
		private DateTime? firstDate_;
		/// <summary>
		/// Comments of the current day's entries, joined with Separator.
		/// </summary>
		private string dayComment_ = "";

		public ExcelTimesheetReport(IPluginProxy<ICostUnitProvider> costUnitProvider, IApplicationConfiguration applicationConfiguration)
			: base(applicationConfiguration)
		{
			costUnitProvider_ = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));
			// Routes every stored option through the change handler so that the fields start from
			// the configuration; an option that is missing or does not parse keeps its default.
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingTableName, applicationConfiguration.GetOptionAsString(SettingTableName)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingStartRow, applicationConfiguration.GetOptionAsString(SettingStartRow)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingDayRows, applicationConfiguration.GetOptionAsString(SettingDayRows)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingPublicHolidayCol, applicationConfiguration.GetOptionAsString(SettingPublicHolidayCol)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingDateCol, applicationConfiguration.GetOptionAsString(SettingDateCol)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingFromTimeCol, applicationConfiguration.GetOptionAsString(SettingFromTimeCol)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingCommentCol, applicationConfiguration.GetOptionAsString(SettingCommentCol)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingProjectNoCol, applicationConfiguration.GetOptionAsString(SettingProjectNoCol)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingProjectNoRow, applicationConfiguration.GetOptionAsString(SettingProjectNoRow)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingProjectCol, applicationConfiguration.GetOptionAsString(SettingProjectCol)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingProjectRow, applicationConfiguration.GetOptionAsString(SettingProjectRow)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingUserCol, applicationConfiguration.GetOptionAsString(SettingUserCol)));
			ApplicationConfiguration_SettingChangedCore(new SettingEventArgs(SettingUserRow, applicationConfiguration.GetOptionAsString(SettingUserRow)));
		}

		#region Overrides

		#region IDisposable-Overrides

		/// <inheritdoc cref="Disposable.DisposeCore()"/>
		protected override void DisposeCore()
		{
			// Dispose managed data
			owsNow_ = null;
			ows_ = null;
			// Disposing the workbook saves it to the file and closes it.
			owb_?.Dispose();
			owb_ = null;

			GC.SuppressFinalize(this);
		}

		#endregion IDisposable-Overrides

		#region IApplicationConfigurationChanged-Override

		/// <inheritdoc cref="ApplicationConfigurationChangedBase.ApplicationConfiguration_SettingChangedCore(SettingEventArgs)"/>
		protected override void ApplicationConfiguration_SettingChangedCore(SettingEventArgs e)
		{
			switch (e.SettingName)
			{
				case SettingTableName:
					{
                        // A missing value leaves an empty table name rather than the default.
                        tableName_ = e.NewValue ?? "";
						break;
					}

				case SettingStartRow:
					{
						// A value that does not parse as an integer keeps the previous value, so
						// "abc" leaves 18 in place.
						startRow_ = int.TryParse(e.NewValue, out int v) ? v : startRow_;
						break;
					}

				case SettingDayRows:
					{
						dayRows_ = int.TryParse(e.NewValue, out int v) ? v : dayRows_;
						break;
					}

				case SettingPublicHolidayCol:
					{
						publicHolidyCol_ = int.TryParse(e.NewValue, out int v) ? v : publicHolidyCol_;
						break;
					}

				case SettingDateCol:
					{
						dateCol_ = int.TryParse(e.NewValue, out int v) ? v : dateCol_;
						break;
					}

				case SettingFromTimeCol:
					{
						fromTimeCol_ = int.TryParse(e.NewValue, out int v) ? v : fromTimeCol_;
						break;
					}

				case SettingCommentCol:
					{
						commentCol_ = int.TryParse(e.NewValue, out int v) ? v : commentCol_;
						break;
					}

				case SettingProjectNoCol:
					{
						projectNoCol_ = int.TryParse(e.NewValue, out int v) ? v : projectNoCol_;
						break;
					}

				case SettingProjectNoRow:
					{
						projectNoRow_ = int.TryParse(e.NewValue, out int v) ? v : projectNoRow_;
						break;
					}

				case SettingProjectCol:
					{
						projectCol_ = int.TryParse(e.NewValue, out int v) ? v : projectCol_;
						break;
					}

				case SettingProjectRow:
					{
						projectRow_ = int.TryParse(e.NewValue, out int v) ? v : projectRow_;
						break;
					}

				case SettingUserCol:
					{
						userCol_ = int.TryParse(e.NewValue, out int v) ? v : userCol_;
						break;
					}

				case SettingUserRow:
					{
						userRow_ = int.TryParse(e.NewValue, out int v) ? v : userRow_;
						break;
					}
			}
		}

		#endregion IApplicationConfigurationChanged-Override

		public override string PluginName => pluginName_;

		#region ViewReportProviderBase

		/// <summary>
		/// Name formats for GetUserNameEx; only NameDisplay and NameFullyQualifiedDN are used here.
		/// </summary>
		private enum EXTENDED_NAME_FORMAT : int
		{
			NameUnknown = 0,
			NameFullyQualifiedDN = 1,
			NameSamCompatible = 2,
			NameDisplay = 3,
			NameUniqueId = 6,
			NameCanonical = 7,
			NameUserPrincipal = 8,
			NameCanonicalEx = 9,
			NameServicePrincipal = 10,
			NameDnsDomain = 12
		}

		[DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool GetUserNameEx(EXTENDED_NAME_FORMAT nameFormat, StringBuilder userName, ref uint userNameSize);

		/// <summary>
		/// Escapes characters with special meaning in an LDAP search filter as a backslash plus two
		/// hex digits, so a(b becomes a\28b.
		/// </summary>
		private static string EscapeLdapFilterValue(string value)
		{
			var sb = new StringBuilder(value.Length);
			foreach (var ch in value)
			{
				switch (ch)
				{
					case '\\': sb.Append(@"\5c"); break;
					case '*': sb.Append(@"\2a"); break;
					case '(': sb.Append(@"\28"); break;
					case ')': sb.Append(@"\29"); break;
					case '\0': sb.Append(@"\00"); break;
					default: sb.Append(ch); break;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Resolves a name for the header, trying in turn the directory displayName of the current
		/// account, the Win32 display name, the distinguished name, and finally the plain account
		/// name; any exception moves on to the next source.
		/// </summary>
		private static string GetDisplayUsername()
		{
			var identity = WindowsIdentity.GetCurrent();
			var parts = identity.Name.Split('\\');
			// A name without a backslash is not split, so domain and user come from the
			// environment instead.
			var domain = parts.Length > 1 ? parts[0] : Environment.UserDomainName;
			var user = parts.Length > 1 ? parts[1] : Environment.UserName;

			try
			{
				using var de = new DirectoryEntry($"LDAP://{domain}");
				using var ds = new DirectorySearcher(de)
				{
					Filter = $"(sAMAccountName={EscapeLdapFilterValue(user)})"
				};

				ds.PropertiesToLoad.Add("displayName");
				var result = ds.FindOne();

				if (result != null && result.Properties.Contains("displayName"))
				{
					// A null first value falls back to the account name.
					return result.Properties["displayName"][0]?.ToString() ?? user;
				}
			}
			catch
			{
				// Fall through to Win32 P/Invoke
			}

			try
			{
				uint size = 256;
				StringBuilder sb = new StringBuilder((int)size);
				if (GetUserNameEx(EXTENDED_NAME_FORMAT.NameDisplay, sb, ref size))
				{
					if (sb.Length > 0) return sb.ToString();
				}

				// Fallback to Active Directory FQDN (CN={Last Name} {First Name},OU=...)
				size = (uint)sb.Capacity;
				// size is reset to the buffer capacity because the first call may have changed it.
				if (GetUserNameEx(EXTENDED_NAME_FORMAT.NameFullyQualifiedDN, sb, ref size))
				{
					if (sb.Length > 0) return sb.ToString();
				}
			}
			catch
			{
				// Fall through to raw username
			}

			return user;
		}

		protected override bool ConnectCore()
		{
			// CheckFileExists is off so a new file name can be entered, and OpenXmlWorkbook then
			// creates the workbook.
			var dialog = new Microsoft.Win32.OpenFileDialog()
			{
				DefaultExt = "xlsx",
				Filter = "Excel Workbooks only (*.xls*)|*.xls*",
				FilterIndex = 1,
				CheckFileExists = false
			};

			var result = dialog.ShowDialog();
			if (!result.HasValue || !result.Value) return false;

			try
			{
				owb_ = new OpenXmlWorkbook(dialog.FileName);
				// Any failure to open or create the file is reported only as a false result.
				return owb_ != null;
			}
			catch
			{
				// Do nothing
			}

			return false;
		}

        protected override void DisconnectCore()
        {
			owsNow_ = null;
			ows_ = null;
			// Disposing the workbook is what saves the export to the file, so this must run after
			// the export for the data to be kept.
			owb_?.Dispose();
			owb_ = null;
		}

		protected override void PreExportTask(DateTime exportStart, IList elems)
		{
			// Throws when ConnectCore has not opened a workbook.
			ArgumentNullException.ThrowIfNull(owb_, nameof(owb_));

			// Gets the template sheet, adding an empty one if the workbook has no sheet by that
			// name.
			ows_ = owb_.GetOrAddWorksheet(tableName_);
			// Clearing the first date makes the first exported day start a new week sheet.
			firstDate_ = null;
			currentRow_ = startRow_;

			// To get good cost unit infos hard code one element and get the cost units
			var cu = costUnitProvider_.Current;
			if (elems.Count > 0)
			{
				// Header values come only from the first element. Its cost unit is looked up by
				// key in the current provider's list, and the user name is written only when both
				// the item and the provider's current value exist.
				var firstItem = elems[0] as IExportItem;
				if (firstItem != null && cu != null)
				{
					var costUnit = cu.CostUnits.FirstOrDefault(x => x.Key == firstItem.CostUnit);
					if (costUnit != null)
					{
						if (projectNoCol_ > 0)
						{
							ows_.SetValue(projectNoCol_, projectNoRow_, costUnit.Projectnumber);
						}

						if (projectCol_ > 0)
						{
							ows_.SetValue(projectCol_, projectRow_, costUnit.Description);
						}
					}

					if (userCol_ > 0)
					{
						ows_.SetValue(userCol_, userRow_, GetDisplayUsername());
					}
				}
			}
		}

		protected override void PreExportTaskOneDay(DateTime exportDate)
		{
			// Check calendar week: each day goes into the sheet of its own calendar week
			if (!firstDate_.HasValue ||
				DateUtils.GetFirstDayOfNextWeek(exportDate) != DateUtils.GetFirstDayOfNextWeek(firstDate_.Value))
			{
				firstDate_ = exportDate;
				var cw = DateUtils.GetCalenderWeek(firstDate_.Value);

				// Clone ows_ to owsNow_
				var baseName = $"KW {cw.Year}-{cw.Week}";
				var index = 0;
				var sheetName = baseName;
				// Appends _1, _2 and so on until the name is free: with baseName and baseName_1
				// present, the new sheet is named baseName_2.
				while (owb_!.ExistsWorksheet(sheetName))
				{
					sheetName = $"{baseName}_{++index}";
				}

				// Each week starts from a fresh copy of the template, which already holds the
				// header values.
				owsNow_ = owb_!.CloneWorksheet(ows_!, sheetName);
				currentRow_ = startRow_;
				// Only the week's first date is written, into the date column of startRow_.
				owsNow_.SetValue(dateCol_, currentRow_, exportDate);
			}

			// A day's block is placed by its distance in days from the sheet's first date, from which
			// the template dates the following blocks; with startRow_ 18 and dayRows_ 3 the next day
			// starts at row 21.
			currentRow_ = startRow_ + (exportDate.Date - firstDate_.Value.Date).Days * dayRows_;
			// The entry counter and the comment are reset for every day, including days within the
			// same week.
			dayOffsetRow_ = 0;
			dayComment_ = "";
		}

		/// <summary>
		/// Writes the joined comments into the comment column of the day's first row.
		/// </summary>
		protected override void PostExportTaskOneDay(DateTime exportDate)
		{
			// Output comments
			owsNow_!.SetValue(commentCol_, currentRow_, dayComment_);
		}

		protected override void SetValue(bool isPublicHoliday, DateTime start, DateTime end, string comment)
		{
			// Entries arriving before any day has started have no sheet and are dropped.
			if (owsNow_ == null) return;
			// Entries per day are capped at dayRows_; with 3 rows, the fourth entry throws,
			// reporting the current count and the limit.
			if (dayOffsetRow_ >= dayRows_)
			{
				throw new Exception(ResManager.GetLanguageTextFormat("WorkScheduler.Excel.General", clk_Exception_ToMuchRowsPerDay, dayOffsetRow_, dayRows_));
			}

			var row = currentRow_ + dayOffsetRow_;
			// The holiday marker goes in its own column of the entry's row, and start and end go
			// into two adjacent columns.
			if (isPublicHoliday) owsNow_.SetValue(publicHolidyCol_, row, "X");
			owsNow_.SetValue(fromTimeCol_, row, start);
			owsNow_.SetValue(fromTimeCol_ + 1, row, end);
			// The cell three columns after the start time is recalculated once the times are
			// written.
			owsNow_.CalculateCell(fromTimeCol_ + 3, row);
			dayComment_ += Separator + comment;

			dayOffsetRow_++;
		}
		#endregion ViewReportProviderBase

		#endregion Overrides
	}
}
