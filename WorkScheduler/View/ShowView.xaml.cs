using System.Windows;
using System.Windows.Input;

namespace WorkScheduler.View
{
    /// <summary>
    /// The window the dialogs are shown in; with CloseOnEscape, Escape closes it.
    /// </summary>
    public partial class ShowView : Window
    {
        public ShowView()
        {
            InitializeComponent();
        }

        public bool CloseOnEscape { get; set; }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (CloseOnEscape && e.Key == Key.Escape)
            {
                e.Handled = true;
                Close();
            }
        }
    }
}
