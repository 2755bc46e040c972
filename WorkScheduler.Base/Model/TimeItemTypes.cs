namespace WorkScheduler.Base.Model
{
    /// <summary>
    ///     Shows the different types of a time item.
    ///     Do not use enum/enum from WorkScheduler.Export.Libra
    /// </summary>
    public enum TimeItemTypes
    {
        /// <summary>
        /// OfficialHoliday.
        /// </summary>
        OfficialHoliday = -1,

        /// <summary>
        ///     Break.
        /// </summary>
        Break = 0,

        /// <summary>
        /// Work.
        /// </summary>
        Work,

        /// <summary>
        /// Holiday.
        /// </summary>
        Holiday,

        /// <summary>
        /// Compensatory time off.
        /// </summary>
        CompensatoryTimeOff,

        /// <summary>
        /// Ill.
        /// </summary>
        Ill,

        /// <summary>
        /// Child sick
        /// </summary>
        ChildSick
    }
}
