/*
 * Pairs the working period about to be exported, held as time-of-day spans, with the period
 * already exported, and keeps the difference in their lengths. The exporting values are fixed at
 * construction. The exported values come through SetExported, both from the constructor and from
 * later calls, and each call recomputes Difference.
 */
using System;
using WorkScheduler.Base.Model;

namespace WorkScheduler.EffortRecorder.Model
{
    public class DayCompareWorkingTime : NotifyableObject
    {
        public DayCompareWorkingTime(TimeSpan? exportingFrom, TimeSpan? exportingTill, string exportingComment, DateTime? exportedFrom, DateTime? exportedTill, string exportedComment)
        {
            // Assigns the backing fields directly, so construction raises no change notifications
            // for the exporting values.
            exportingFrom_ = exportingFrom;
            exportingTill_ = exportingTill;
            exportingComment_ = exportingComment;

            SetExported(exportedFrom, exportedTill, exportedComment);
        }

        private TimeSpan? exportingFrom_;
        public TimeSpan? ExportingFrom
        {
            get => exportingFrom_;
            private set => SetField(ref exportingFrom_, value, nameof(ExportingFrom));
        }

        private TimeSpan? exportingTill_;
        public TimeSpan? ExportingTill
        {
            get => exportingTill_;
            private set => SetField(ref exportingTill_, value, nameof(ExportingTill));
        }

        private string exportingComment_;
        public string ExportingComment
        {
            get => exportingComment_;
            private set => SetField(ref exportingComment_, value, nameof(ExportingComment));
        }

        public void SetExported(DateTime? exportedFrom, DateTime? exportedTill, string exportedComment)
        {
            // Only TimeOfDay is kept, so the date part is dropped; an exported period from 22:00
            // to 02:00 the next day gets a length of -20:00.
            ExportedFrom = exportedFrom?.TimeOfDay;
            ExportedTill = exportedTill?.TimeOfDay;
            ExportedComment = exportedComment;

            SetDifference();
        }

        private TimeSpan? exportedFrom_;
        public TimeSpan? ExportedFrom
        {
            get => exportedFrom_;
            private set => SetField(ref exportedFrom_, value, nameof(ExportedFrom));
        }

        private TimeSpan? exportedTill_;
        public TimeSpan? ExportedTill
        {
            get => exportedTill_;
            private set => SetField(ref exportedTill_, value, nameof(ExportedTill));
        }

        private string exportedComment_;
        public string ExportedComment
        {
            get => exportedComment_;
            set => SetField(ref exportedComment_, value, nameof(ExportedComment));
        }

        private void SetDifference()
        {
            // A missing start or end gives a length of zero, because the lifted subtraction yields
            // null. Example: exporting 08:00 to 16:30 is 8:30, exported 08:00 to 16:00 is 8:00, so
            // Difference is +0:30.
            TimeSpan exportingItem = ExportingTill - ExportingFrom ?? TimeSpan.Zero;
            TimeSpan exportedItem = ExportedTill - ExportedFrom ?? TimeSpan.Zero;

            Difference = exportingItem - exportedItem;
        }

        private TimeSpan difference_;
        public TimeSpan Difference
        {
            get => difference_;
            private set => SetField(ref difference_, value, nameof(Difference));
        }
    }
}
