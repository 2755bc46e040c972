/*
 * Records where an export error belongs and reads it back. EnrichException writes the date, cost
 * unit, task and three Guids into the exception's Data dictionary under fixed keys and returns the
 * same exception, so it can be thrown in one expression. ExtractException then walks the exception
 * tree and yields one info, carrying the exception's message, for each exception that has a string
 * date. The Guid entries are written but never read here.
 */
namespace WorkScheduler.Base.Common.Auxiliary
{
    /// <summary>
    /// Marks an export error with the day, cost unit and task it belongs to, so that the caller
    /// can show it at the items.
    /// </summary>
    public static class ExportExceptionExtension
    {
        private const string c_Date = "ExportException.Date";
        private const string c_CostUnit = "ExportException.CostUnit";
        private const string c_Task = "ExportException.Task";
        private const string c_CostUnitId = "ExportException.CostUnitId";
        private const string c_TaskId = "ExportException.TaskId";
        private const string c_CostTypeId = "ExportException.CostTypeId";

        public class ExportExceptionInfo
        {
            public string Date { get; init; }
            public int CostUnit { get; init; }
            public int Task { get; init; }
            public string Error { get; init; }
        }

        public static Exception EnrichException(this Exception exc, string date, int costUnit, int task, Guid costUnitId = default, Guid taskId = default, Guid costTypeId = default)
        {
            exc.Data[c_Date] = date;
            exc.Data[c_CostUnit] = costUnit;
            exc.Data[c_Task] = task;
            exc.Data[c_CostUnitId] = costUnitId;
            exc.Data[c_TaskId] = taskId;
            exc.Data[c_CostTypeId] = costTypeId;
            return exc;
        }

        /// <summary>
        /// The marked errors in the exception and its inner exceptions.
        /// </summary>
        public static IEnumerable<ExportExceptionInfo> ExtractException(Exception exc)
        {
            if (exc == null) yield break;

            // A string under the date key is the mark. The int casts assume EnrichException also
            // set cost unit and task.
            if (exc.Data[c_Date] is string date)
                yield return new ExportExceptionInfo { Date = date, CostUnit = (int)exc.Data[c_CostUnit], Task = (int)exc.Data[c_Task], Error = exc.Message };

            // An AggregateException recurses into all of its inner exceptions. Any other exception
            // recurses only into its InnerException, and a null one ends the walk. For example, an
            // aggregate holding two marked exceptions yields two infos.
            var inner = exc is AggregateException aggregate ? aggregate.InnerExceptions : new[] { exc.InnerException }.Where(x => x != null);
            foreach (var info in inner.SelectMany(ExtractException))
                yield return info;
        }
    }
}
