namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// A synchronisation export that offers further information lines about the remote account.
    /// </summary>
    public interface IExportSynchronizationProviderExtraInformation
    {
        IEnumerable<string> ReadInformation();
    }
}
