using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// A remembered cost unit (by project number), task and caption. Two favourites are equal
    /// when cost unit and task are.
    /// </summary>
    public class Favourite : NotifyableObject
    {
        private string costUnit_;
        private int task_;
        private string caption_;

        public Favourite(string costUnit, int task, string caption)
        {
            SetNewValues(costUnit, task, caption);
        }

        public string CostUnit { get => costUnit_; private set => SetField(ref costUnit_, value); }

        public int Task { get => task_; private set => SetField(ref task_, value); }

        public string Caption { get => caption_; private set => SetField(ref caption_, value); }

        /// <summary>
        /// The key of the cost unit with this project number in the current cost-unit provider.
        /// </summary>
        public int CostUnitKey => SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>().Current?.FindOverProjectnumber(CostUnit)?.Key ?? 0;

        public void SetNewValues(string costUnit, int task, string caption)
        {
            CostUnit = costUnit;
            Task = task;
            Caption = caption;
        }

        public override bool Equals(object obj) => obj is Favourite other && other.CostUnit == CostUnit && other.Task == Task;

        public override int GetHashCode() => HashCode.Combine(CostUnit, Task);

        public override string ToString() => Caption;
    }
}
