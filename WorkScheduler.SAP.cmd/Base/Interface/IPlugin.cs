/*
 * Base contract for plugins such as ILogProvider, exposing only a read-only name.
 */
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Interface
{
    public interface IPlugin
    {
        string PluginName { get; }
    }
}
