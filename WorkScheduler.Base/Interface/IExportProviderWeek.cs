using System.Collections;

namespace WorkScheduler.Base.Interface
{
    /// <summary>
    ///     Implement IExporterWeek if you want the exporter to work with week timesheets
    /// </summary>
    public interface IExportProviderWeek : IExportProvider
    {
        /// <summary>
        ///     Prepare export according to output format
        /// </summary>
        /// <param name="weekStart">Datetime with start of the week</param>
        /// <param name="elems">items to export. Each one implements ITime</param>
        void ExportWeek(System.DateTime weekStart, IList elems);
    }
}
