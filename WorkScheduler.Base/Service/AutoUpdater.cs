using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// Looks every hour in the folder "update" beside the program for an installer of a newer
    /// version, named "WorkScheduler-{version}[-{type}].msi" or ".exe"; a text file of the same
    /// name describes it.
    /// </summary>
    public class AutoUpdater : IDisposable
    {
        public class VersionInfo
        {
            public Version Version { get; init; }
            public string VersionType { get; init; }
            public string Description { get; init; }
            public string FilePath { get; init; }
        }

        private static readonly Regex installerName_ = new(@"^WorkScheduler-(?<version>\d+(\.\d+){1,3})(-(?<type>[^.]+))?\.(msi|exe)$", RegexOptions.IgnoreCase);

        private readonly string updateFolder_;
        private readonly Version currentVersion_;
        private readonly Timer timer_;
        private Version rejectedVersion_;

        public AutoUpdater(IAppInformation appInformation)
        {
            updateFolder_ = Path.Combine(appInformation.ExecutedLocation.DirectoryName ?? string.Empty, "update");
            currentVersion_ = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
            timer_ = new Timer(_ => CheckForNewVersion(), null, TimeSpan.FromMinutes(1), TimeSpan.FromHours(1));
        }

        /// <summary>
        /// The newest installer found that is newer than the program, or null.
        /// </summary>
        public VersionInfo NewVersion { get; private set; }

        public event EventHandler NewVersionChanged;

        /// <summary>
        /// Forgets the offered version; it is not offered again, only a newer one.
        /// </summary>
        public void resetVersion()
        {
            rejectedVersion_ = NewVersion?.Version;
            SetNewVersion(null);
        }

        public void CheckForNewVersion()
        {
            if (!Directory.Exists(updateFolder_)) return;

            var newest = Directory.EnumerateFiles(updateFolder_)
                .Select(file => (file, match: installerName_.Match(Path.GetFileName(file))))
                .Where(x => x.match.Success)
                .Select(x => new VersionInfo
                {
                    Version = Version.Parse(x.match.Groups["version"].Value),
                    VersionType = x.match.Groups["type"].Success ? x.match.Groups["type"].Value : string.Empty,
                    FilePath = x.file,
                    Description = File.Exists(Path.ChangeExtension(x.file, ".txt")) ? File.ReadAllText(Path.ChangeExtension(x.file, ".txt")) : string.Empty,
                })
                .Where(x => x.Version > currentVersion_ && (rejectedVersion_ == null || x.Version > rejectedVersion_))
                .OrderByDescending(x => x.Version)
                .FirstOrDefault();

            if (newest?.Version != NewVersion?.Version)
                SetNewVersion(newest);
        }

        private void SetNewVersion(VersionInfo version)
        {
            NewVersion = version;
            NewVersionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            timer_.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
