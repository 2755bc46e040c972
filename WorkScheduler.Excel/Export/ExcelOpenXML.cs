/*
 * Exports through OpenXmlWorkbook and OpenXmlWorksheet, which ExcelBase reaches only through
 * SetValue and GetValue. Connecting creates owb_ for _filePath. PreExportMonth picks or adds the
 * sheet named by the current culture's abbreviated month name, and Disconnect disposes the
 * workbook.
 */
using System;
using System.Collections;
using WorkScheduler.Base.Interface;
using WorkScheduler.Excel.Common;

namespace WorkScheduler.Excel.Export
{
    public sealed class ExcelOpenXML : ExcelBase
    {
        internal const string c_PluginName = "ExcelOpenXML";
        internal OpenXmlWorkbook owb_;
        internal OpenXmlWorksheet ows_;

        public ExcelOpenXML(IApplicationConfiguration applicationConfiguration, IPluginProxy<ICostUnitProvider> costUnitProvider)
            : base(applicationConfiguration, costUnitProvider)
        { }

        #region plugin

        public override string PluginName
        {
            get { return c_PluginName; }
        }

        /// <summary>
        /// Any exception while opening the file gives false; success means owb_ is set.
        /// </summary>
        public override bool OnConnectionStringChanged()
        {
            try
            {
                owb_ = new OpenXmlWorkbook(_filePath);
                return owb_ != null;
            }
            catch (Exception)
            {

            }
            return false;
        }

        public override void Disconnect()
        {
            ows_ = null;
            owb_?.Dispose();
            owb_ = null;
        }

        public override bool IsConnected()
        {
            return owb_ != null;
        }

        #endregion plugin

        protected override void PreExportMonth(int month, int year, IList elems)
        {
            if (owb_ == null)
                throw new InvalidOperationException("Can only exported after open");

            string reqWorksheet = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(month);

            ows_ = owb_.GetOrAddWorksheet(reqWorksheet);

            StartCostUnitColumns();
        }

        /// <summary>
        /// ows_ stays on the finished sheet until the next month or Disconnect.
        /// </summary>
        protected override void PostExportMonth(int month, int year, IList elems)
        {
            ResetCostUnitColumns();
        }

        /// <summary>
        /// While no month sheet is selected, writes are ignored and reads give null; coordinates
        /// are passed on unchanged.
        /// </summary>
        protected override void SetValue(int cellCol, int cellRow, object value)
        {
            if (ows_ == null)
                return;
            ows_.SetValue(cellCol, cellRow, value);
        }

        protected override object GetValue(int cellCol, int cellRow)
        {
            if (ows_ == null)
                return null;
            return ows_.GetValue(cellCol, cellRow);
        }
    }
}
