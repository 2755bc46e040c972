/*
 * Specializes BasePluginProxy for IExportReportProvider and adds no behavior of its own.
 */
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Service;

public class ReportExportProxy : BasePluginProxy<IExportReportProvider>
{
    public ReportExportProxy()
    {
    }
}
