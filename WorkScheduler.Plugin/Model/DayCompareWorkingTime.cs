using System;
using WorkScheduler.Base.Model;
using WorkScheduler.Plugin.Common;

namespace WorkScheduler.Plugin.Model
{
    /// <summary>
    /// Pairs one day's local working time, the one about to be exported, with the time already
    /// exported, and exposes the gap between their durations. Bindings are notified through
    /// SetField.
    /// </summary>
    public class DayCompareWorkingTime : NotifyableObject
    {
        private TimeSpan? exportingFrom_;

        private TimeSpan? exportingTill_;

        private string exportingComment_;

        private TimeSpan? exportedFrom_;

        private TimeSpan? exportedTill_;

        private string exportedComment_;

        private TimeSpan difference_;

        /// <summary>
        /// Initializes a new instance of the <see cref="DayCompareWorkingTime"/> class.
        /// </summary>
        /// <param name="exportingFrom">The exporting from.</param>
        /// <param name="exportingTill">The exporting till.</param>
        /// <param name="exportingComment">The exporting comment.</param>
        /// <param name="exportedFrom">The exported from.</param>
        /// <param name="exportedTill">The exported till.</param>
        /// <param name="exportedComment">The exported comment.</param>
        public DayCompareWorkingTime(TimeSpan? exportingFrom, TimeSpan? exportingTill, string exportingComment,
            DateTime? exportedFrom, DateTime? exportedTill, string exportedComment)
        {
            exportingFrom_ = exportingFrom;
            exportingTill_ = exportingTill;
            exportingComment_ = exportingComment;

            // Goes through SetExported so the exported fields are reduced to time of day and
            // Difference is computed at construction.
            SetExported(exportedFrom, exportedTill, exportedComment);
        }

        /// <summary>
        /// Gets the exporting from.
        /// </summary>
        /// <value>
        /// The exporting from.
        /// </value>
        public TimeSpan? ExportingFrom
        {
            get { return exportingFrom_; }
            private set { SetField(ref exportingFrom_, value, nameof(ExportingFrom)); }
        }

        /// <summary>
        /// Gets the exporting till.
        /// </summary>
        /// <value>
        /// The exporting till.
        /// </value>
        public TimeSpan? ExportingTill
        {
            get { return exportingTill_; }
            private set { SetField(ref exportingTill_, value, nameof(ExportingTill)); }
        }

        /// <summary>
        /// Gets the exporting comment.
        /// </summary>
        /// <value>
        /// The exporting comment.
        /// </value>
        public string ExportingComment
        {
            get { return exportingComment_; }
            private set { SetField(ref exportingComment_, value, nameof(ExportingComment)); }
        }

        /// <summary>
        /// Sets the exported.
        /// </summary>
        /// <param name="exportedFrom">The exported from.</param>
        /// <param name="exportedTill">The exported till.</param>
        /// <param name="exportedComment">The exported comment.</param>
        public void SetExported(DateTime? exportedFrom, DateTime? exportedTill, string exportedComment)
        {
            // Only the time of day is kept, so the calendar date of the exported values plays no
            // part in the comparison.
            ExportedFrom = exportedFrom?.TimeOfDay;
            ExportedTill = exportedTill?.TimeOfDay;
            ExportedComment = exportedComment;

            SetDifference();
        }

        /// <summary>
        /// Gets the exported from.
        /// </summary>
        /// <value>
        /// The exported from.
        /// </value>
        public TimeSpan? ExportedFrom
        {
            get { return exportedFrom_; }
            private set { SetField(ref exportedFrom_, value, nameof(ExportedFrom)); }
        }

        /// <summary>
        /// Gets the exported till.
        /// </summary>
        /// <value>
        /// The exported till.
        /// </value>
        public TimeSpan? ExportedTill
        {
            get { return exportedTill_; }
            private set { SetField(ref exportedTill_, value, nameof(ExportedTill)); }
        }

        /// <summary>
        /// Gets the exported comment.
        /// </summary>
        /// <value>
        /// The exported comment.
        /// </value>
        public string ExportedComment
        {
            get { return exportedComment_; }
            // This setter is public but does not recalculate Difference, which depends only on the
            // times.
            set { SetField(ref exportedComment_, value, nameof(ExportedComment)); }
        }

        private void SetDifference()
        {
            // Subtraction binds tighter than ??, so a side with either end missing counts as zero.
            // Example: exporting 08:00–16:30 is 8:30 and exported 08:00–16:00 is 8:00, giving
            // 0:30. With nothing exported yet, Difference equals the full exporting duration.
            Difference = (ExportingTill - ExportingFrom ?? TimeSpan.Zero) -
                         (ExportedTill - ExportedFrom ?? TimeSpan.Zero);
        }

        /// <summary>
        /// Gets the difference.
        /// </summary>
        /// <value>
        /// The difference.
        /// </value>
        public TimeSpan Difference
        {
            get { return difference_; }
            private set { SetField(ref difference_, value, nameof(Difference)); }
        }
    }
}
