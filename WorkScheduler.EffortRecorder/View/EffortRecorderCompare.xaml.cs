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
        /// Compares the local days with the service's, with the upload, refresh and close commands.
        /// </summary>
        public EffortRecorderCompare()
        {
            InitializeComponent();
        }
    }
}
