namespace WorkScheduler.Controls
{
    /// <summary>
    /// The days the scheduler shows around the selected date.
    /// </summary>
    public enum SchedulerViewMode
    {
        Day,
        WorkWeek,
        Week,
        Month
    }
}
