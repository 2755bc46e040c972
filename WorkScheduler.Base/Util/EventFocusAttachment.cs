/*
 * Provides an attached property that, once set on a button, moves keyboard focus to a chosen
 * control whenever the button is clicked. The property-changed callback hooks the click handler.
 * At click time the handler reads the property back to find the target.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WorkScheduler.Base.Util;

public class EventFocusAttachment
{
    public static readonly DependencyProperty ElementToFocusOnClickProperty =
        DependencyProperty.RegisterAttached("ElementToFocusOnClick", typeof(Control), typeof(EventFocusAttachment),
            new PropertyMetadata(null, (s, _) =>
            {
                if (s is ButtonBase button)
                {
                    // Removing the handler before adding it keeps it attached only once, even when
                    // the property is set repeatedly.
                    button.Click -= ButtonBase_Click;
                    button.Click += ButtonBase_Click;
                }
            }));

    public static Control GetElementToFocusOnClick(DependencyObject obj)
    {
        return (Control)obj.GetValue(ElementToFocusOnClickProperty);
    }

    public static void SetElementToFocusOnClick(DependencyObject obj, Control value)
    {
        obj.SetValue(ElementToFocusOnClickProperty, value);
    }

    /// <summary>
    /// The target is read at click time, so a later change of the property takes effect without
    /// rehooking.
    /// </summary>
    private static void ButtonBase_Click(object sender, RoutedEventArgs e)
    {
        if (sender is DependencyObject button)
        {
            GetElementToFocusOnClick(button).Focus();
        }
    }
}
