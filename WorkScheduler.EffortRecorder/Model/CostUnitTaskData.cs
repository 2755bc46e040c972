/*
 * Holds a recorded duration and comment text, which start at zero and an empty string.
 */
namespace WorkScheduler.EffortRecorder.Model
{
    public class CostUnitTaskData
    {
        public CostUnitTaskData()
        {
            this.Duration = 0;
            this.Comments = string.Empty;
        }

        public double Duration { get; set; }
        public string Comments { get; set; }
    }
}
