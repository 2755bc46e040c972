using System;
using System.Collections.Generic;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Excel.Export
{
    /// <summary>
    /// Base for the spreadsheet writers: maps each day of a month to one row and each cost unit to
    /// one column of the current sheet. Subclasses supply only cell access (SetValue/GetValue) and
    /// sheet selection.
    /// </summary>
    public abstract class ExcelBase : AExport
    {
        /// <summary>
        /// Cost unit key to column index; null outside a month export, so any cost unit write
        /// outside PreExportMonth/PostExportMonth throws.
        /// </summary>
        private Dictionary<int, int> _costUnitColumns;

        protected abstract void SetValue(int cellCol, int cellRow, object value);

        protected abstract object GetValue(int cellCol, int cellRow);

        /// <summary>
        /// First relevant Column for time exports
        /// </summary>
        public int StartColumnTime { get; set; }

        /// <summary>
        /// First relevant column for costunit exports
        /// </summary>
        public int StartColumnCostUnit { get; set; }

        /// <summary>
        /// Row, where the 1. day of a month is exported.
        /// </summary>
        public int StartRowTime { get; set; }

        /// <summary>
        /// First row for exporting costunits
        /// </summary>
        public int StartRowCostUnit { get; set; }

        /// <summary>
        /// Columns where the code (TimeStatus) is listed
        /// </summary>
        public int ColumnCode { get; set; }

        /// <summary>
        /// Code for holidays
        /// </summary>
        public string CodeHolidy { get; set; }

        /// <summary>
        /// Code for ills
        /// </summary>
        public string CodeIll { get; set; }


        protected IPluginProxy<ICostUnitProvider> CostUnitProvider { get; private set; }

        public ExcelBase(IApplicationConfiguration applicationConfiguration, IPluginProxy<ICostUnitProvider> costUnitProvider)
            : base(applicationConfiguration)
        {
            // The provider is required up front; it is only queried later, when a cost unit column
            // is first created.
            this.CostUnitProvider = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider)); 

            StartColumnTime = ApplicationConfiguration.GetOptionAsInt("ExportExcelStartColumnTime");
            StartColumnCostUnit = ApplicationConfiguration.GetOptionAsInt("ExportExcelStartColumnCostUnit");
            StartRowTime = ApplicationConfiguration.GetOptionAsInt("ExportExcelStartRowTime");
            StartRowCostUnit = ApplicationConfiguration.GetOptionAsInt("ExportExcelStartRowCostUnit");
            ColumnCode = ApplicationConfiguration.GetOptionAsInt("ExportExcelColumnCode");
            CodeHolidy = ApplicationConfiguration.GetOptionAsString("ExportExcelCodeHoliday");
            CodeIll = ApplicationConfiguration.GetOptionAsString("ExportExcelCodeIll");
        }

        public override void Dispose()
        {
            _filePath = string.Empty;
            GC.SuppressFinalize(this);
        }

        protected override void SetTimes(DateTime exportDate, DateTime startDate, DateTime? startBreak, DateTime? stopBreak, DateTime stopDate)
        {
            // Day 1 lands on StartRowTime, so with StartRowTime 5 the 31st lands on row 35.
            int row = StartRowTime + exportDate.Day - 1;

            // Layout relative to StartColumnTime: +0 start, +1 break start, +3 break duration, +4
            // work duration; +2 is never written here.
            SetValue(StartColumnTime  ,     row, startDate.ToString("HH:mm"));
            if (startBreak.HasValue)
                SetValue(StartColumnTime + 1, row, startBreak.Value.ToString("HH:mm"));
            if (stopBreak.HasValue)
            {
                // Durations are measured from exportDate, so it is expected to be midnight of the
                // day; a stop of 08:30 on that day gives "08:30".
                TimeSpan breakTime = stopBreak.Value - exportDate;
                // Truncated total hours, not Hours, so a span past 24 h stays readable, e.g. 25.5
                // h gives "25:30".
                SetValue(StartColumnTime + 3, row, String.Format("{0:00}:{1:00}", Math.Truncate(breakTime.TotalHours), breakTime.Minutes));
            }
            TimeSpan workTime = stopDate - exportDate;
            SetValue(StartColumnTime + 4, row, String.Format("{0:00}:{1:00}", Math.Truncate(workTime.TotalHours), workTime.Minutes));
        }

        protected override void SetCostUnit(DateTime exportDate, int costUnit, double timeInHour)
        {
            int column = CreateAndGetCostUnitColumn(costUnit);
            // A negative hour count is written as the marker "X" instead of a number.
            if (timeInHour >= 0)
                SetValue(column, StartRowTime + exportDate.Day - 1, timeInHour);
            else
                SetValue(column, StartRowTime + exportDate.Day - 1, "X");
        }

        protected override void SetHoliday(DateTime exportDate, int costUnit)
        {
            int column = CreateAndGetCostUnitColumn(costUnit);
            // Holiday and sick days always book a fixed 8 hours on the given cost unit and put the
            // matching code in ColumnCode.
            SetValue(column, StartRowTime + exportDate.Day - 1, 8);
            SetValue(ColumnCode, StartRowTime + exportDate.Day - 1, CodeHolidy);
        }

        protected override void SetIll(DateTime exportDate, int costUnit)
        {
            int column = CreateAndGetCostUnitColumn(costUnit);
            SetValue(column, StartRowTime + exportDate.Day - 1, 8);
            SetValue(ColumnCode, StartRowTime + exportDate.Day - 1, CodeIll);
        }

        /// <summary>
        /// Must run once per month sheet before any cost unit is written; resets the column map,
        /// so columns are looked up again per sheet.
        /// </summary>
        protected void StartCostUnitColumns()
        {
            _costUnitColumns = new Dictionary<int, int>();

            // Insert Breaktime and "Missing"
            CreateAndGetCostUnitColumn(ApplicationConfiguration.GetOptionAsString(Settings.CostUnitBreakTime));
            CreateAndGetCostUnitColumn(ApplicationConfiguration.GetOptionAsString(Settings.CostUnitMissing));
        }

        /// <summary>
        /// Called after each month so a stale column map is never reused on the next sheet.
        /// </summary>
        protected void ResetCostUnitColumns()
        {
            _costUnitColumns = null;
        }

        /// <summary>
        /// The column whose header (project number on StartRowCostUnit) already names the unit in
        /// the sheet; otherwise the column after the last filled header. Columns handed out in this
        /// export count as filled, for writers that read the sheet as it was.
        /// </summary>
        private int FindCostUnitColumn(string projectnumber)
        {
            int column = StartColumnCostUnit;
            for (string header; (header = Convert.ToString(GetValue(column, StartRowCostUnit))) != "" || _costUnitColumns.ContainsValue(column); column++)
            {
                if (header == projectnumber)
                    break;
            }
            return column;
        }

        /// <summary>
        /// Converts a 1-based column number to letters, bijective base 26: 1 gives "A", 26 "Z", 27
        /// "AA", 28 "AB". Zero or negative gives "".
        /// </summary>
        public static string GetColName(int col)
        {
            char first = Convert.ToChar(Convert.ToByte('A'));
            string columnName = "";
            // Subtracting 1 before dividing keeps "Z" from carrying into a leading "A".
            for (; col > 0; col = (col - 1) / 26)
            {
                columnName = Convert.ToString((char)(first + (col - 1) % 26)) + columnName;
            }
            return columnName;
        }

        /// <summary>
        /// Prepares the excelsheet for a new costUnit and returns the index
        /// </summary>
        /// <param name="costUnit">costUnit</param>
        /// <exception cref="InvalidOperationException">_costUnitColumns is not setted!</exception>
        /// <returns>index where the costUnit is stored.</returns>
        private int CreateAndGetCostUnitColumn(string costUnit)
        {
            if (_costUnitColumns == null)
                throw new InvalidOperationException("No CostUnit-columns are defined");
            if (CostUnitProvider.Current == null)
                throw new InvalidOperationException("Provider for projectnumbers not found");

            // Looks up by project number; the column map is keyed by the cost unit key, so both
            // overloads share columns for the same unit.
            CostUnit trueCostUnit = CostUnitProvider.Current.CostUnits.FindOverProjectnumber(costUnit);
            if (trueCostUnit == null)
                throw new InvalidOperationException("Projectnumber '" + costUnit + "' not found");

            if (!_costUnitColumns.ContainsKey(trueCostUnit.Key))
            {
                int column = FindCostUnitColumn(costUnit);
                // Header is written to two rows: project number on StartRowCostUnit, description
                // on the row below.
                SetValue(column, StartRowCostUnit, costUnit);
                SetValue(column, StartRowCostUnit + 1, trueCostUnit.Description);
                _costUnitColumns.Add(trueCostUnit.Key, column);
            }

            return _costUnitColumns[trueCostUnit.Key];
        }

        /// <summary>
        /// Prepares the excelsheet for a new costUnit and returns the index
        /// </summary>
        /// <param name="costUnit">costUnit</param>
        /// <exception cref="InvalidOperationException">_costUnitColumns is not setted!</exception>
        /// <returns>index where the costUnit is stored.</returns>
        private int CreateAndGetCostUnitColumn(int costUnit)
        {
            if (_costUnitColumns == null)
                throw new InvalidOperationException("No CostUnit-columns are defined");
            
            if (!_costUnitColumns.ContainsKey(costUnit))
            {
                // The provider is checked only when a new column is needed; already mapped units
                // work without it.
                if (CostUnitProvider.Current == null)
                    throw new InvalidOperationException("Provider for projectnumbers not found");

                bool known = CostUnitProvider.Current.CostUnits.TryGetValue(costUnit, out var cu);
                int column = FindCostUnitColumn(known ? cu.Projectnumber : costUnit.ToString());
                // The numeric key is written as a fallback header; it is overwritten by the
                // project number when the provider knows the unit.
                SetValue(column, StartRowCostUnit, costUnit);

                if (known)
                {
                    SetValue(column, StartRowCostUnit, cu.Projectnumber);
                    SetValue(column, StartRowCostUnit + 1, cu.Description);
                }

                _costUnitColumns.Add(costUnit, column);
            }

            return _costUnitColumns[costUnit];
        }
    }
}
