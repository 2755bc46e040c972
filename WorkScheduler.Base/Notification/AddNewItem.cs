using System;

namespace WorkScheduler.Base.Notification
{
    /// <summary>
    /// Defines a notification request to add a new time item to a timesheet
    /// </summary>
    public class AddNewItem
    {
        public AddNewItem(object timeItem)
        {
            // A null item fails here, so TimeItem is never null after construction.
            TimeItem = timeItem ?? throw new ArgumentNullException(nameof(TimeItem));
        }

        /// <summary>
        /// Gets new time item
        /// </summary>
        public object TimeItem { get; private set; }
    }
}
