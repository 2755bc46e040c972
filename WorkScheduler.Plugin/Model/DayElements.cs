using System;
using System.Collections.ObjectModel;

namespace WorkScheduler.Plugin.Model
{
    /// <summary>
    /// Day entries keyed by calendar date. Adding a second entry for the same date throws
    /// ArgumentException.
    /// </summary>
    public class DayElements : KeyedCollection<DateTime, DayElement>
    {
        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override DateTime GetKeyForItem(DayElement item)
        {
            // Times of day are stripped, so 09:00 and 17:00 on the same date map to one key.
            return item.Day.Date;
        }
    }
}
