/*
 * Adds the Excel export's default option settings to the application configuration and registers
 * its Excel export and report providers. Register builds one "Excel" option group and adds every
 * setting to it with a rising sort order. It then removes the older OLEDB connection-string
 * entries. Last, it creates three export providers and one timesheet report provider through the
 * IoC container and hands them to the matching plugin proxies. Deregister later removes those same
 * four instances, which it finds through static fields that Register fills.
 */
using System.Collections.Generic;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Excel.Export;

namespace WorkScheduler.Excel
{
	/// <summary>
	/// Plugin entry point; Register and Deregister are a pair that must act on the same static
	/// provider instances.
	/// </summary>
	public class BasePlugin : IBasePlugin
	{
		/// <summary>
		/// Name of the resource set that GetSettingDescription looks up; it is public, so code
		/// outside this class can use it too.
		/// </summary>
		public const string c_ResxName = "WorkScheduler.Excel.General";
		private const string c_Group_Excel = "Excel";
		/// <summary>
		/// Group number passed to OptionSettingGroup alongside the "Excel" name.
		/// </summary>
		private const int c_GroupNo_Excel = 50;

		/// <summary>
		/// The provider fields are static, so they are shared by every BasePlugin instance and are
		/// the only link Deregister has to what Register created.
		/// </summary>
		private static ExcelOpenXML _excelOpenXML;
		private static ExcelOLEDB _excelOLEDB;
		private static ExcelCOM _excelCOM;
		private static ExcelTimesheetReport _excelAcceptance;

		/// <summary>
		/// Looks up a localized description under the key "Settings." plus the setting name, e.g.
		/// "Settings.ExportExcelColumnCode".
		/// </summary>
		private static string GetSettingDescription(string setting)
		{
			return ResManager.GetLanguageText(c_ResxName, "Settings." + setting, null, null);
		}

		/// <summary>
		/// Registration runs in two phases: first the default option settings, then the providers,
		/// so the settings already exist when the container builds the providers.
		/// </summary>
		public void Register()
		{
			var applicationConfig = SimpleIoc.Default.GetInstance<IApplicationConfiguration>();

			// Starts at 1 and is pre-incremented for each setting, so the first setting gets
			// SortOrder 2 and the twentieth and last gets 21. Insert new settings where they
			// should appear, because each one shifts the order of all that follow.
			var sortOrder = 1;
			var group = new OptionSettingGroup(c_GroupNo_Excel, c_Group_Excel)
			{
				Description = GetSettingDescription("Group.Excel")
			};

			// The numeric row and column settings are typed with OptionSettingType.Number(1, 255);
			// their defaults are strings such as "8".
			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExportExcelStartColumnTime", "8", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExportExcelStartColumnTime"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExportExcelStartColumnCostUnit", "14", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExportExcelStartColumnCostUnit"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExportExcelStartRowTime", "9", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExportExcelStartRowTime"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExportExcelStartRowCostUnit", "3", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExportExcelStartRowCostUnit"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExportExcelColumnCode", "1", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExportExcelColumnCode"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			// Settings built with a null list take a free-text default rather than a number type.
			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExportExcelCodeHoliday", "tu", (IList<string>)null)
			{
				Description = GetSettingDescription("ExportExcelCodeHoliday"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExportExcelCodeIll", "k", (IList<string>)null)
			{
				Description = GetSettingDescription("ExportExcelCodeIll"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			// The project numbers of the first two cost unit columns (break time, missing time).
			applicationConfig.DefaultOptionSettings.Add(new OptionSetting(Export.Settings.CostUnitBreakTime, "000000", (IList<string>)null)
			{
				Description = GetSettingDescription(Export.Settings.CostUnitBreakTime),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting(Export.Settings.CostUnitMissing, "000000", (IList<string>)null)
			{
				Description = GetSettingDescription(Export.Settings.CostUnitMissing),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			// This table name setting is the only one in the group that does not set IsExtended.
			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExcelTimesheetReport.TableName", "KW xxx", (IList<string>)null)
			{
				Description = GetSettingDescription("ExcelTimesheetReport.TableName"),
				SortOrder = ++sortOrder,
				Group = group
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExcelTimesheetReport.StartRow", "18", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExcelTimesheetReport.StartRow"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExcelTimesheetReport.DayRows", "3", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExcelTimesheetReport.DayRows"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExcelTimesheetReport.PublicHolidayCol", "1", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExcelTimesheetReport.PublicHolidayCol"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExcelTimesheetReport.DateCol", "2", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExcelTimesheetReport.DateCol"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExcelTimesheetReport.FromTimeCol", "4", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExcelTimesheetReport.FromTimeCol"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			applicationConfig.DefaultOptionSettings.Add(new OptionSetting("ExcelTimesheetReport.CommentCol", "8", OptionSettingType.Number(1, 255))
			{
				Description = GetSettingDescription("ExcelTimesheetReport.CommentCol"),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			// The four OLEDB settings hold connection-string templates, one for each workbook
			// extension. Data Source is left as the {0} composite-format placeholder, so the
			// templates must keep that placeholder.
			var optionXls = "ExcelOLEDB.xls";
			applicationConfig.DefaultOptionSettings.Add(new OptionSetting(optionXls, "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"Excel 8.0;ReadOnly=False;HDR=NO;\";", (IList<string>)null)
			{
				Description = GetSettingDescription(optionXls),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			var optionXlsx = "ExcelOLEDB.xlsx";
			// The .xlsx, .xlsb and .xlsm templates all use the ACE 12.0 provider and differ only
			// in the Extended Properties type. The .xls template above uses Jet 4.0.
			applicationConfig.DefaultOptionSettings.Add(new OptionSetting(optionXlsx, "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0 XML;ReadOnly=False;HDR=NO;\";", (IList<string>)null)
			{
				Description = GetSettingDescription(optionXlsx),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			var optionXlsb = "ExcelOLEDB.xlsb";
			applicationConfig.DefaultOptionSettings.Add(new OptionSetting(optionXlsb, "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0;ReadOnly=False;HDR=NO;\";", (IList<string>)null)
			{
				Description = GetSettingDescription(optionXlsb),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			var optionXlsm = "ExcelOLEDB.xlsm";
			applicationConfig.DefaultOptionSettings.Add(new OptionSetting(optionXlsm, "Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0 Macro;ReadOnly=False;HDR=NO;\";", (IList<string>)null)
			{
				Description = GetSettingDescription(optionXlsm),
				SortOrder = ++sortOrder,
				Group = group,
				IsExtended = true
			});

			// Drops any connection strings stored under the underscore-named keys; the dot-named
			// option settings above now carry these templates.
			applicationConfig.ConnectionStrings.Remove("ExcelOLEDB_xls");
			applicationConfig.ConnectionStrings.Remove("ExcelOLEDB_xlsx");
			applicationConfig.ConnectionStrings.Remove("ExcelOLEDB_xlsb");
			applicationConfig.ConnectionStrings.Remove("ExcelOLEDB_xlsm");

			var proxyExport = SimpleIoc.Default.GetInstance<IPluginProxy<IExportProvider>>();

			// CreateInstance builds each provider through the container, which supplies its
			// constructor dependencies, such as the IApplicationConfiguration that AExport
			// requires.
			_excelOpenXML = SimpleIoc.Default.CreateInstance<ExcelOpenXML>();
			proxyExport.Register(_excelOpenXML);

			_excelOLEDB = SimpleIoc.Default.CreateInstance<ExcelOLEDB>();
			proxyExport.Register(_excelOLEDB);

			_excelCOM = SimpleIoc.Default.CreateInstance<ExcelCOM>();
			proxyExport.Register(_excelCOM);

			var proxyExportReport = SimpleIoc.Default.GetInstance<IPluginProxy<IExportReportProvider>>();

			// The timesheet report goes to the report-provider proxy, not the export-provider
			// proxy that the three exporters use.
			_excelAcceptance = SimpleIoc.Default.CreateInstance<ExcelTimesheetReport>();
			proxyExportReport.Register(_excelAcceptance);
		}

		/// <summary>
		/// Fetches the same proxies as Register and skips any provider whose field is still null,
		/// for example when Register never ran.
		/// </summary>
		public void Deregister()
		{
			var proxyExport = SimpleIoc.Default.GetInstance<IPluginProxy<IExportProvider>>();
			if (_excelOpenXML != null)
			{
				proxyExport.Deregister(_excelOpenXML);
			}

			if (_excelOLEDB != null)
			{
				proxyExport.Deregister(_excelOLEDB);
			}

			if (_excelCOM != null)
			{
				proxyExport.Deregister(_excelCOM);
			}

			var proxyExportReport = SimpleIoc.Default.GetInstance<IPluginProxy<IExportReportProvider>>();
			if (_excelAcceptance != null)
			{
				proxyExportReport.Deregister(_excelAcceptance);
			}
		}
	}
}
