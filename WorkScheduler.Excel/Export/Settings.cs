namespace WorkScheduler.Excel.Export;

/// <summary>
/// Names of the settings keys read for the spreadsheet export.
/// </summary>
internal static class Settings
{
	#region Custom Property
	/// <summary>
	/// Keys for the first row and column where time and cost unit data are written.
	/// </summary>
	public const string ExportExcelStartRowTime = "ExportExcelStartRowTime";
	public const string ExportExcelStartRowCostUnit = "ExportExcelStartRowCostUnit";
	public const string ExportExcelStartColumnTime = "ExportExcelStartColumnTime";
	public const string ExportExcelStartColumnCostUnit = "ExportExcelStartColumnCostUnit";
	/// <summary>
	/// Keys for the column that holds absence codes, and the codes used for illness and holiday.
	/// </summary>
	public const string ExportExcelColumnCode = "ExportExcelColumnCode";
	public const string ExportExcelCodeIll = "ExportExcelCodeIll";
	public const string ExportExcelCodeHoliday = "ExportExcelCodeHoliday";
	/// <summary>
	/// Keys for the project numbers of the first two cost unit columns: break time and missing
	/// time.
	/// </summary>
	public const string CostUnitBreakTime = "CostUnitBreakTime";
	public const string CostUnitMissing = "CostUnitMissing";
	#endregion Custom Property
}
