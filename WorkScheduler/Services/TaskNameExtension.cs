/*
 * Turns a cost unit id and a task id into the task's description for a multi-binding. It finds the
 * cost unit through the current ICostUnitProvider from SimpleIoc. Conversion back is not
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
    public class TaskNameExtension : BaseConverterExtension<TaskNameExtension>, IMultiValueConverter
    {
        #region IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] must be the cost unit id and values[1] the task id, both boxed ints; any
            // other input gives null.
            if (!(values[0] is int costUnitId) || !(values[1] is int taskId))
            {
                return null;
            }

            var selector = SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>();

            if (!selector.Current.CostUnits.Contains(costUnitId))
            {
                return null;
            }

            var costUnit = selector.Current.CostUnits[costUnitId];

            // Each lookup is guarded by Contains, so an unknown cost unit, or a task that cost
            // unit lacks, gives null.
            if (!costUnit.Tasks.Contains(taskId))
            {
                return null;
            }

            return costUnit.Tasks[taskId].Description;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();

        #endregion IMultiValueConverter
    }
}
