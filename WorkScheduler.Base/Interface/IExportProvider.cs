using System.Collections;
using WorkScheduler.Base.Common;

namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// Exports the time items (IExportItem) of a month to a target.
    /// </summary>
    public interface IExportProvider : IPlugin
    {
        event EventHandler<ExportProgressEventArgs> ProgressChanged;

        bool Connect();
        void Disconnect();
        bool IsConnected();
        void Cancel();
        void ExportMonth(int month, int year, IList elems);
    }
}
