using System;
using WorkScheduler.Base.Common;
using System.Collections;
using System.Collections.Generic;

namespace  WorkScheduler.Base.Interface
{
    /// <summary>
    ///     Implement IExporterTask if you want the exporter to work with task timesheets
    /// </summary>
    public interface IExportReportProvider : IExportProvider
    {
        /// <summary>
        ///     Prepare export according to output format
        /// </summary>
        /// <param name="exportStart">Datetime with start of the week</param>
        /// <param name="elems">items to export. Each one implements ITime</param>
        void ExportTask(System.DateTime exportStart, IList elems);
    }
}
