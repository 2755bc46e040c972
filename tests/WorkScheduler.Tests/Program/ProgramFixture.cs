using System.IO;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Service;
using WorkScheduler.Util;

namespace WorkScheduler.Tests.Program
{
    /// <summary>
    /// Starts the program's services once, as Startup does (without the dialogs), with the user's
    /// data in a temporary folder.
    /// </summary>
    public static class ProgramFixture
    {
        private static readonly Lazy<string> dataFolder_ = new(() =>
        {
            var home = Path.Combine(Path.GetTempPath(), "ws-program-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            // The dialogs (IShowWindow) are WPF and stay out: plugins that need them are left out.
            Factory.InitializeFactory(() => SimpleIoc.Default.Register<WorkingTimeProvider>());
            Configuration = SimpleIoc.Default.GetInstance<IApplicationConfiguration>();
            return home;
        });

        public static string DataFolder => dataFolder_.Value;

        /// <summary>
        /// The program's configuration (other tests register their own in SimpleIoc later).
        /// </summary>
        public static IApplicationConfiguration Configuration { get; private set; }
    }
}
