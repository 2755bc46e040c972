/*
 * Checks whether a template selector or template is set locally on an element; values from styles,
 * bindings or defaults don't count.
 */
using System.Windows;
using System.Windows.Controls;

namespace WorkScheduler.Controls.Primitives.Internal
{
	class Helper
	{
		internal static bool IsTemplateSelectorDefined(DependencyProperty templateSelectorProperty, DependencyObject d)
		{
			var selectorSetting = d.ReadLocalValue(templateSelectorProperty);
			// ReadLocalValue yields UnsetValue when nothing is set locally.
			return selectorSetting != DependencyProperty.UnsetValue
				&& selectorSetting != null
				&& selectorSetting is DataTemplateSelector;
		}

		internal static bool IsTemplateDefined(DependencyProperty templateProperty, DependencyObject d)
		{
			var nodeTemplateSetting = d.ReadLocalValue(templateProperty);
			return nodeTemplateSetting != DependencyProperty.UnsetValue
				&& nodeTemplateSetting != null
				&& nodeTemplateSetting is FrameworkTemplate;
		}
	}
}
