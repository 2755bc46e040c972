using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// Plugin proxy for the synchronisation export providers; behaviour comes from the base proxy.
    /// </summary>
    public class ExportSynchronizationProxy : BasePluginProxy<IExportSynchronizationProvider>
    {
    }
}
