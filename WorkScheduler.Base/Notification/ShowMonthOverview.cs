using System;

namespace WorkScheduler.Base.Notification
{
    public class ShowMonthOverview : ShowDiagnose
    {
        public ShowMonthOverview(string filename) : base(filename)
        {
            // Like the week overview, a month overview needs a name that is not blank.
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new ArgumentNullException(nameof(filename));
            }
        }
    }
}
