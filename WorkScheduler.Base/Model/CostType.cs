namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// A cost type, which a task refers to by its Guid (Task.ChildGuid).
    /// </summary>
    public class CostType
    {
        public CostType(Guid guid, string description)
        {
            Guid = guid;
            Description = description;
        }

        public Guid Guid { get; }

        public string Description { get; }

        public override string ToString() => Description;
    }
}
