// Stand-in for the MaterialDesignThemes.Wpf package (not served by NuGet here): the message queue
// that the main view creates; the program queues no message on it.
namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueue
    {
        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
        }
    }
}
