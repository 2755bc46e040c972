using System.Windows;
using System.Windows.Controls;

namespace WorkScheduler.EffortRecorder.View
{
    /// <summary>
    /// Interaction logic for EffortRecorderCompare.xaml
    /// </summary>
    public partial class EffortRecorderCompare : UserControl
    {
        /// <summary>
        /// Its layout is an empty grid.
        /// </summary>
        public EffortRecorderCompare()
        {
            InitializeComponent();
        }
    }
}
