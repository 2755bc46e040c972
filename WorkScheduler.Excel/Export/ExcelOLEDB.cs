/*
 * Writes the month sheets through an OLE DB connection that treats the workbook as a database.
 * Each sheet is a table whose name ends in $, and a single cell is changed with an UPDATE on a
 * one-cell range. The connection string comes from configuration, keyed by plugin name and file
 * extension, with the file path inserted. PreExportMonth finds the month's sheet in the table
 * schema, or creates it with CREATE TABLE and fills it with placeholder rows. SetValue then turns
 * a column and row into a cell address such as C5 and runs the update, while GetValue reads from a
 * cached copy of the sheet that every write discards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Excel.Export
{
    [Obsolete("Please no longer use the ExcelOLEDB, use the ExcelOpenXML")]
    public sealed class ExcelOLEDB : ExcelBase
    {
        #region constant something

        internal const string c_PluginName = "ExcelOLEDB";

        #endregion

        #region members

        private OleDbConnection _con;
        private OleDbCommand _oleCmdUpdate;
        /// <summary>
        /// Example: for _filePath report.xlsx the option key is ExcelOLEDB.xlsx, and its value is
        /// used as a format string with the path as {0}. An empty path or a missing option gives an
        /// empty string.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                string connectionString = string.Empty;

                if (_filePath == string.Empty)
                    return connectionString;

                FileInfo fi = new FileInfo(_filePath);
                string key = string.Format("{0}.{1}", PluginName, fi.Extension.Substring(1));
                if (ApplicationConfiguration.GetOptionAsString(key, out string value))                    
                    connectionString = string.Format(value, _filePath);
                return connectionString;
            }
        }
        private DataTable _dt;
        /// <summary>
        /// Created on first use from ConnectionString and cached in _con. Setting _con to null
        /// makes the next access build a new connection from the current path.
        /// </summary>
        public OleDbConnection Connection
        {
            get
            {
                if (_con == null)
                    _con = new OleDbConnection() { ConnectionString = ConnectionString };
                return _con;
            }
        }

        #endregion

        public ExcelOLEDB(IApplicationConfiguration applicationConfiguration, IPluginProxy<ICostUnitProvider> costUnitProvider)
            : base(applicationConfiguration, costUnitProvider)
        { }

        public override void Dispose()
        {
            if (_con != null && _con.State == ConnectionState.Open)
                _con.Close();
            _con?.Dispose();
            _con = null;
            base.Dispose();
        }

        public override string PluginName
        {
            get { return c_PluginName; }
        }

        public override bool OnConnectionStringChanged()
        {
            // Drops the cached connection, so Open below runs on a fresh connection to the file
            // the string now names.
            if (_con != null)
            {
                if (Connection.State == ConnectionState.Open)
                    Connection.Close();
                Connection.Dispose();
                _con = null;
            }

            // Goes through the property, which builds the new connection from the current path.
            Connection.Open();
            return Connection.State == ConnectionState.Open;
        }

        public override void Disconnect()
        {
            if (_con != null)
            {
                if (_con.State == ConnectionState.Open)
                    _con.Close();
                _con.Dispose();
                _con = null;
            }
        }

        /// <summary>
        /// Counts as connected once a connection object exists, whether or not it is open.
        /// </summary>
        public override bool IsConnected()
        {
            return _con != null;
        }

        /// <summary>
        /// _sheetName holds the month sheet without its trailing $; _sheetRange holds the one-cell
        /// range for the next update, for example B3:B3.
        /// </summary>
        private string _sheetName = "";
        private string _sheetRange = "";

        protected override void PreExportMonth(int month, int year, IList elems)
        {
            DataTable dtSchema = GetShema();
            // Number of distinct cost units among the items, used to size the columns of a new
            // sheet.
            int maxCostUnit = elems.OfType<IExportItem>().Select(x => x.CostUnit).Distinct().Count();

            _sheetName = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(month);
            var from = dtSchema.Select("TABLE_NAME = '" + _sheetName + "$'");
            if (from.Length > 0)
            {
                // A match is copied back with quotes removed and the trailing $ cut off, so later
                // queries use the name as the schema spells it.
                string tableName = from[0]["TABLE_NAME"].ToString()?.Replace("'", "") ?? "$";
                _sheetName = tableName.Substring(0, tableName.Length - 1);
            }
            else
            {
                // The loop runs from 1 to cols - 1, so at least the 26 columns a1 to a26 are
                // created. Example: StartColumnCostUnit 10 and 20 cost units give cols 30 and the
                // columns a1 to a29.
                int cols = Math.Max(27, StartColumnCostUnit + maxCostUnit);
                Dictionary<string, string> tableDef = new Dictionary<string, string>();
                for (int i = 1; i < cols; i++)
                    tableDef.Add("a" + i.ToString(), "CHAR(255)");
                // If CREATE TABLE fails, the method returns before StartCostUnitColumns runs, so a
                // later cost-unit write this month throws InvalidOperationException because no
                // column map exists.
                if(!WriteTable(_sheetName, tableDef))
                    return;
                // reread the schema
                dtSchema = ReadTable(_sheetName);
                // Add empty rows (that're empty xD)
                // tricky: add one row for title
                for (int i = 0; i < StartRowTime + 31; i++)
                {
                    // Each placeholder row carries a single space in its first column.
                    // StartRowTime + 31 rows reach past the row of day 31, which is StartRowTime +
                    // 30.
                    DataRow dr = dtSchema.NewRow();
                    dr[0] = " ";
                    AddNewRow(dr);
                }
                // write empty cols for setting columnName
                for (int i = 1; i < cols; i++)
                    SetValue(i, 1, " ");
            }
            dtSchema = ReadTable(_sheetName);   // Reread Schema
            GetShemaColumns();                  // just read for safety
            _dt = null;                         // GetValue reads this month's sheet
            
            // Runs after _dt is cleared because it reads existing headers through GetValue and
            // writes new ones through SetValue.
            StartCostUnitColumns();
        }

        protected override void PostExportMonth(int month, int year, IList elems)
        {
            ResetCostUnitColumns();
        }

        protected override void SetValue(int cellCol, int cellRow, object value)
        {
            try
            {
                // GetColName builds the address from a one-based column. Example: column 3 and row
                // 5 give C5; column 28 gives AB, since (28 - 1) % 26 = 1 gives B and (28 - 1) / 26
                // = 1 gives A.
                string cell = ExcelBase.GetColName(cellCol) + cellRow;
                SetSingleCellRange(cell);
                if (Connection.State != ConnectionState.Open)
                    throw new Exception("Verbindung ist nicht geoeffnet");
                if (!SetSheetQuerySingleValueUpdate(value.ToString()))
                    return;
                if (_oleCmdUpdate != null)
                {
                    // The table read for GetValue is read again after a change.
                    _dt = null;
                    // Any write invalidates the cached table, so the next GetValue reads the sheet
                    // again.
                    value = _oleCmdUpdate.ExecuteNonQuery();
                    _oleCmdUpdate.Dispose();
                    _oleCmdUpdate = null;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override object GetValue(int cellCol, int cellRow)
        {
            if (_dt == null && !string.IsNullOrEmpty(_sheetName))
                _dt = ReadTable(_sheetName);
            // Coordinates are one-based, as for SetValue; a cell past the table is empty.
            return _dt != null && cellRow <= _dt.Rows.Count && cellCol <= _dt.Columns.Count ? _dt.Rows[cellRow - 1][cellCol - 1] : null;
        }

        private void SetSingleCellRange(string cell)
        {
            _sheetRange = cell + ":" + cell;
        }

        /// <summary>
        /// Picks the parameter type from the text. It is Integer when the text round-trips through
        /// int, Double when it round-trips through the invariant double format, and VarChar
        /// otherwise. Example: 8 becomes Integer, 07 stays VarChar because 7 differs from it, and
        /// under a culture with a period as decimal separator 7.5 becomes Double.
        /// </summary>
        private bool SetSheetQuerySingleValueUpdate(string val)
        {
            try
            {
                if (_con == null)
                    throw new Exception("Verbindung ist nicht mehr geoeffnet");
                if (string.IsNullOrEmpty(_sheetName))
                    throw new Exception("SheetName ist nicht vergeben");

                object dbValue = val;
                OleDbType dbType = OleDbType.VarChar;                        // as default
                if (int.TryParse(val, out int ival) && ival.ToString() == val)
                    dbType = OleDbType.Integer;
                else
                {
                    if (double.TryParse(val, out double dval) && dval.ToString(CultureInfo.InvariantCulture) == val)
                        dbType = OleDbType.Double;
                }
                // The sheet name and range are placed in the SQL text, while the value goes in as
                // a parameter; the statement sets column F1 of a range such as [Mar$B3:B3].
                _oleCmdUpdate = new OleDbCommand(string.Format("update [{0}${1}] set F1=@val;", _sheetName, _sheetRange), _con);
                _oleCmdUpdate.Parameters.Add("@val", dbType);
                _oleCmdUpdate.Parameters["@val"].Value = dbValue;
                return true;
            }
            catch (Exception)
            {
                // On failure, the command is dropped before rethrowing, so no half-built update is
                // kept.
                _oleCmdUpdate?.Dispose();
                _oleCmdUpdate = null;
                throw;
            }
        }

        private DataTable GetShema()
        {
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            // Lists only entries of type TABLE; PreExportMonth looks for the month sheet there by
            // its name with a trailing $.
            DataTable schema = Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            if (schema == null)
                throw new InvalidOperationException("Table-Schema cannot loaded");
            return schema;
        }

        private DataTable GetShemaColumns()
        {
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            DataTable schema = Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, _sheetName + "$", null });
            if (schema == null)
                throw new InvalidOperationException("Column-Schema cannot loaded");
            return schema;
        }

        /// <summary>
        /// criteria is appended as given after where. The filled DataSet table takes the sheet
        /// name, and anything but exactly one table throws.
        /// </summary>
        private DataTable ReadTable(string tableName, string criteria = "")
        {
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            string query = "select * from [{0}$]";
            if (!string.IsNullOrEmpty(criteria))
                query += " where " + criteria;
            
            OleDbDataAdapter da = new OleDbDataAdapter(new OleDbCommand(string.Format(query, tableName)!) { Connection = Connection });

            DataSet ds = new DataSet();
            _ = da.Fill(ds, tableName);
            if (ds.Tables.Count == 1)
                return ds.Tables[0];
            throw new InvalidOperationException("Datatable cannot be found");
        }

        /// <summary>
        /// Any exception from building or running CREATE TABLE ends in false instead of being
        /// thrown.
        /// </summary>
        private bool WriteTable(string tableName, Dictionary<string, string> tableDefination)
        {
            try
            {
                using (OleDbCommand cmd = new OleDbCommand(GenerateCreateTable(tableName, tableDefination), this.Connection))
                {
                    if (Connection.State != ConnectionState.Open)
                        Connection.Open();
                    _ = cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        private bool AddNewRow(DataRow dr)
        {
            using (OleDbCommand cmd = new OleDbCommand(GenerateInsertStatement(dr), this.Connection))
                _ = cmd.ExecuteNonQuery();
            return true;
        }

        /// <summary>
        /// Example: table Mar with a1 and a2 gives create table [Mar](a1 CHAR(255),a2 CHAR(255)).
        /// Unlike the insert statement, the name gets no trailing $.
        /// </summary>
        private static string GenerateCreateTable(string tableName, Dictionary<string, string> tableDefintion)
        {
            var sb = new StringBuilder();
            bool firstColAppend = true;
            sb.AppendFormat("create table [{0}](", tableName);
            foreach (var def in tableDefintion)
            {
                if (!firstColAppend)
                    sb.Append(',');
                firstColAppend = false;
                sb.AppendFormat("{0} {1}", def.Key, def.Value);
            }
            sb.Append(')');
            return sb.ToString();
        }

        /// <summary>
        /// Column names come from the captions of the read table and are written unquoted. int
        /// columns are written bare; every other value goes in single quotes with inner quotes
        /// doubled, so it's becomes 'it''s'.
        /// </summary>
        private static string GenerateInsertStatement(DataRow dr)
        {

            var sb = new StringBuilder();
            bool firstColAppend = true;
            sb.AppendFormat("insert into [{0}$](", dr.Table.TableName);
            foreach (DataColumn dc in dr.Table.Columns)
            {
                if (!firstColAppend)
                    sb.Append(',');
                firstColAppend = false;
                sb.Append(dc.Caption);
            }
            sb.Append(") values (");
            for (int i = 0; i < dr.Table.Columns.Count; i++)
            {
                if (dr.Table.Columns[i].DataType == typeof(int))
                    sb.Append(dr[i].ToString()?.Replace("'", "''"));
                else
                {
                    sb.Append('\'');
                    sb.Append(dr[i].ToString()?.Replace("'", "''"));
                    sb.Append('\'');
                }
                if (i != dr.Table.Columns.Count - 1)
                    sb.Append(',');
            }
            sb.Append(')');
            return sb.ToString();
        }
    }
}
