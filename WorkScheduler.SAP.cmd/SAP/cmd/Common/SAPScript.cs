/*
 * Reads and writes the weekly time sheet of a running SAP GUI through its COM scripting API.
 * Connect must run first and keeps one session. Each read or write then opens the time sheet for
 * the configured personnel number and the week of the date. Cells are addressed through configured
 * column names that are mapped to table indices, texts are trimmed, and hours use the configured
 * number format. Every key sent is followed by a status bar check that throws on error or abort
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

using SAPFEWSELib;
using SapROTWr;

using WorkScheduler.Base.Common;
using WorkScheduler.SAP.Common.Model;

namespace WorkScheduler.SAP.cmd.Common
{
    /// <summary>
    /// Drives the time sheet (transaction CAT2) of a running SAP GUI through its scripting engine.
    /// </summary>
    internal class SAPScript : ISAPScript
    {
        #region Fields

        private const string c_Transaction = "CAT2";
        private const string c_PersonalNumberId = "wnd[0]/usr/ctxtCATSFIELDS-PERNR";
        private const string c_InputDateId = "wnd[0]/usr/ctxtCATSFIELDS-INPUTDATE";
        private const string c_WindowId = "wnd[0]";
        private const string c_StatusbarId = "wnd[0]/sbar";
        private const int c_VKeyEnter = 0;
        private const int c_VKeySave = 11;

        private readonly LogProxy logProxy_;

        /// <summary>
        /// Starts as a default configuration and is replaced as a whole by SetConfigure. Column
        /// names, the table id, the personnel number and the formats are read from it on each call.
        /// </summary>
        private SAPGUIConfigure cfg_ = new SAPGUIConfigure();
        /// <summary>
        /// Null until Connect succeeds, and OpenTimeSheet throws while it is null.
        /// </summary>
        private GuiSession session_;

        #endregion

        #region Constructors

        internal SAPScript(LogProxy logProxy)
        {
            this.logProxy_ = logProxy ?? throw new ArgumentNullException(nameof(logProxy));
        }

        #endregion

        #region ISAPScript

        /// <summary>
        /// Takes the first session of the first connection of the running SAP GUI, or of a new
        /// connection when a connection string is given.
        /// </summary>
        public void Connect(SAPGUIConnect connect)
        {
            // The SAP GUI is found through the running object table, and its scripting engine is
            // fetched by late-bound invocation. If either is missing, the call throws.
            var sapGui = new CSapROTWrapper().GetROTEntry("SAPGUI") ?? throw new InvalidOperationException("SAP GUI is not running");
            var application = (GuiApplication)sapGui.GetType().InvokeMember("GetScriptingEngine", BindingFlags.InvokeMethod, null, sapGui, null)
                ?? throw new InvalidOperationException("SAP GUI scripting is not enabled");

            // With no argument or an empty connection string, the first open connection is used.
            // Otherwise a new connection is opened from the string.
            var connection = String.IsNullOrEmpty(connect?.ConnectionString)
                ? application.Children.Count > 0 ? (GuiConnection)application.Children.ElementAt(0) : throw new InvalidOperationException("SAP GUI has no open connection")
                : application.OpenConnection(connect.ConnectionString, true);

            this.session_ = connection.Children.Count > 0 ? (GuiSession)connection.Children.ElementAt(0) : throw new InvalidOperationException("SAP GUI has no open session");
            this.logProxy_.Debug($"Connected to {this.session_.Id}");
        }

        public bool IsConnected()
        {
            return this.session_ != null;
        }

        public void SetConfigure(SAPGUIConfigure cfg)
        {
            this.cfg_ = cfg;
        }

        public List<SAPGUIProjectLine> ReadTimeReport(DateTime inputDate)
        {
            var table = this.OpenTimeSheet(inputDate);
            var columns = this.GetColumns(table);
            var numberFormat = SAPGUIConfigure.GetNumberFormat(this.cfg_.NumberFormat);
            var lines = new List<SAPGUIProjectLine>();

            for (int row = 0; row < table.RowCount; row++)
            {
                string Cell(string column) => table.GetCell(row, columns[column]).Text.Trim();
                // An empty cell gives null. Any other text must parse with NumberStyles.Number in
                // the configured format, or Double.Parse throws FormatException. A configured
                // column name that is absent from the table throws KeyNotFoundException.
                double? Day(string column) => Cell(column).Length == 0 ? null : Double.Parse(Cell(column), NumberStyles.Number, numberFormat);

                if (this.cfg_.OutputAllColumns)
                    this.logProxy_.Debug($"Row {row}: {String.Join(" | ", columns.Values.Select(x => table.GetCell(row, x).Text))}");

                var line = new SAPGUIProjectLine()
                {
                    ReceiverCostCenter = Cell(this.cfg_.ColReceiverCostCenter),
                    Network = Cell(this.cfg_.ColNetwork),
                    Activity = Cell(this.cfg_.ColActivity),
                    AttendanceAbsence = Cell(this.cfg_.ColAttendcanceAbsence),
                    Overtime = Cell(this.cfg_.ColOvertime),
                    Monday = Day(this.cfg_.ColMonday),
                    Tuesday = Day(this.cfg_.ColTuesday),
                    Wednesday = Day(this.cfg_.ColWednesday),
                    Thursday = Day(this.cfg_.ColThursday),
                    Friday = Day(this.cfg_.ColFriday),
                    Saturday = Day(this.cfg_.ColSaturday),
                    Sunday = Day(this.cfg_.ColSunday)
                };
                // Empty days count as 0: Monday 8 and Tuesday 7.5, with the rest empty, give 15.5.
                line.Total = (line.Monday ?? 0) + (line.Tuesday ?? 0) + (line.Wednesday ?? 0) + (line.Thursday ?? 0) + (line.Friday ?? 0) + (line.Saturday ?? 0) + (line.Sunday ?? 0);

                if (!IsEmpty(line))
                    lines.Add(line);
            }

            return lines;
        }

        /// <summary>
        /// Writes each line into the row with the same receiver, network, activity, attendance
        /// type and overtime, or else into the first empty row.
        /// </summary>
        public void WriteTimeReport(DateTime inputDate, List<SAPGUIProjectLine> newData, bool saveAfterWrite)
        {
            var table = this.OpenTimeSheet(inputDate);
            var columns = this.GetColumns(table);
            var numberFormat = SAPGUIConfigure.GetNumberFormat(this.cfg_.NumberFormat);
            // The five key columns identify a row, and the seven day columns follow them. Both the
            // rows and the values keep this same order.
            var keyColumns = new[] { this.cfg_.ColReceiverCostCenter, this.cfg_.ColNetwork, this.cfg_.ColActivity, this.cfg_.ColAttendcanceAbsence, this.cfg_.ColOvertime };
            var dayColumns = new[] { this.cfg_.ColMonday, this.cfg_.ColTuesday, this.cfg_.ColWednesday, this.cfg_.ColThursday, this.cfg_.ColFriday, this.cfg_.ColSaturday, this.cfg_.ColSunday };
            var allColumns = keyColumns.Concat(dayColumns).ToArray();
            // Takes a snapshot of the trimmed texts of every row, read once before any writing.
            var rows = Enumerable.Range(0, table.RowCount).Select(row => allColumns.Select(x => table.GetCell(row, columns[x]).Text.Trim()).ToArray()).ToList();

            foreach (var line in newData ?? new List<SAPGUIProjectLine>())
            {
                var key = new[] { line.ReceiverCostCenter, line.Network, line.Activity, line.AttendanceAbsence, line.Overtime };
                // A row matches when it is not wholly empty and its five key texts equal the
                // line's exactly, using ordinal, case-sensitive comparison.
                var row = rows.FindIndex(x => !x.All(String.IsNullOrEmpty) && x.Take(key.Length).SequenceEqual(key));
                if (row < 0)
                    row = rows.FindIndex(x => x.All(String.IsNullOrEmpty));
                // If no row matches and none is empty, the method throws; lines already written
                // stay in the table, and Enter is not sent.
                if (row < 0)
                    throw new InvalidOperationException($"No free row in {this.cfg_.TableCatsd} for network {line.Network}");

                // Hours are formatted with "N" in the configured format, so 7.5 becomes 7.50 when
                // the format has two decimal digits. Empty days become empty cells.
                var values = key.Concat(new[] { line.Monday, line.Tuesday, line.Wednesday, line.Thursday, line.Friday, line.Saturday, line.Sunday }.Select(x => x?.ToString("N", numberFormat) ?? "")).ToArray();
                for (int i = 0; i < values.Length; i++)
                    table.GetCell(row, columns[allColumns[i]]).Text = values[i];
                // Updating the snapshot lets a later line with the same key overwrite this row,
                // and stops a row just filled from being taken as empty. Two new keys therefore
                // land in the first and second empty rows.
                rows[row] = values;
                this.logProxy_.Debug($"Row {row} written: {String.Join(" | ", values)}");
            }

            // Enter lets SAP check the input. Because SendVKey throws on an error or abort
            // message, the save key is sent only after a check that passed.
            this.SendVKey(c_VKeyEnter);
            if (saveAfterWrite)
                this.SendVKey(c_VKeySave);
        }

        #endregion

        #region Time sheet

        private static bool IsEmpty(SAPGUIProjectLine line)
        {
            // A line counts as empty when all key texts are null or empty (nulls concatenate as
            // empty) and no day has a value.
            return String.IsNullOrEmpty(line.ReceiverCostCenter + line.Network + line.Activity + line.AttendanceAbsence + line.Overtime) && line.Total == 0
                && line.Monday == null && line.Tuesday == null && line.Wednesday == null && line.Thursday == null && line.Friday == null && line.Saturday == null && line.Sunday == null;
        }

        /// <summary>
        /// Starts the time sheet of the configured personal number on the week of the date.
        /// </summary>
        private GuiTableControl OpenTimeSheet(DateTime inputDate)
        {
            if (this.session_ == null)
                throw new InvalidOperationException("Not connected to SAP GUI");

            this.session_.StartTransaction(c_Transaction);
            ((GuiVComponent)this.session_.FindById(c_PersonalNumberId)).Text = this.cfg_.SAPPersonalNumber;
            ((GuiVComponent)this.session_.FindById(c_InputDateId)).Text = inputDate.ToString("d", SAPGUIConfigure.GetDateFormat(this.cfg_.DateFormat));
            // The date is written with the "d" (short date) pattern of the configured format, and
            // Enter loads the sheet for that week before the table is looked up.
            this.SendVKey(c_VKeyEnter);

            return (GuiTableControl)this.session_.FindById($"wnd[0]/usr/{this.cfg_.TableCatsd}");
        }

        /// <summary>
        /// Sends the key to the main window and throws the status bar's text on an error.
        /// </summary>
        private void SendVKey(int vKey)
        {
            ((GuiFrameWindow)this.session_.FindById(c_WindowId)).SendVKey(vKey);
            var statusbar = (GuiStatusbar)this.session_.FindById(c_StatusbarId);
            this.logProxy_.Debug($"VKey {vKey}: {statusbar.MessageType} {statusbar.Text}");
            // Message types E (error) and A (abort) throw with the status text, while any other
            // type passes.
            if (statusbar.MessageType == "E" || statusbar.MessageType == "A")
                throw new InvalidOperationException(statusbar.Text);
        }

        /// <summary>
        /// The index of each column of the table by its name.
        /// </summary>
        private Dictionary<string, int> GetColumns(GuiTableControl table)
        {
            var columns = table.Columns;
            // ToDictionary throws ArgumentException if two columns share a name.
            return Enumerable.Range(0, columns.Count).ToDictionary(i => columns.ElementAt(i).Name, i => i);
        }

        #endregion
    }
}
