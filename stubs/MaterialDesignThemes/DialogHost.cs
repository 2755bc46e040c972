// Stand-in for the MaterialDesignThemes.Wpf package (not served by NuGet here): a DialogHost that
// shows a dialog content over its own content, found by its Identifier, and its session.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// DialogHost.Show finds the single loaded host with the given Identifier, puts the content in
    /// its DialogContent and sets IsOpen so the template's dimmed overlay shows it. It then hands
    /// the handler a DialogSession whose Close hides the overlay and completes the task from Show
    /// with its parameter.
    /// </summary>
    public delegate void DialogOpenedEventHandler(object sender, DialogOpenedEventArgs eventArgs);

    public class DialogOpenedEventArgs : RoutedEventArgs
    {
        public DialogOpenedEventArgs(DialogSession session)
        {
            Session = session;
        }

        public DialogSession Session { get; }
    }

    /// <summary>
    /// An open dialog; Close ends it with a result.
    /// </summary>
    public class DialogSession
    {
        private readonly DialogHost host_;
        private readonly TaskCompletionSource<object> result_;

        internal DialogSession(DialogHost host, TaskCompletionSource<object> result)
        {
            host_ = host;
            result_ = result;
        }

        public bool IsEnded { get; private set; }

        public void Close(object parameter)
        {
            // A second Close on an ended session returns quietly in this stub, whereas
            // MaterialDesignThemes throws InvalidOperationException.
            if (IsEnded) return;
            IsEnded = true;
            host_.Dispatcher.Invoke(() => host_.CloseDialog());
            result_.TrySetResult(parameter);
        }
    }

    /// <summary>
    /// Shows its content and, while a dialog is open, the dialog content over it.
    /// </summary>
    public class DialogHost : ContentControl
    {
        private static readonly List<DialogHost> loadedHosts_ = new();

        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost));

        static DialogHost()
        {
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            var dialog = new FrameworkElementFactory(typeof(ContentPresenter));
            dialog.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(DialogContent)) { RelativeSource = RelativeSource.TemplatedParent });
            var frame = new FrameworkElementFactory(typeof(Border));
            frame.SetValue(Border.BackgroundProperty, Brushes.White);
            frame.SetValue(Border.PaddingProperty, new Thickness(16));
            frame.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            frame.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            frame.AppendChild(dialog);
            var overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsOpen)) { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
            overlay.AppendChild(frame);
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.AppendChild(content);
            grid.AppendChild(overlay);
            TemplateProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(new ControlTemplate(typeof(DialogHost)) { VisualTree = grid }));
        }

        public DialogHost()
        {
            Loaded += (s, e) => loadedHosts_.Add(this);
            Unloaded += (s, e) => loadedHosts_.Remove(this);
        }

        public object Identifier
        {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        /// <summary>
        /// Shows the content in the loaded host with this identifier; the task ends with the
        /// parameter the dialog is closed with.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier, DialogOpenedEventHandler openedEventHandler)
        {
            var hosts = loadedHosts_.Where(x => Equals(x.Identifier, dialogIdentifier)).ToList();
            if (hosts.Count != 1)
                throw new InvalidOperationException($"{hosts.Count} DialogHosts have the Identifier '{dialogIdentifier}'; exactly one is needed.");
            return hosts[0].ShowDialog(content, openedEventHandler);
        }

        private Task<object> ShowDialog(object content, DialogOpenedEventHandler openedEventHandler)
        {
            if (IsOpen)
                throw new InvalidOperationException("The DialogHost is already open.");
            var result = new TaskCompletionSource<object>();
            DialogContent = content;
            IsOpen = true;
            openedEventHandler?.Invoke(this, new DialogOpenedEventArgs(new DialogSession(this, result)));
            return result.Task;
        }

        internal void CloseDialog()
        {
            IsOpen = false;
            DialogContent = null;
        }
    }
}
