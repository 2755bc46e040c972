using System.Windows.Controls;
using WorkScheduler.Controls.Utilities;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// An element of the scheduler placed by its SchedulePanel From and Till.
    /// </summary>
    public class ScheduleTimeItem : ContentControl
    {
        static ScheduleTimeItem()
        {
            // Each kind of schedule element has its own default style in Themes/Generic.xaml.
            foreach (var type in new[] { typeof(ScheduleTimeItem), typeof(ScheduleCell), typeof(ScheduleItem), typeof(ScheduleTimeScaleCell) })
                DefaultStyleKeyProperty.OverrideMetadata(type, new System.Windows.FrameworkPropertyMetadata(type));
        }

        /// <summary>
        /// The presenter of the scheduler the element is shown in, or null.
        /// </summary>
        protected SchedulePresenter ParentSchedulePresenter => UIHelpers.GetVisualAncestor<SchedulePresenter>(this);
    }
}
