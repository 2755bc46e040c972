/*
 * Exposes an IExportSynchronizationProvider as an IExportProjectProvider by forwarding each
 * member, including the IPlugin plugin name, straight to the wrapped provider with no extra logic.
 * The members are explicit interface implementations, so callers reach them only through an
 * interface reference.
 */
using System;
using System.Collections.Generic;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Interface;
  
namespace WorkScheduler.Base.Common.Auxiliary;

public class ExportProjectProxy : IExportProjectProvider
{
    private readonly IExportSynchronizationProvider _syncProvider;

    public ExportProjectProxy(IExportSynchronizationProvider syncProvider)
    {
        // Rejecting null here means no forwarded call can later fail because the wrapped provider
        // is missing.
        _syncProvider = syncProvider ?? throw new ArgumentNullException(nameof(syncProvider));
    }

    string IPlugin.PluginName => _syncProvider.PluginName;

    bool IExportProjectProvider.Connect()
    {
        return _syncProvider.Connect();
    }

    void IExportProjectProvider.Disconnect()
    {
        _syncProvider.Disconnect();
    }

    bool IExportProjectProvider.IsConnected()
    {
	    return _syncProvider.IsConnected();
    }

    IEnumerable<CostType> IExportProjectProvider.ReadCostTypes()
    {
        return _syncProvider.ReadCostTypes();
    }

    IEnumerable<CostUnit> IExportProjectProvider.ReadProjectNumbers()
    {
        return _syncProvider.ReadProjectNumbers();
    }

    /// <summary>
    /// Passes selectedDate unchanged to the matching overload of the wrapped provider.
    /// </summary>
    IEnumerable<CostUnit> IExportProjectProvider.ReadProjectNumbers(DateTime selectedDate)
    {
        return _syncProvider.ReadProjectNumbers(selectedDate);
    }

    IEnumerable<Task> IExportProjectProvider.ReadTasksForCostUnit(int projectKey)
    {
        return _syncProvider.ReadTasksForCostUnit(projectKey);
    }
}
