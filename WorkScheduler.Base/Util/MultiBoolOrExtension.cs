/*
 * Combines bound values with OR: non-bool values are ignored, and null or empty input yields
 * false.
 */
using System.Windows;
using System.Windows.Data;

namespace WorkScheduler.Base.Util;

[ValueConversion(typeof(bool[]), typeof(bool))]
public class MultiBoolOrExtension : BaseConverterExtension<MultiBoolOrExtension>, IMultiValueConverter
{
    object IMultiValueConverter.Convert(object[]? values, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
    {
        bool result = false;
        if (values != null)
        {
            foreach (var val in values.OfType<bool>())
            {
                result |= val;
            }
        }

        return result;
    }

    object[] IMultiValueConverter.ConvertBack(object? value, Type[]? targetTypes, object? parameter, System.Globalization.CultureInfo? culture)
    {
        // Returns Binding.DoNothing for each target type, so a write-back never changes any
        // source.
        return Enumerable.Range(0, targetTypes?.Length ?? 0).Select(y => Binding.DoNothing).ToArray();
    }
}
