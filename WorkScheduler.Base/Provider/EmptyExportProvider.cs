/*
 * Implements the export synchronization provider contract with no working backend. Connect and
 * IsConnected always return false, and Cancel and Disconnect do nothing. Every read or export
 * method throws NotImplementedException; ExportMonth does so only after raising one progress
 * event.
 */
using System.Collections;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Provider;

public sealed class EmptyExportProvider : IExportSynchronizationProvider
{
    public string PluginName => "EmptyExportProvider";

    /// <summary>
    /// The null-conditional invoke makes raising progress a no-op when nobody has subscribed; this
    /// provider is passed as sender.
    /// </summary>
    private void RaiseProgressChanged(int exportedDay, string statusMsg)
    {
        ProgressChanged?.Invoke(this, new ExportProgressEventArgs(exportedDay, statusMsg));
    }

    #region IExportProjectProvider

    public event EventHandler<ExportProgressEventArgs>? ProgressChanged;

    public IEnumerable<CostType> ReadCostTypes()
    {
        throw new NotImplementedException();
    }

    public IEnumerable<CostUnit> ReadProjectNumbers()
    {
        throw new NotImplementedException();
    }

    public IEnumerable<CostUnit> ReadProjectNumbers(DateTime selectedDate)
    {
        throw new NotImplementedException();
    }

    public IEnumerable<Model.Task> ReadTasksForCostUnit(int projectKey)
    {
        throw new NotImplementedException();
    }

    public void Cancel()
    {
    }
    /// <summary>
    /// Reports failure without attempting any connection.
    /// </summary>
    public bool Connect()
    {
        return false;
    }

    public void Disconnect()
    {
    }

    public void ExportDate(int day, int month, int year, IList elems)
    {
        throw new NotImplementedException();
    }

    public void ExportMonth(int month, int year, IList elems)
    {
        // Subscribers receive day 1 with a fixed status text before the exception propagates, so a
        // listener sees progress for an export that then fails.
        RaiseProgressChanged(1, "Export: ...");

        throw new NotImplementedException();
    }

    public bool IsConnected()
    {
        return false;
    }
    #endregion
}
