/*
 * Code-behind for a user control whose text boxes commit their bound Text to the source when Enter
 * is pressed.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace WorkScheduler.View
{
	public partial class ProjectOverview : UserControl
	{
		public ProjectOverview()
		{
			InitializeComponent();
		}

		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Pushes the value at once instead of waiting for the binding's own update trigger.
			if (e.Key == Key.Enter)
			{
				((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
			}
		}
	}
}
