/*
 * Value converter that returns its input unchanged in both directions, so a binding using it
 * behaves as if it had no converter. Both methods are explicit interface members, reachable only
 * through IValueConverter.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using WorkScheduler.Base.Util;
using WorkScheduler.Controls.Primitives;

namespace WorkScheduler.Controls.Utilities
{
    internal class DebugExtension : BaseConverterExtension<DebugExtension>, IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
