/*
 * Picks the WPF data template for an option setting row from the type name of the item's type. The
 * four known names and "FuncList" map to templates set on the selector, other names ask the type
 * for its own template, and anything that isn't an item gets the Null template.
 */
using System.Windows;
using System.Windows.Controls;
using WorkScheduler.Base.Service;
using WorkScheduler.Model;

namespace WorkScheduler.Services
{
	class OptionSettingTypeTemplateSelector : DataTemplateSelector
	{
		public DataTemplate Null { get; set; }
		public DataTemplate Boolean { get; set; }
		public DataTemplate String { get; set; }
		public DataTemplate Number { get; set; }
		public DataTemplate List { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item is OptionSettingItem osi)
			{
				var res = osi.Type.TypeName switch
				{
					"Boolean" => this.Boolean,
					"String" => this.String,
					"Number" => this.Number,
					"List" => this.List,
					"FuncList" => this.List,
					_ => osi.Type.GetDataTemplate()
				};

				return res;
			}
			else
			{
				return this.Null;
			}
		}
	}
}
