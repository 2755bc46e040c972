using System.Windows.Controls;
using System.Windows.Input;
using WorkScheduler.Controls.Utilities;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// Shows the days of a Scheduler and passes the double-clicks of its items on to it.
    /// </summary>
    public class SchedulePresenter : ItemsPresenter
    {
        public void NotifyItemDoubleClicked(ScheduleTimeItem item, MouseButtonEventArgs e)
        {
            UIHelpers.GetVisualAncestor<Scheduler>(this)?.OnItemDoubleClicked(item, e);
        }
    }
}
