/*
 * Holds four flags for exceeded monthly, weekly, daily and legal working time; plain
 * auto-properties, so setting them raises no change notification.
 */
using WorkScheduler.Base.Model;

namespace WorkScheduler.ViewModel
{
    class ExceedingBoxViewModel : ViewModelBase
    {
        public ExceedingBoxViewModel() 
        {
        }

        public bool ExceedingMonthlyWorkingTime { get; set; }
        public bool ExceedingWeeklyWorkingTime { get; set; }
        public bool ExceedingDailyWorkingTime { get; set; }
        public bool ExceedingLegalWorkingTime { get; set; }
    }
}
