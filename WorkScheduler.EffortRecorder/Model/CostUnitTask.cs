/*
 * Identifies a cost unit and task pair by two integers and carries display captions. It gives the
 * pair an ordering by number, plus value equality that also takes Caption into account.
 */
using System;

namespace WorkScheduler.EffortRecorder.Model
{
    public class CostUnitTask : IComparable<CostUnitTask>
    {
        private string caption_ = string.Empty;

        public string CostUnitCaption { get; set; } = string.Empty;
        public string TaskCaption { get; set; } = string.Empty;

        public CostUnitTask(int costUnit, int task)
        {
            this.CostUnit = costUnit;
            this.Task = task;
        }

        /// <summary>
        /// Gets or sets the cost unit.
        /// </summary>
        /// <value>The cost unit.</value>
        public int CostUnit { get; set; }

        /// <summary>
        /// Gets or sets the task.
        /// </summary>
        /// <value>The task.</value>
        public int Task { get; set; }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        /// <value>The caption.</value>
        public string Caption
        {
            get { return caption_; }
            // Null is stored as an empty string, so Caption is never null and GetHashCode and
            // ToString can use it directly.
            set { caption_ = value ?? string.Empty; }
        }

        /// <summary>
        /// Orders by CostUnit first, then Task, and ignores Caption, so a result of 0 does not mean
        /// Equals is true. Example: (3,7) sorts before (3,9) and after (2,99), and any instance
        /// sorts after null.
        /// </summary>
        public int CompareTo(CostUnitTask other)
        {
            if (other == null) return 1;
            if (this.CostUnit > other.CostUnit) return 1;
            if (this.CostUnit < other.CostUnit) return -1;
            if (this.Task > other.Task) return 1;
            if (this.Task < other.Task) return -1;
            return 0;
        }

        public override int GetHashCode()
        {
            // Combines the same three values that Equals checks; CostUnitCaption and TaskCaption
            // take part in neither.
            return CostUnit.GetHashCode() ^ Task.GetHashCode() ^ Caption.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as CostUnitTask;
            return (other != null) && (other.CostUnit == this.CostUnit) && (other.Task == this.Task) && (other.Caption == this.Caption);
        }

        public override string ToString() => $"{CostUnit}/{Task}/{Caption}";
    }
}
