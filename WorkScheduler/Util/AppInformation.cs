using System.IO;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Util
{
    /// <summary>
    /// The program file, and the user's data and log folders (in the application data folder).
    /// </summary>
    internal class AppInformation : IAppInformation
    {
        public AppInformation()
        {
            ExecutedLocation = new FileInfo(Environment.ProcessPath ?? typeof(AppInformation).Assembly.Location);
            DataLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "WorkScheduler");
            LogLocation = Path.Combine(DataLocation, "Log");
            Directory.CreateDirectory(DataLocation);
            Directory.CreateDirectory(LogLocation);
        }

        public string DataLocation { get; }

        public string LogLocation { get; }

        public FileInfo ExecutedLocation { get; }
    }
}
