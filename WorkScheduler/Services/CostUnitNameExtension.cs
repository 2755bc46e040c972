/*
 * Converts a boxed int cost unit id into that cost unit's description for WPF bindings. It looks
 * the id up in the current ICostUnitProvider, which it gets from SimpleIoc. Conversion back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;

namespace WorkScheduler.Services
{
    public class CostUnitNameExtension : BaseConverterExtension<CostUnitNameExtension>, IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int id;

            // Anything other than a boxed int, including null, gives null.
            if (value is int i)
            {
                id = i;
            }
            else
            {
                return null;
            }

            var selector = SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>().Current;

            // Checking Contains first means an unknown id returns null rather than being used as
            // an index.
            if (!selector.CostUnits.Contains(id))
            {
                return null;
            }

            return selector.CostUnits[id].Description;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();

        #endregion IValueConverter
    }
}
