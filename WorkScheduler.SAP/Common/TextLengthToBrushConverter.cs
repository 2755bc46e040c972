/*
 * WPF converter that colours text by its length: strings longer than MaxLength get ExtendBrush,
 * while anything else, including null and non-strings, gets a transparent brush; converting back
 * throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace WorkScheduler.SAP.Common;

[ValueConversion(typeof(string), typeof(Brush))]
internal class TextLengthToBrushConverter : IValueConverter
{
    /// <summary>
    /// Defaults to 0, so until it is set every non-empty string is highlighted.
    /// </summary>
    public int MaxLength { get; set; }
    public Brush ExtendBrush { get; set; } = Brushes.OrangeRed;
    
    object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is string s && s.Length > MaxLength)
            return ExtendBrush;
        return Brushes.Transparent;
    }
    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
