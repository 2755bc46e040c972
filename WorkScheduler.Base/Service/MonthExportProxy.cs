/*
 * Gives the export provider plugin proxy its own type, adding no members of its own.
 */
namespace WorkScheduler.Base.Service
{
    public class MonthExportProxy : BasePluginProxy<Interface.IExportProvider>
    {
    }
}
