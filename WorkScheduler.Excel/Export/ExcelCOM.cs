/*
 * Drives the spreadsheet application through late-bound COM calls: the program is found by its
 * ProgID at run time, and every property and method is reached by reflection through InvokeMember,
 * so no compile-time interop types are used. OnConnectionStringChanged starts a hidden application
 * and either opens the workbook at _filePath or creates and saves a new one. PreExportMonth then
 * selects or adds the sheet named after the month and caches its Cells collection, which SetValue
 * and GetValue use for one-based cell access. PostExportMonth clears the month state, and
 * Disconnect saves, closes and quits through Destroy.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Excel.Export
{
    [Obsolete("Please no longer use the ExcelOLEDB, use the ExcelOpenXML")]
    public class ExcelCOM : ExcelBase
    {
        /// <summary>
        /// Application, open workbook, current month sheet and its Cells collection; each is held
        /// as object and reached only through reflection.
        /// </summary>
        private object _oApp;
        private object _oWB;
        private object _oSheet;
        private object _oCells;
        /// <summary>
        /// File format codes passed to SaveAs: 51 for a new workbook in general, -4143 when the
        /// path ends in .xls.
        /// </summary>
        private const int XlFileFormat_xlWorkbookDefault = 51;
        private const int XlFileFormat_xlWorkbookNormal = -4143;

        /// <summary>
        /// plugin name.
        /// </summary>
        public override string PluginName
        {
            get { return "ExcelCOM"; }
        }

        public ExcelCOM(IApplicationConfiguration applicationConfiguration, IPluginProxy<ICostUnitProvider> costUnitProvider) 
            : base(applicationConfiguration, costUnitProvider) { }

        /// <summary>
        /// Reports failure as false instead of throwing. A missing ProgID, a null result from a
        /// step, or any exception from the COM calls all end in false.
        /// </summary>
        public override bool OnConnectionStringChanged()
        {
            try
            {
                Type oAppType = Type.GetTypeFromProgID("Excel.Application");
                if (oAppType == null) return false;
                _oApp = Activator.CreateInstance(oAppType);
                if (_oApp == null) return false;

                // The application stays hidden while the workbook is opened; PreExportMonth makes
                // it visible later.
                _oApp.GetType().InvokeMember("Visible", BindingFlags.SetProperty, null, _oApp, new object[] { false });
                object Wbs = _oApp.GetType().InvokeMember("Workbooks", BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, _oApp, null);
                if (Wbs == null) return false;

                // An existing file is opened as it is; otherwise a new workbook is added and saved
                // at once under _filePath, so the file exists from connect on.
                FileInfo fi = new FileInfo(_filePath);
                if (fi.Exists)
                    _oWB = Wbs.GetType().InvokeMember("Open", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Wbs, new string[] { _filePath });
                else
                {
                    _oWB = Wbs.GetType().InvokeMember("Add", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, Wbs, Array.Empty<string>());
                    if (_oWB == null) return false;

                    // Example: a path ending in .XLS passes the case-insensitive check and is
                    // saved with -4143, while report.xlsx keeps 51.
                    object xlFormat = XlFileFormat_xlWorkbookDefault;
                    if (fi.Extension.Equals(".xls", StringComparison.InvariantCultureIgnoreCase))
                        xlFormat = XlFileFormat_xlWorkbookNormal;

                    _oWB.GetType().InvokeMember("SaveAs", BindingFlags.InvokeMethod, null, _oWB, new object[] { _filePath, xlFormat });
                }
                return _oWB != null;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Saves first, so the Close call that follows can be told not to save changes again.
        /// </summary>
        public override void Disconnect()
        {
            if (_oWB != null)
            {
                _oWB.GetType().InvokeMember("Save", BindingFlags.InvokeMethod, null, _oWB, Array.Empty<object>());
                _oWB.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, _oWB, new object[] { false, string.Empty, false });
            }
            Destroy();
        }

        public override bool IsConnected()
        {
            return _oWB != null;
        }

        /// <summary>
        /// Closes every workbook still open in the application, not only _oWB, and then quits it.
        /// _oWB is cleared first, so IsConnected reports false from here on even if a later COM
        /// call throws.
        /// </summary>
        private void Destroy()
        {
            _oWB = null;
            if (_oApp != null)
            {
                object wbs = _oApp.GetType().InvokeMember("Workbooks", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, _oApp, null);
                if (wbs == null) return;
                // Workbooks.Item is one-based, so the loop starts at Count and closes down to
                // index 1.
                int cnt = Convert.ToInt32(wbs.GetType().InvokeMember("Count", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wbs, null));
                if (cnt > 0)
                {
                    while (cnt > 0)
                    {
                        object o = wbs.GetType().InvokeMember("Item", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wbs, new object[] { cnt });
                        if (o != null)
                        {
                            o.GetType().InvokeMember("Close", BindingFlags.InvokeMethod, null, o, new object[] { false, string.Empty, false });
                            cnt--;
                        }
                    }
                }
                _oApp.GetType().InvokeMember("Quit", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.IgnoreReturn, null, _oApp, null);
            }
            _oApp = null;
        }

        /// <summary>
        /// Requires a connected workbook. The sheet is looked up by the current culture's
        /// abbreviated month name; when no sheet has that name, the Item call throws, and the catch
        /// adds a sheet and renames it. Example: under an English culture, month 3 selects or
        /// creates a sheet named Mar.
        /// </summary>
        protected override void PreExportMonth(int month, int year, IList elems)
        {
            if (_oApp == null || _oWB == null)
                throw new InvalidOperationException("Can only exported after connect");

            // The application becomes visible from the first exported month on.
            _oApp.GetType().InvokeMember("Visible", BindingFlags.SetProperty | BindingFlags.IgnoreReturn | BindingFlags.Static | BindingFlags.Public, null, _oApp, new object[] { true });

            object wss = _oWB.GetType().InvokeMember("Worksheets", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, _oWB, null);
            if (wss == null)
                throw new Exception("Worksheets cannot found");

            string reqYear = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(month); ;
            try
            {
                _oSheet = wss.GetType().InvokeMember("Item", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wss, new object[] { reqYear });
            }
            catch
            {
                _oSheet = wss.GetType().InvokeMember("Add", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, wss, null);
                _oSheet?.GetType().InvokeMember("Name", BindingFlags.SetProperty, null, _oSheet, new object[] { reqYear });
            }

            _oCells = _oSheet?.GetType().InvokeMember("Cells", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, _oSheet, null);

            // Runs last because it writes header cells through SetValue, which needs _oCells.
            StartCostUnitColumns();
        }

        /// <summary>
        /// Activates the finished sheet and drops the reference. It then forces a garbage
        /// collection and waits for finalizers, so the runtime wrappers of COM objects released
        /// here go away before the next month.
        /// </summary>
        protected override void PostExportMonth(int month, int year, IList elems)
        {
            ResetCostUnitColumns();
            _oSheet?.GetType().InvokeMember("Activate", BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn | BindingFlags.Static | BindingFlags.Public, null, _oSheet, null);
            _oSheet = null;
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Cells.Item takes the row first and the column second, the reverse of this method's
        /// parameters. Both are one-based, as the spreadsheet counts them.
        /// </summary>
        protected override void SetValue(int cellCol, int cellRow, object val)
        {
            if (_oCells == null)
                throw new InvalidOperationException("Cells must be setted, before setting value");

            object cell = _oCells.GetType().InvokeMember("Item", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, _oCells, new object[] { cellRow, cellCol });
            if (cell == null)
                throw new Exception("Cell cannot found");
            cell.GetType().InvokeMember("Value", BindingFlags.SetProperty, null, cell, new object[] { val });
            cell = null;
        }

        /// <summary>
        /// Reads Value2, the raw cell value without currency or date conversion. Returns null while
        /// no month sheet is selected.
        /// </summary>
        protected override object GetValue(int cellCol, int cellRow)
        {
            object cell = _oCells?.GetType().InvokeMember("Item", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, _oCells, new object[] { cellRow, cellCol });
            object value = cell?.GetType().InvokeMember("Value2", BindingFlags.GetProperty, null, cell, Array.Empty<string>());
            cell = null;
            return value;
        }

        /// <summary>
        /// Unlike Disconnect, this does not save _oWB first; Destroy closes every workbook without
        /// saving.
        /// </summary>
        public override void Dispose()
        {
            Destroy();
            base.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
