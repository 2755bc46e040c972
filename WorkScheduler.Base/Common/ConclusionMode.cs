namespace WorkScheduler.Base.Common
{
    /// <summary>
    ///     Specifies how you reviw your work.
    /// </summary>
    public enum ConclusionMode
    {
        /// <summary>
        ///     No review
        /// </summary>
        None,

        /// <summary>
        ///     Weekly review.
        /// </summary>
        Weekly,

        /// <summary>
        ///     Monthly review
        /// </summary>
        Monthly
    }
}
