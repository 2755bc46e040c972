/*
 * Orders DateTime values chronologically and wraps that order in a shared comparer for
 * DateTime-to-TimeItem pairs.
 */
using System;
using System.Collections.Generic;
using WorkScheduler.Base.Util;
using WorkScheduler.Model;

namespace WorkScheduler.Util
{
    class TimeItemComparer : IComparer<DateTime>
    {
        #region IComparer<DateTime> Members

        /// <summary>
        /// Earlier times sort first.
        /// </summary>
        public int Compare(DateTime x, DateTime y) => DateTime.Compare(x, y);

        #endregion IComparer<DateTime> Members


        public static IComparer<KeyValuePair<DateTime, TimeItem>> Singleton = new KeyValuePairKeyComparer<DateTime, TimeItem>(new TimeItemComparer());
    }
}
