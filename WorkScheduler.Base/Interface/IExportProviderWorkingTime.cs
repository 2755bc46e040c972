namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// An export that needs the daily working hours.
    /// </summary>
    public interface IExportProviderWorkingTime
    {
        void SetWorkingTimes(IDictionary<DayOfWeek, double> workingTimes);
    }
}
