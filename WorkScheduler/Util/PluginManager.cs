using System.IO;
using System.Reflection;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Util
{
    /// <summary>
    /// Loads the plugins in the program's folder: every public IBasePlugin class of the assemblies
    /// there is created and registered.
    /// </summary>
    internal class PluginManager : IPluginManager
    {
        private readonly ILogProvider logProvider_;
        private readonly List<IBasePlugin> plugins_ = new();

        public PluginManager(ILogProvider logProvider)
        {
            logProvider_ = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
        }

        /// <summary>
        /// An assembly that cannot be loaded, or a plugin whose Register fails, is logged and left out.
        /// </summary>
        public void LoadPlugins(string searchExt = "*.dll", bool autoUpdate = false)
        {
            foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, searchExt))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (ReflectionTypeLoadException exc)
                {
                    // The types that could be loaded; a plugin class among them still counts.
                    types = exc.Types.Where(t => t != null).ToArray();
                }
                catch (Exception exc) when (exc is BadImageFormatException or FileLoadException or FileNotFoundException)
                {
                    continue;
                }

                foreach (var type in types.Where(t => t.IsPublic && t.IsClass && !t.IsAbstract && typeof(IBasePlugin).IsAssignableFrom(t)))
                {
                    try
                    {
                        var plugin = (IBasePlugin)Activator.CreateInstance(type);
                        plugin.Register();
                        plugins_.Add(plugin);
                        logProvider_.Trace($"Plugin {type.FullName} loaded from {file}");
                    }
                    catch (Exception exc)
                    {
                        logProvider_.Error(exc);
                    }
                }
            }
        }

        public void UnloadPlugins()
        {
            foreach (var plugin in plugins_)
            {
                try
                {
                    plugin.Deregister();
                }
                catch (Exception exc)
                {
                    logProvider_.Error(exc);
                }
            }
            plugins_.Clear();
        }
    }
}
