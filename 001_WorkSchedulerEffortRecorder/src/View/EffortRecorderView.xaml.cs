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
        /// Its layout is an empty grid.
        /// </summary>
        public EffortRecorderView()
        {
            InitializeComponent();
        }
    }
}
