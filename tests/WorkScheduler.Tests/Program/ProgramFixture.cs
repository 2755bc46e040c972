using System.IO;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Service;
using WorkScheduler.Util;

namespace WorkScheduler.Tests.Program
{
    /// <summary>
    /// Starts the program's services and plug-ins once, as Startup does, with the user's data in a
    /// temporary folder and the dialogs answered by the tests.
    /// </summary>
    public static class ProgramFixture
    {
        private static readonly Lazy<string> dataFolder_ = new(() =>
        {
            var home = Path.Combine(Path.GetTempPath(), "ws-program-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            // An old configuration, whose options the start moves into the current store.
            var data = Directory.CreateDirectory(Path.Combine(home, "WorkScheduler")).FullName;
            File.WriteAllText(Path.Combine(data, Path.GetFileName(Environment.ProcessPath) + ".config"),
                "<configuration><appSettings><add key=\"CostUnitGeneral\" value=\"42\" /></appSettings></configuration>");
            Factory.InitializeFactory(() =>
            {
                SimpleIoc.Default.Register<WorkingTimeProvider>();
                SimpleIoc.Default.Register<IShowWindow>(ShowWindow);
            });
            configuration_ = SimpleIoc.Default.GetInstance<IApplicationConfiguration>();
            return home;
        });

        public static string DataFolder => dataFolder_.Value;

        /// <summary>
        /// The dialogs, answered by the tests.
        /// </summary>
        public static FakeShowWindow ShowWindow { get; } = new();

        /// <summary>
        /// The program's configuration (other tests register their own in SimpleIoc later).
        /// </summary>
        public static IApplicationConfiguration Configuration
        {
            get
            {
                _ = DataFolder;
                return configuration_;
            }
        }

        private static IApplicationConfiguration configuration_;
    }
}
