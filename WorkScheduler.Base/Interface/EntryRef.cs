namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// A stored time entry; Type is the number of its TimeItemTypes value.
    /// </summary>
    public class EntryRef
    {
        public int Idx { get; set; }
        public DateTimeOffset From { get; set; }
        public DateTimeOffset Till { get; set; }
        public int Type { get; set; }
        public int CostUnit { get; set; }
        public int Task { get; set; }
        public string Caption { get; set; }
        public Guid Guid { get; set; }
        public bool HomeOffice { get; set; }
    }
}
