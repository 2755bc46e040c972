/*
 * A focusable schedule entry. On double-click it reports itself to its parent SchedulePresenter,
 * when there is one.
 */
using WorkScheduler.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WorkScheduler.Controls
{
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    public class ScheduleItem : ScheduleTimeItem
    {
        public ScheduleItem()
        {
            Focusable = true;
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            SchedulePresenter spp = ParentSchedulePresenter;
            if (spp != null)
            {
                spp.NotifyItemDoubleClicked(this, e);
            }
            // Marking the event handled stops the double-click from bubbling on to ancestors.
            e.Handled = true;
        }
    }
}
