namespace WorkScheduler.Base.Common
{
    /// <summary>
    /// Progress of an export: the day just exported and a status text.
    /// </summary>
    public class ExportProgressEventArgs : EventArgs
    {
        public ExportProgressEventArgs(int exportedDay, string statusMsg)
        {
            ExportedDay = exportedDay;
            StatusMsg = statusMsg;
        }

        public int ExportedDay { get; }

        public string StatusMsg { get; }
    }
}
