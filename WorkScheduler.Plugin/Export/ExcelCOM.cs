/*
 * Drives a hidden Excel instance through late-bound COM calls made with reflection, so that
 * monthly exports go into a real workbook instead of an OLE DB table. It reuses the export flow
 * and cost-unit column bookkeeping of ExcelOLEDB and replaces only connecting, sheet selection and
 * how single cells are read and written. OnConnectionStringChanged opens the workbook at
 * _filePath, or creates it there. PreExportMonth picks or adds the sheet named after the month and
 * caches its Cells range, which SetValue and GetValue then index. PostExportMonth activates and
 * releases the sheet, and Disconnect or Dispose end in Destroy, which closes the workbooks and
 * quits Excel.
 */
using WorkScheduler.Base.Interface;
using WorkScheduler.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace WorkScheduler.Plugin.Export {
    //Bitte beachten, Excel immer die Dateinamenserweiterung mitzugeben.

    /// <summary>
    /// E. Excel<br />
    /// Stellt eine Schnittstelle zu Excel-Dokumenten auf Basis von Office-COM-Komponenten dar<br />
    /// Sie exportiert ihre Daten in einen Arbeitsblatt namens des Monats des Exportzeitpunktes
    /// </summary>
    public class ExcelCOM : ExcelOLEDB {

        /// <summary>
        /// COM objects for the application, the workbook, the current month's sheet and that
        /// sheet's Cells range. They are typed as object and reached only through InvokeMember, and
        /// IsConnected reports whether _oWB is set.
        /// </summary>
        private object _oApp = null;
        private object _oWB = null;
        private object _oSheet = null;
        private object _oCells = null;

        /// <summary>
        /// File-format arguments passed to SaveAs when a new workbook is created; the second is
        /// used only for a .xls extension and the first for any other extension.
        /// </summary>
        const int XlFileFormat_xlWorkbookDefault = 51;
        const int XlFileFormat_xlWorkbookNormal = -4143;

        public ExcelCOM(IApplicationConfiguration applicationConfiguration, IPluginProxy<ICostUnitProvider> costUnitProvider) : base(applicationConfiguration, costUnitProvider) { }

        public override string PluginName => "ExcelCOM";

        /// <summary>
        /// Returns true only when a workbook was opened or created. Any failure, including Excel
        /// not being registered so that the ProgID lookup yields null and CreateInstance throws, is
        /// swallowed and yields false.
        /// </summary>
        public override bool OnConnectionStringChanged() {
            try {
                Type excel = Type.GetTypeFromProgID("Excel.Application");
                this._oApp = Activator.CreateInstance(excel);
                // Excel stays hidden while the file is opened; PreExportMonth makes it visible
                // once a month export starts.
                _oApp.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, _oApp, new object[] { false });

                object oWBs = this._oApp.GetType().InvokeMember("Workbooks", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, this._oApp, null);
                FileInfo fInfo = new FileInfo(this._filePath);
                // An existing file is opened in place; otherwise a new workbook is saved under
                // _filePath at once, so the later Save in Disconnect writes to that same path.
                if (fInfo.Exists) {
                    this._oWB = oWBs.GetType().InvokeMember("Open", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oWBs, new[] { this._filePath });
                }
                else {
                    this._oWB = oWBs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oWBs, new string[0]);
                    object newType = XlFileFormat_xlWorkbookDefault;
                    // The extension is compared case-insensitively: "plan.XLS" selects the
                    // normal-workbook format, while "plan.xlsx" keeps the default.
                    if (fInfo.Extension.Equals(".xls", StringComparison.InvariantCultureIgnoreCase))
                        newType = XlFileFormat_xlWorkbookNormal;
                    this._oWB.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, this._oWB, new object[] { this._filePath, newType });
                }
                return (this._oWB != null) ? true : false;
            }
            catch (Exception) { }
            return false;
        }

        public override void Disconnect() {
            if (this._oWB != null) {
                // Save writes the changes first, so Close is told not to save again.
                this._oWB.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, this._oWB, new object[] { });
                this._oWB.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, this._oWB, new object[] { false, string.Empty, false });
            }
            Destroy();
        }

        public override bool IsConnected() => this._oWB != null;

        /// <summary>
        /// Clears the workbook field before anything else, so Dispose never saves. It then closes
        /// every workbook the application holds without saving, counting down because Item is
        /// 1-based and each close shrinks the collection: a Count of 3 closes items 3, 2 and 1.
        /// Finally it quits Excel and drops the application reference.
        /// </summary>
        private void Destroy() {
            this._oWB = null;
            if (this._oApp != null) {
                object oWBs = _oApp.GetType().InvokeMember("Workbooks", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, _oApp, null);
                int count = Convert.ToInt32(oWBs.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oWBs, null));
                if (count > 0) {
                    while (count > 0) {
                        object oWB = oWBs.GetType().InvokeMember("Item", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oWBs, new object[] { count });
                        oWB.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, oWB, new object[] { false, string.Empty, false });
                        count -= 1;
                    }
                }
                this._oApp.GetType().InvokeMember("Quit", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn, null, this._oApp, null);
            }
            this._oApp = null;
        }

        protected override void PreExportMonth(int month, int year, IList elems) {
            this._oApp.GetType().InvokeMember("Visible", BindingFlags.Public | BindingFlags.Static | BindingFlags.SetProperty | BindingFlags.IgnoreReturn, null, _oApp, new object[] { true });
            object oWsheets = this._oWB.GetType().InvokeMember("Worksheets", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, this._oWB, null);
            // The sheet name is the current culture's abbreviated month name, for example "Mar"
            // for month 3 in an English culture. Item throws when no sheet has that name, and the
            // catch then adds a sheet and renames it.
            string sheetName = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(month);
            try {
                this._oSheet = oWsheets.GetType().InvokeMember("Item", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oWsheets, new object[] { sheetName });
            }
            catch {
                this._oSheet = oWsheets.GetType().InvokeMember("Add", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, oWsheets, null);
                this._oSheet.GetType().InvokeMember("Name", BindingFlags.SetProperty, null, this._oSheet, new object[] { sheetName });
            }

            // The Cells range must be cached before StartCostUnitColumns runs, because that method
            // writes the holiday and ill headers through the overridden SetValue.
            this._oCells = this._oSheet.GetType().InvokeMember("Cells", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, this._oSheet, null);
            StartCostUnitColumns();
        }

        protected override void PostExportMonth(int month, int year, IList elems) {
            ResetCostUnitColumns();
            // Activate leaves the workbook showing this month's sheet. The forced collection and
            // the wait for finalizers let COM wrappers that are no longer referenced be finalized.
            this._oSheet.GetType().InvokeMember("Activate", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn, null, _oSheet, null);
            this._oSheet = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();

        }

        protected override void SetValue(int cellCol, int cellRow, object val) {
            // Cells.Item takes the row first, while SetValue takes the column first, so
            // SetValue(3, 5, x) writes cell C5.
            object oCell = this._oCells.GetType().InvokeMember("Item", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, this._oCells, new object[] { cellRow, cellCol });
            oCell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, oCell, new[] { val });
            oCell = null;
        }

        protected override object GetValue(int cellCol, int cellRow) {
            object oCell = this._oCells.GetType().InvokeMember("Item", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, this._oCells, new object[] { cellRow, cellCol });
            // Reads Value2, the cell's underlying value, without the currency or date conversion
            // that Value applies.
            object val = oCell.GetType().InvokeMember("Value2", BindingFlags.GetProperty, null, oCell, new object[] { });
            oCell = null;
            return val;
        }

        public override void Dispose() {
            // Quits Excel before base.Dispose closes any OLE DB connection and clears _filePath.
            Destroy();
            base.Dispose();
        }
    }
}
