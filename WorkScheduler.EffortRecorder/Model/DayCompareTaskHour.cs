/*
 * Holds one cost unit and task entry of a day comparison: its identifiers and captions, plus the
 * hours being exported and the hours already exported, each with a comment. Difference is
 * recomputed as Exporting minus Exported only when SetField returns true for either value, and it
 * raises its own change notification.
 */
using System;
using WorkScheduler.Base.Model;
using WorkScheduler.EffortRecorder.View;

namespace WorkScheduler.EffortRecorder.Model
{
    public class DayCompareTaskHour : NotifyableObject
    {
        public int CostUnitNo { get; set; }
        public Guid CostUnitId { get; set; }
        public string CostUnitNumber { get; set; } = string.Empty;
        public string CostUnitCaption { get; set; } = string.Empty;
        public Guid TaskId { get; set; }
        public Guid CostTypeId { get; set; }
        public string TaskCaption { get; set; } = string.Empty;
        public string Comment { get; set; }

        private double exporting_;
        public double Exporting
        {
            get => exporting_;
            set
            {
                if (SetField(ref exporting_, value, nameof(Exporting)) == true)
                {
                    SetDifference();
                }
            }
        }

        public string ExportingComment { get; set; }

        private double exported_;
        public double Exported
        {
            get => exported_;
            set
            {
                if (SetField(ref exported_, value, nameof(Exported)) == true)
                {
                    SetDifference();
                }
            }
        }

        private string exportedComment_ = string.Empty;
        public string ExportedComment
        {
            get => exportedComment_;
            set => SetField(ref exportedComment_, value, nameof(ExportedComment));
        }

        private void SetDifference()
        {
            // A positive value means more hours are being exported than were exported, e.g. 5.5 -
            // 4 gives 1.5. DayCompare treats any nonzero value as a mismatch.
            Difference = Exporting - Exported;
        }

        private double difference_;
        public double Difference
        {
            get => difference_;
            private set => SetField(ref difference_, value, nameof(Difference));
        }
    }
}
