namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// A cost unit (project) with its tasks; changing it marks it as changed for the next save.
    /// </summary>
    public class CostUnit : NotifyableObject
    {
        public const int c_ZeroTask = 0;
        public const string c_ZeroTaskDescription = "<None>";

        private string description_;
        private string projectnumber_;
        private Guid guid_;
        private bool inactive_;
        private bool isChanged_;

        public CostUnit()
        {
            Tasks.CollectionChanged += Tasks_CollectionChanged;
        }

        public CostUnit(string description) : this()
        {
            description_ = description;
        }

        public CostUnit(int key, string description = "", string projectnumber = "") : this()
        {
            Key = key;
            description_ = description;
            projectnumber_ = projectnumber;
        }

        public int Key { get; }

        public string Description { get => description_; set => SetField(ref description_, value); }

        public string Projectnumber { get => projectnumber_; set => SetField(ref projectnumber_, value); }

        public Guid Guid { get => guid_; set => SetField(ref guid_, value); }

        public bool Inactive { get => inactive_; set => SetField(ref inactive_, value); }

        public bool IsChanged { get => isChanged_; set => SetField(ref isChanged_, value); }

        public TaskBindingList Tasks { get; } = new();

        /// <summary>
        /// Adds the task 0 that every cost unit has; returns true when it was missing.
        /// </summary>
        public bool AddZeroTasks()
        {
            if (Tasks.Contains(c_ZeroTask))
                return false;

            Tasks.Add(new Task(c_ZeroTask, c_ZeroTaskDescription));
            IsChanged = true;
            return true;
        }

        /// <summary>
        /// A changed, added or removed task changes its cost unit too, so that the unit is saved.
        /// </summary>
        private void Tasks_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (Task task in e.NewItems ?? Array.Empty<Task>())
                task.PropertyChanged += (s, a) => { if (a.PropertyName == nameof(Task.IsChanged) && ((Task)s).IsChanged) IsChanged = true; };
            IsChanged = true;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName != nameof(IsChanged))
                IsChanged = true;
        }

        public override string ToString() => Description;
    }
}
