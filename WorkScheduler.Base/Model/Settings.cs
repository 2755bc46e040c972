/*
 * Lists the program's options, whose member text becomes the key that ApplicationConfiguration's
 * Settings overloads store and look up through ToString.
 */
namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// The names of the program's own options.
    /// </summary>
    public enum Settings
    {
        /// <summary>
        /// Renaming or misspelling a member changes its key, so a value saved under the old name is
        /// no longer read through it: GetOptionAsString then gives the default or null, and
        /// GetOptionAsInt gives 0.
        /// </summary>
        DataProvider,
        LogLevel,
        ExportType,
        ExportSynchronizationType,
        CostUnit,
        CostType,
        Favourite,
        CostUnitGeneral,
        CostUnitDefault,
        CostUnitHoliday,
        CostUnitIll,
        CostUnitCompensatoryTimeOff,
        CompensatoryTimeOffComment,
        ChildSickComment,
        GranularityTimeItem,
        SynchronizationActivated,
        SynchronizationLastDayActivated,
        SchedulerWeekday,
        AutoScrollView,
        DeactivateAutoTimeset,
        MaxHourForSwitchingNewDay,
        StartStopTimeoffset,
        StatusMessageExceedingRelateEntirePeriod,
        StatusMessageExceedingMonthlyWorkingTime,
        StatusMessageExceedingWeeklyWorkingTime,
        StatusMessageExceedingDailyWorkingTime,
        StatusMessageExceedingLegalWorkingTime,
        CompensatoryTimeOfAsHolidayForWorkingTimes,
        UseCommentForGrouping,
        ProjectOverviewProjectFilter,
        FullHomeofficeDayQuota,
    }
}
