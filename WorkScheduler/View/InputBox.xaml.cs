using System.Windows;

namespace WorkScheduler.View
{
    /// <summary>
    /// Asks for one line of text.
    /// </summary>
    public partial class InputBox : Window
    {
        private InputBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the question with the value; true, and the value changed, when it is confirmed.
        /// </summary>
        public static bool ShowDialog(string title, string text, ref string value)
        {
            var box = new InputBox { Title = title, Owner = Application.Current?.MainWindow };
            box.Text.Text = text;
            box.Value.Text = value ?? string.Empty;
            if (box.ShowDialog() != true)
                return false;
            value = box.Value.Text;
            return true;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
