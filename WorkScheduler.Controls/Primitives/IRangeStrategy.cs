namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// Marks a way of laying out ranges of T.
    /// </summary>
    internal interface IRangeStrategy<T> where T : IRangeValue
    {
    }
}
