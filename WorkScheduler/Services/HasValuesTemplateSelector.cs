/*
 * Picks SelectionTemplate for OptionSettingItem entries whose HasValues is true, and
 * DefaultTemplate for anything else, including null and other types.
 */
using System.Windows;
using System.Windows.Controls;
using WorkScheduler.Model;

namespace WorkScheduler.Services
{
    class HasValuesTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates are assigned from outside; an unassigned one is returned as null.
        /// </summary>
        public DataTemplate DefaultTemplate { get; set; }

        public DataTemplate SelectionTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is OptionSettingItem optionSetting && optionSetting.HasValues)
            {
                return SelectionTemplate;
            }

            return DefaultTemplate;
        }
    }
}
