using System.Globalization;
using System.Windows;
using System.Windows.Data;
using WorkScheduler.ViewModel;

namespace WorkScheduler.View
{
    /// <summary>
    /// The views of the dialogs (DataTemplates of their view models).
    /// </summary>
    public partial class Views : ResourceDictionary
    {
        /// <summary>
        /// Groups the items of an ItemsControl by the named property of its items.
        /// </summary>
        public static readonly DependencyProperty GroupByProperty = DependencyProperty.RegisterAttached(
            "GroupBy", typeof(string), typeof(Views), new PropertyMetadata(null, OnGroupByChanged));

        public static string GetGroupBy(DependencyObject obj) => (string)obj.GetValue(GroupByProperty);

        public static void SetGroupBy(DependencyObject obj, string value) => obj.SetValue(GroupByProperty, value);

        private static void OnGroupByChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is System.Windows.Controls.ItemsControl items && e.NewValue is string property)
            {
                items.Items.GroupDescriptions.Clear();
                items.Items.GroupDescriptions.Add(new PropertyGroupDescription(property));
            }
        }

        public Views()
        {
            InitializeComponent();
        }

        private void DiagData_Loaded(object sender, RoutedEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is DiagDataViewModel vm && vm.LoadedCommand.CanExecute(null))
                vm.LoadedCommand.Execute(null);
        }

        private void CloseWindow_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow((DependencyObject)sender)?.Close();
        }
    }

    /// <summary>
    /// True when the enum value is the one named by the parameter; checking it sets that value.
    /// </summary>
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value?.ToString() == parameter?.ToString();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => value is true ? Enum.Parse(targetType, parameter.ToString()) : Binding.DoNothing;
    }
}
