/*
 * Writes a month of time and cost-unit entries into an Excel workbook over OLE DB, treating each
 * worksheet as a table and each cell as a one-cell range changed by an SQL update. The connection
 * string comes from a configuration entry chosen by plugin name and file extension, with the file
 * path filled in, and OnConnectionStringChanged rebuilds and opens the connection. PreExportMonth
 * finds or creates the month's sheet and starts the cost-unit column map. SetTimes, SetCostUnit,
 * SetHoliday and SetIll turn a date into a row and write through SetValue, and PostExportMonth
 * drops the map. ExcelCOM overrides SetValue and GetValue, so the same layout logic drives both
 * back ends.
 */
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Util;
using WorkScheduler.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;


namespace WorkScheduler.Plugin.Export {

    /// <summary>
    /// E. Excel<br />
    /// Stellt eine Schnittstelle zu Excel-Dokumenten dar<br />
    /// Sie exportiert ihre Daten in einen Arbeitsblatt namens des Monats des Exportzeitpunktes
    /// </summary>
    public class ExcelOLEDB : AExport {

        #region Events
        /// <summary>
        /// The percentage runs from 0 to 100: ReadTable reports 10 (only when it had to open the
        /// connection), 30, 50 and 100, and DropTable reports 10, 30, 80 and 100, or 0 on failure.
        /// </summary>
        public delegate void ProgressWork(float percentage);

        private event ProgressWork Reading;

        /// <summary>
        /// Public accessors wrap the private event, and onReadProgress raises it only when a
        /// handler is attached.
        /// </summary>
        public event ProgressWork ReadProgress {
            add { this.Reading += value; }
            remove { this.Reading -= value; }
        }

        public virtual void onReadProgress(float percentage) {
            if (this.Reading != null)
                Reading(percentage);
        }

        private event ProgressWork Writeing;

        public event ProgressWork WriteProgress {
            add { this.Writeing += value; }
            remove { this.Writeing -= value; }
        }

        public virtual void onWriteProgress(float percentage) {
            if (this.Writeing != null)
                this.Writeing(percentage);
        }

        /// <summary>
        /// Raised by OnConnectionStringChanged after the old connection is disposed and before the
        /// new one is opened, so handlers see no open connection.
        /// </summary>
        private event EventHandler connectionStringChange;

        public event EventHandler ConnectionStringChanged {
            add { this.connectionStringChange += value; }
            remove { this.connectionStringChange -= value; }
        }
        #endregion

        #region Properties

        /// <summary>
        /// These layout values are read once in the constructor. Rows and columns are the 1-based
        /// numbers SetValue turns into cell names, so column 1, row 1 is A1.
        /// </summary>
        public int StartColumnTime { get; set; }

        public int StartColumnCostUnit { get; set; }

        public int StartRowTime { get; set; }

        public int StartRowCostUnit { get; set; }

        public int ColumnCode { get; set; }

        public string CodeHolidy { get; set; }

        public string CodeIll { get; set; }

        /// <summary>
        /// The key is the plugin name plus the extension without its dot: "times.xlsx" under
        /// ExcelOLEDB gives "ExcelOLEDB_xlsx", and ExcelCOM's name gives a different key. The
        /// stored string gets the file path as {0}. An empty path or a missing key yields an empty
        /// string.
        /// </summary>
        public string ConnectionString {
            get {
                if (this._filePath != string.Empty) {
                    FileInfo fi = new FileInfo(this._filePath);
                    string key = string.Format("{0}_{1}", PluginName, fi.Extension.Substring(1));
                    if (this.ApplicationConfiguration.ConnectionStrings.Contains(key))
                        return string.Format(this.ApplicationConfiguration.ConnectionStrings[key].ConnectionString, this._filePath);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Created lazily and then reused until Disconnect, Dispose or OnConnectionStringChanged
        /// clears _con. The string is captured at creation, so a new _filePath takes effect only
        /// after the connection is rebuilt.
        /// </summary>
        public OleDbConnection Connection {
            get {
                if (this._con == null)
                    this._con = new OleDbConnection { ConnectionString = this.ConnectionString };
                return this._con;
            }
        }
        private OleDbConnection _con;

        /// <summary>
        /// Holds the one-cell update from the moment SetSheetQuerySingleValueUpdate builds it until
        /// SetValue executes and disposes it.
        /// </summary>
        private OleDbCommand _oleCmdUpdate;

        protected IPluginProxy<ICostUnitProvider> CostUnitProvider { get; private set; }
        #endregion

        internal const String c_PluginName = "ExcelOLEDB";

        /// <summary>
        /// Filled by GetValue on its first call; nothing here reloads or clears it, so later writes
        /// do not show up in it.
        /// </summary>
        private DataTable _dt;

        /// <summary>
        /// The sheet name is kept without its trailing "$", which queries append. The range has the
        /// form "C5:C5".
        /// </summary>
        private string _sheetName = "";

        private string _sheetRange = "";

        /// <summary>
        /// Maps each cost unit to its column. _startColCostUnit is the next free column, and both
        /// are reset to -1 and null between months.
        /// </summary>
        private Dictionary<int, int> _costUnitColumns;

        private int _startColCostUnit = -1;

        public ExcelOLEDB(IApplicationConfiguration applicationConfiguration, IPluginProxy<ICostUnitProvider> costUnitProvider) : base(applicationConfiguration) {
            // A null provider throws; every other setting comes from the application
            // configuration.
            this.CostUnitProvider = costUnitProvider ?? throw new ArgumentNullException("costUnitProvider");
            this.StartColumnTime = this.ApplicationConfiguration.GetOptionAsInt(Settings.StartColumnTime);
            this.StartColumnCostUnit = this.ApplicationConfiguration.GetOptionAsInt(Settings.StartColumnCostUnit);
            this.StartRowTime = this.ApplicationConfiguration.GetOptionAsInt(Settings.StartRowTime);
            this.StartRowCostUnit = this.ApplicationConfiguration.GetOptionAsInt(Settings.StartRowCostUnit);
            this.ColumnCode = this.ApplicationConfiguration.GetOptionAsInt(Settings.ColumnCode);
            this.CodeHolidy = this.ApplicationConfiguration.GetOptionAsString(Settings.CodeHoliday);
            this.CodeIll = this.ApplicationConfiguration.GetOptionAsString(Settings.CodeIll);
        }

        public override void Dispose() {
            if (this._con != null && this._con.State == ConnectionState.Open)
                this._con.Close();
            if (this._con != null)
                this._con.Dispose();
            this._con = null;
            this._filePath = string.Empty;
        }

        public override string PluginName => c_PluginName;

        public override bool OnConnectionStringChanged() {
            // The old connection is disposed; the getter then builds a new connection to the file
            // the string now names, which is what gets opened.
            if (this._con != null) {
                if (this.Connection.State == ConnectionState.Open)
                    this.Connection.Close();
                this.Connection.Dispose();
                this._con = null;
            }
            if (this.connectionStringChange != null)
                this.connectionStringChange(this, EventArgs.Empty);
            // Open is not guarded, so an empty connection string or an unreadable file throws to
            // the caller rather than returning false.
            this.Connection.Open();
            return this.Connection.State == ConnectionState.Open;
        }

        public override void Disconnect() {
            if (this._con != null) {
                if (this._con.State == ConnectionState.Open)
                    this._con.Close();
                this._con.Dispose();
                this._con = null;
            }
        }

        /// <summary>
        /// Reports true as soon as the Connection getter has created the object, even before it is
        /// opened.
        /// </summary>
        public override bool IsConnected() => this._con != null;

        protected override void PreExportMonth(int month, int year, IList elems) {
            DataTable dtSchema = this.GetShema();
            // Counts the distinct cost units among TimeItem elements only; this count is used to
            // widen a newly created sheet.
            int maxCostUnitCount = elems.OfType<TimeItem>().Select(x => x.CostUnit).Distinct().Count();
            this._sheetName = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(month);
            // Schema table names carry a trailing "$", for example "Mar$". On a match, quotes are
            // stripped and the "$" is cut, so the name fits the [name$] queries.
            var rows = dtSchema.Select($"TABLE_NAME = '{this._sheetName}$'");
            if (rows.Length != 0) {
                var sheet = rows[0]["TABLE_NAME"].ToString().Replace("'", "");
                this._sheetName = sheet.Substring(0, sheet.Length - 1);
            }
            else {
                // A new sheet gets at least 26 columns, a1 to a26, because the loop stops one
                // short of colCount. With a cost-unit start of 20 and 10 cost units, colCount is
                // 30 and the columns run a1 to a29.
                int colCount = Math.Max(27, this.StartColumnCostUnit + maxCostUnitCount);
                Dictionary<string, string> dict = new Dictionary<string, string>();
                for (int i = 1; i < colCount; i++) {
                    dict.Add("a" + i.ToString(), "CHAR(255)");
                }

                // If the sheet cannot be created, the method returns before the cost-unit column
                // map is started.
                if (!this.WriteTable(this._sheetName, dict))
                    return;
                dtSchema = this.ReadTable(this._sheetName);
                // Inserts StartRowTime + 31 blank rows, enough for day 31, whose row is
                // StartRowTime + 30. It then writes a blank into row 1 of every column.
                for (int i = 0; i < this.StartRowTime + 31; i++) {
                    var row = dtSchema.NewRow();
                    row[0] = " ";
                    this.AddNewRow(row);
                }
                for (int i = 1; i < colCount; i++) {
                    this.SetValue(i, 1, " ");
                }
            }
            dtSchema = this.ReadTable(this._sheetName);
            this.GetShemaColumns();
            this.StartCostUnitColumns();
        }

        protected override void PostExportMonth(int month, int year, IList elems) {
            this.ResetCostUnitColumns();
        }

        protected override void SetTimes(DateTime exportDate, DateTime startDate, DateTime? startBreak, DateTime? stopBreak, DateTime stopDate) {
            // Day to row: with StartRowTime 10, the 5th of the month goes to row 14.
            int rowInd = this.StartRowTime + exportDate.Day - 1;
            // Columns are offsets from StartColumnTime: +0 start, +1 break start, +3 break end and
            // +4 stop. Break end and stop are written as hours:minutes measured from exportDate,
            // with total hours truncated, so exportDate 00:00 and stop 17:45 give "17:45" and a
            // stop at 01:30 the next day gives "25:30".
            this.SetValue(this.StartColumnTime, rowInd, startDate.ToString("HH:mm"));
            if (startBreak.HasValue)
                this.SetValue(this.StartColumnTime + 1, rowInd, startBreak.Value.ToString("HH:mm"));
            if (stopBreak.HasValue) {
                TimeSpan span = stopBreak.Value - exportDate;
                this.SetValue(this.StartColumnTime + 3, rowInd, string.Format("{0:00}:{1:00}", Math.Truncate(span.TotalHours), span.Minutes));
            }
            TimeSpan tSpan = stopDate - exportDate;
            this.SetValue(this.StartColumnTime + 4, rowInd, string.Format("{0:00}:{1:00}", Math.Truncate(tSpan.TotalHours), tSpan.Minutes));
        }

        protected override void SetCostUnit(DateTime exportDate, int costUnit, double timeInHour) {
            CreateAndGetCostUnitColumn(costUnit);
            // The column is created on first use. A negative hour count is written as the marker
            // "X" instead of a number.
            if (timeInHour >= 0)
                this.SetValue(this._costUnitColumns[costUnit], this.StartRowTime + exportDate.Day - 1, timeInHour);
            else
                this.SetValue(this._costUnitColumns[costUnit], this.StartRowTime + exportDate.Day - 1, "X");
        }

        protected override void SetHoliday(DateTime exportDate, int costUnit) {
            int i = CreateAndGetCostUnitColumn(costUnit);
            // Holidays and illness both book a fixed 8 into the cost unit's column and put the
            // configured code into ColumnCode on that day's row.
            this.SetValue(i, this.StartRowTime + exportDate.Day - 1, 8);
            this.SetValue(this.ColumnCode, this.StartRowTime + exportDate.Day - 1, this.CodeHolidy);
        }

        protected override void SetIll(DateTime exportDate, int costUnit) {
            int i = CreateAndGetCostUnitColumn(costUnit);
            this.SetValue(i, this.StartRowTime + exportDate.Day - 1, 8);
            this.SetValue(this.ColumnCode, this.StartRowTime + exportDate.Day - 1, this.CodeIll);
        }

        protected void StartCostUnitColumns() {
            // Restarts the columns at the configured start and reserves the first columns for the
            // holiday and ill cost units, in that order. A start of 12 gives holiday 12 and ill
            // 13, or only column 12 when both settings name the same unit.
            this._startColCostUnit = this.StartColumnCostUnit;
            this._costUnitColumns = new Dictionary<int, int>();
            this.CreateAndGetCostUnitColumn(this.ApplicationConfiguration.GetOptionAsInt(Settings.CostUnitHoliday));
            this.CreateAndGetCostUnitColumn(this.ApplicationConfiguration.GetOptionAsInt(Settings.CostUnitIll));
        }

        protected void ResetCostUnitColumns() {
            this._startColCostUnit = -1;
            this._costUnitColumns = null;
        }

        protected virtual void SetValue(int cellCol, int cellRow, object value) {
            try {
                // Column and row become a cell name, so (28, 3) gives "AB3". A one-cell update is
                // built for that cell, run once and disposed, and any exception reaches the
                // caller.
                string cellName = GetColName(cellCol) + cellRow;
                this.SetSingleCellRange(cellName);
                if (this.Connection.State != ConnectionState.Open)
                    throw new Exception("Verbindung ist nicht geoeffnet");
                if (!this.SetSheetQuerySingleValueUpdate(value.ToString()))
                    return;
                value = this._oleCmdUpdate.ExecuteNonQuery();
                this._oleCmdUpdate.Dispose();
                this._oleCmdUpdate = null;
            }
            catch (Exception ex) {
                throw ex;
            }
        }

        protected virtual object GetValue(int cellCol, int cellRow) {
            if (this._dt == null && !string.IsNullOrEmpty(this._sheetName))
                this._dt = this.ReadTable(this._sheetName);
            // Indexes the cached DataTable by zero-based positions, not by the 1-based Excel
            // numbers that SetValue takes.
            return this._dt.Rows[cellRow][cellCol];
        }

        public string GetColName(int col) {
            var A = Convert.ToChar(Convert.ToByte('A'));
            string s = "";

            // Converts to base-26 letters with no zero digit: 1 gives A, 26 gives Z and 27 gives
            // AA. For 28, (27 % 26) = 1 gives "B" and col becomes 27 / 26 = 1, which gives "A", so
            // the result is "AB". Zero or a negative number gives "".
            for (; col > 0; col = (col - 1) / 26)
                s = System.Convert.ToString((Char)(A + (col - 1) % 26)) + s;
            return s;
        }

        private void SetSingleCellRange(string cell) {
            this._sheetRange = $"{cell}:{cell}";
        }

        private bool SetSheetQuerySingleValueUpdate(string val) {

            try {
                if (this._con == null)
                    throw new Exception("Verbindung ist nicht mehr geoeffnet");
                if (string.IsNullOrEmpty(this._sheetName))
                    throw new Exception("SheetName ist nicht vergeben");

                object saveVal = val;
                OleDbType oleDbType = OleDbType.VarWChar;
                // The value stays a string, and only the parameter type varies. It is Integer when
                // val round-trips as an int ("8"), Double when the parsed number printed in the
                // invariant culture equals val, and text otherwise, so "08:30" stays text.
                if (int.TryParse(val, out int valInt) && valInt.ToString() == val) {
                    oleDbType = OleDbType.Integer;
                }
                else {
                    if (double.TryParse(val, out double valDouble) && valDouble.ToString(CultureInfo.InvariantCulture) == val) {
                        oleDbType = OleDbType.Double;
                    }
                    else {
                        TimeSpan.TryParse(val, out TimeSpan valTimSpan);
                    }
                }

                // For sheet "Mar" and range "C5:C5" this gives "update [Mar$C5:C5] set F1=@val;",
                // which sets F1 of that one-cell range.
                this._oleCmdUpdate = new OleDbCommand(string.Format("update [{0}${1}] set F1=@val;", this._sheetName, this._sheetRange), this._con);
                this._oleCmdUpdate.Parameters.Add("@val", oleDbType);
                this._oleCmdUpdate.Parameters["@val"].Value = saveVal;
                return true;
            }
            catch (Exception ex) {
                if (this._oleCmdUpdate != null)
                    this._oleCmdUpdate.Dispose();
                this._oleCmdUpdate = null;
                throw ex;
            }
        }

        private DataTable GetShema() {
            if (this.Connection.State != ConnectionState.Open)
                this.Connection.Open();
            // Opens the connection if needed and lists only schema entries of type TABLE, which
            // PreExportMonth searches for the month's sheet.
            return this.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
        }

        private DataTable GetShemaColumns() {
            if (this.Connection.State != ConnectionState.Open)
                this.Connection.Open();
            return this.Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, this._sheetName + "$", null });
        }

        private DataTable ReadTable(string tableName, string criteria = "") {
            try {
                if (this.Connection.State != ConnectionState.Open) {
                    this.Connection.Open();
                    this.onReadProgress(10);
                }
                // Reads the whole sheet as [name$], with an optional where clause. Errors are
                // shown through ExcHandler and turned into null.
                string sqlStr = "select * from [{0}$]";
                if (!string.IsNullOrEmpty(criteria)) {
                    sqlStr = sqlStr + " where " + criteria;
                }
                OleDbDataAdapter da = new OleDbDataAdapter(new OleDbCommand(string.Format(sqlStr, tableName)) { Connection = this.Connection });
                this.onReadProgress(30);
                DataSet ds = new DataSet();
                this.onReadProgress(50);
                da.Fill(ds, tableName);
                this.onReadProgress(100);
                return ds.Tables.Count == 1 ? ds.Tables[0] : null;
            }
            catch (Exception ex) {
                ExcHandler.ShowException(ex);
                return null;
            }
        }

        private bool DropTable(string tableName) {
            try {
                if (this.Connection.State != ConnectionState.Open) {
                    this.Connection.Open();
                    this.onWriteProgress(10);
                }
                using (OleDbCommand cmd = new OleDbCommand(string.Format("drop table [{0}]", tableName), this.Connection)) {
                    this.onWriteProgress(30);
                    cmd.ExecuteNonQuery();
                    this.onWriteProgress(80);
                }
                // A successful drop also closes the connection, so the next reader or writer
                // reopens it.
                this.Connection.Close();
                this.onWriteProgress(100);
                return true;
            }
            catch (Exception ex) {
                this.onWriteProgress(0);
                ExcHandler.ShowException(ex);
                return false;
            }
        }

        private bool WriteTable(string tableName, Dictionary<string, string> tableDefination) {
            try {
                // Builds a create-table statement and runs it, opening the connection if needed.
                // Any failure returns false without a message.
                using (OleDbCommand createCommand = new OleDbCommand(this.GenerateCreateTable(tableName, tableDefination), this.Connection)) {
                    if (this.Connection.State != ConnectionState.Open)
                        this.Connection.Open();
                    createCommand.ExecuteNonQuery();
                    return true;
                }
            }
            catch {
                return false;
            }
        }

        private bool AddNewRow(DataRow dr) {
            // An insert failure is not caught, so the exception reaches PreExportMonth's caller.
            using (OleDbCommand command = new OleDbCommand(this.GenerateInsertStatement(dr), this.Connection))
                command.ExecuteNonQuery();
            return true;
        }

        private string GenerateCreateTable(string tableName, Dictionary<string, string> tableDefintion) {
            StringBuilder builder = new StringBuilder();
            bool flag = true;
            // For "Mar" with a1 and a2 both CHAR(255) this gives "create table [Mar](a1
            // CHAR(255),a2 CHAR(255))"; the flag puts commas only between columns.
            builder.AppendFormat("create table [{0}](", tableName);
            foreach (KeyValuePair<string, string> pair in tableDefintion) {
                if (!flag)
                    builder.Append(",");
                flag = false;
                builder.AppendFormat("{0} {1}", pair.Key, pair.Value);
            }
            builder.Append(")");
            return builder.ToString();
        }

        private string GenerateInsertStatement(DataRow dr) {
            StringBuilder builder = new StringBuilder();
            bool flag = true;
            // The target is the row's table name plus "$", using column captions. Int columns go
            // in unquoted; every other value is quoted, with single quotes doubled, so O'Neil
            // becomes 'O''Neil'. An example statement is "insert into [Mar$](a1,a2) values ('
            // ','')".
            builder.AppendFormat("insert into [{0}$](", dr.Table.TableName);
            foreach (DataColumn column in dr.Table.Columns) {
                if (!flag)
                    builder.Append(",");
                flag = false;
                builder.Append(column.Caption);
            }
            builder.Append(") values (");
            flag = true;
            for (int i = 0; i < dr.Table.Columns.Count; i++) {
                if (dr.Table.Columns[i].DataType == typeof(int)) {
                    builder.Append(dr[i].ToString().Replace("'", "''"));
                }
                else {
                    builder.Append("'");
                    builder.Append(dr[i].ToString().Replace("'", "''"));
                    builder.Append("'");
                }
                if (i != (dr.Table.Columns.Count - 1))
                    builder.Append(",");
            }
            builder.Append(")");
            return builder.ToString();
        }

        private int CreateAndGetCostUnitColumn(int costUnit) {
            // The first use of a cost unit writes its number in row StartRowCostUnit and, when the
            // provider knows the unit, its description in the row below. It then takes the next
            // free column. With holiday and ill at 12 and 13, the next new unit gets 14, and later
            // calls return the stored column.
            if (!_costUnitColumns.ContainsKey(costUnit)) {
                this.SetValue(this._startColCostUnit, this.StartRowCostUnit, costUnit);
                if (this.CostUnitProvider.Current.CostUnits.Contains(costUnit))
                    this.SetValue(this._startColCostUnit, this.StartRowCostUnit + 1, this.CostUnitProvider.Current.CostUnits[costUnit].Description);
                this._costUnitColumns.Add(costUnit, this._startColCostUnit++);
            }
            return this._costUnitColumns[costUnit];
        }
    }
}
