namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// A task of a cost unit; changing it marks it as changed for the next save.
    /// </summary>
    public class Task : NotifyableObject
    {
        private string description_;
        private bool inactive_;
        private Guid guid_;
        private Guid childGuid_;
        private long remainingEffort_;
        private bool isChanged_;

        public Task()
        {
        }

        public Task(string description)
        {
            description_ = description;
        }

        public Task(int key, string description)
        {
            Key = key;
            description_ = description;
        }

        public int Key { get; }

        public string Description { get => description_; set => SetField(ref description_, value); }

        /// <summary>
        /// The description that carries the task's activity text.
        /// </summary>
        public string TaskDescription => Description;

        public bool Inactive { get => inactive_; set => SetField(ref inactive_, value); }

        public Guid Guid { get => guid_; set => SetField(ref guid_, value); }

        /// <summary>
        /// The Guid of the task's cost type.
        /// </summary>
        public Guid ChildGuid { get => childGuid_; set => SetField(ref childGuid_, value); }

        public long RemainingEffort { get => remainingEffort_; set => SetField(ref remainingEffort_, value); }

        public bool IsChanged { get => isChanged_; set => SetField(ref isChanged_, value); }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != nameof(IsChanged))
                IsChanged = true;
        }

        public override string ToString() => Description;
    }
}
