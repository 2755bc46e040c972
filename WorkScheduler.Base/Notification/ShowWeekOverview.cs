/*
 * A diagnose notification whose filename must be given.
 */
using System;

namespace WorkScheduler.Base.Notification
{
    public class ShowWeekOverview : ShowDiagnose
    {
        public ShowWeekOverview(string filename) : base(filename)
        {
            // Whitespace-only names are rejected as well as null or empty, which the base class
            // accepts.
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentNullException(nameof(filename));
            }
        }
    }
}
