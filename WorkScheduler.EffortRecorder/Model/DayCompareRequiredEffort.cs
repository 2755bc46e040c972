using WorkScheduler.Base.Model;

namespace WorkScheduler.EffortRecorder.Model
{
    /// <summary>
    /// Holds the captions of a cost unit and task together with the minutes required for them.
    /// </summary>
    public class DayCompareRequiredEffort : NotifyableObject
    {
        private string costUnitCaption_ = string.Empty;
        public string CostUnitCaption
        {
            get => costUnitCaption_;
            set => SetField(ref costUnitCaption_, value, nameof(CostUnitCaption));
        }

        private string taskCaption_ = string.Empty;
        public string TaskCaption
        {
            get => taskCaption_;
            set => SetField(ref taskCaption_, value, nameof(TaskCaption));
        }

        private double required_;
        public double Required
        {
            get => required_;
            set => SetField(ref required_, value, nameof(Required));
        }
    }
}
