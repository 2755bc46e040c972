/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace WorkScheduler.View
{
	public partial class ProjectReportSelection : UserControl
	{
		public ProjectReportSelection()
		{
			InitializeComponent();
		}
	}
}
