using System.Windows;
using System.Windows.Controls;

namespace WorkScheduler.EffortRecorder.View
{
    /// <summary>
    /// Interaction logic for EffortRecorderView.xaml
    /// </summary>
    public partial class EffortRecorderView : UserControl
    {
        /// <summary>
        /// Shows the exported days: their working times and the hours of each cost unit and task.
        /// </summary>
        public EffortRecorderView()
        {
            InitializeComponent();
        }
    }
}
