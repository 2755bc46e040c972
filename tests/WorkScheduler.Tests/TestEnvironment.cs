/*
 * Each instance makes a uniquely named folder under the system temp path, logs into test.log there
 * and deletes the folder with all its content on Dispose.
 */
using System.IO;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Provider;

namespace WorkScheduler.Tests
{
    /// <summary>
    /// A temporary data folder as the program's IAppInformation, with a log file in it.
    /// </summary>
    public sealed class TestEnvironment : IAppInformation, IDisposable
    {
        public TestEnvironment()
        {
            // The "N" format gives 32 hex digits without hyphens.
            DataLocation = Path.Combine(Path.GetTempPath(), "ws-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataLocation);
            Log = new FileLogProvider(Path.Combine(DataLocation, "test.log"));
            ExecutedLocation = new FileInfo(Path.Combine(DataLocation, "WorkScheduler.exe"));
        }

        public string DataLocation { get; }
        public string LogLocation => DataLocation;
        public FileInfo ExecutedLocation { get; init; }
        public ILogProvider Log { get; }

        public string PathOf(string file) => Path.Combine(DataLocation, file);

        public void Dispose()
        {
            // An IOException is ignored so that a folder still in use doesn't fail the test; the
            // folder is then left behind.
            try { Directory.Delete(DataLocation, true); } catch (IOException) { }
        }
    }
}
