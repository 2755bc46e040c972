/*
 * Routed event data that carries the newly selected item, which is set at construction and cannot
 * be changed afterwards.
 */
using System.Windows;

namespace WorkScheduler.Controls
{
    public class SelectedItemChangedEventArgs : RoutedEventArgs
    {
        public object SelectedItem { get; private set; }

        public SelectedItemChangedEventArgs(RoutedEvent routedEvent, object source, object selectedItem) : base(routedEvent, source)
        {
            SelectedItem = selectedItem;
        }
    }
}
