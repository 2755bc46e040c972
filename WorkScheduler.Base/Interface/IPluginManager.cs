/*
 * Declares loading plugins by file pattern, which defaults to *.dll, with optional auto-update.
 */
namespace WorkScheduler.Base.Interface
{
    public interface IPluginManager
    {
        void LoadPlugins(string searchExt = "*.dll", bool autoUpdate = false);
    }
}
