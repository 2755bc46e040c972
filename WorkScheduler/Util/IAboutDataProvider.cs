namespace WorkScheduler.Util
{
    /// <summary>
    /// What the About dialog shows of the program.
    /// </summary>
    public interface IAboutDataProvider
    {
        string Product { get; }
        string Version { get; }
        string Description { get; }
        string Company { get; }
        string Copyright { get; }
    }
}
