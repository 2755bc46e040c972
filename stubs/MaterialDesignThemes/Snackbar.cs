// Stand-in for the MaterialDesignThemes.Wpf package (not served by NuGet here): a message queue
// and the Snackbar that shows each queued message for the queue's duration.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueue
    {
        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            MessageDuration = messageDuration;
        }

        public TimeSpan MessageDuration { get; }

        internal event Action<object> MessageQueued;

        public void Enqueue(object content) => MessageQueued?.Invoke(content);
    }

    /// <summary>
    /// Shows the messages of its queue, each for the queue's duration.
    /// </summary>
    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar), new PropertyMetadata(null, OnMessageQueueChanged));

        private readonly Queue<object> pending_ = new();
        private readonly DispatcherTimer timer_ = new();

        public Snackbar()
        {
            Visibility = Visibility.Collapsed;
            timer_.Tick += (s, e) => ShowNext();
        }

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var snackbar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue old) old.MessageQueued -= snackbar.Add;
            if (e.NewValue is SnackbarMessageQueue queue) queue.MessageQueued += snackbar.Add;
        }

        private void Add(object content)
        {
            Dispatcher.Invoke(() =>
            {
                pending_.Enqueue(content);
                if (!timer_.IsEnabled) ShowNext();
            });
        }

        private void ShowNext()
        {
            if (pending_.Count == 0)
            {
                timer_.Stop();
                Visibility = Visibility.Collapsed;
                return;
            }
            Content = pending_.Dequeue();
            Visibility = Visibility.Visible;
            timer_.Interval = MessageQueue?.MessageDuration ?? TimeSpan.FromSeconds(2);
            timer_.Start();
        }
    }
}
