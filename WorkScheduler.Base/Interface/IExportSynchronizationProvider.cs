using System.Collections;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// An export that keeps a remote system in step, day by day, and reads its project numbers,
    /// tasks and cost types.
    /// </summary>
    public interface IExportSynchronizationProvider : IExportProvider
    {
        void ExportDate(int day, int month, int year, IList elems);
        IEnumerable<CostUnit> ReadProjectNumbers();
        IEnumerable<CostUnit> ReadProjectNumbers(DateTime selectedDate);
        IEnumerable<Model.Task> ReadTasksForCostUnit(int projectNumber);
        IEnumerable<CostType> ReadCostTypes();
    }
}
