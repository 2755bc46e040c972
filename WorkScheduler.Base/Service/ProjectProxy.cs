/*
 * Specializes BasePluginProxy for IExportProjectProvider and adds no behavior of its own.
 */
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Service;

public class ProjectProxy : BasePluginProxy<IExportProjectProvider>
{
    public ProjectProxy()
    {
    }
}
