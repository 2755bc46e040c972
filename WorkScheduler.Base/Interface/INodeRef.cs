namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// A month that holds entries.
    /// </summary>
    public class INodeRef
    {
        public int Year { get; set; }
        public int Month { get; set; }
    }
}
