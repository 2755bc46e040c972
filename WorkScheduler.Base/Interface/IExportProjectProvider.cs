/*
 * Plugin contract with connect, disconnect and status calls, plus reads of cost units (optionally
 * for a date), tasks by integer project key, and cost types.
 */
using System.Collections.Generic;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Interface
{
    public interface IExportProjectProvider : IPlugin
    {
        bool Connect();

        void Disconnect();

        bool IsConnected();

        IEnumerable<CostUnit> ReadProjectNumbers();

        IEnumerable<CostUnit> ReadProjectNumbers(System.DateTime selectedDate);

        IEnumerable<Task> ReadTasksForCostUnit(int projectKey);

        IEnumerable<CostType> ReadCostTypes();
    }
}
