using WorkScheduler.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WorkScheduler.Controls
{
    /// <summary>
    /// Cell for an empty time slot. Double-clicking it requests a new entry.
    /// </summary>
    [Microsoft.Windows.Design.ToolboxBrowsable(false)]
    public class ScheduleCell : ScheduleTimeItem
    {
        /// <summary>
        ///  Creates a new instance.
        /// </summary>
        public ScheduleCell()
        { }

        /// <summary>
        ///  Identifies the AddScheduleItem routed event.
        /// </summary>
        public static readonly RoutedEvent AddScheduleItemEvent =
            EventManager.RegisterRoutedEvent(
            "AddScheduleItem",      // Routed event name.
            RoutingStrategy.Bubble, // The routing strategy this event uses.
            typeof(RoutedEventHandler), // The type of the event handler delegate.
            typeof(ScheduleCell)); // The type of the class that is registering the routed event.

        /// <summary>
        ///  Add an event handler for the AddScheduleItem routed event.
        /// </summary>
        public event RoutedEventHandler AddScheduleItem
        {
            add { AddHandler(AddScheduleItemEvent, value); }
            remove { RemoveHandler(AddScheduleItemEvent, value); }
        }

        protected virtual void OnAddScheduleItem(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        ///  Helper method.
        /// </summary>
        private void RaiseAddScheduleItemEvent()
        {
            RoutedEventArgs e = new RoutedEventArgs(ScheduleCell.AddScheduleItemEvent, this);
            OnAddScheduleItem(e);
        }

        /// <summary>
        /// The base handler runs first, then the event is raised with this cell as source so
        /// handlers can read its slot.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            RaiseAddScheduleItemEvent();
        }
    }
}
