using System.IO;

namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// Where the program runs from and where it keeps its data and logs.
    /// </summary>
    public interface IAppInformation
    {
        string DataLocation { get; }
        string LogLocation { get; }
        FileInfo ExecutedLocation { get; }
    }
}
