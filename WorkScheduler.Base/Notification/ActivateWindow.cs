namespace WorkScheduler.Base.Notification
{
    /// <summary>
    /// Defines a notification request to activate a window
    /// </summary>
    public class ActivateWindow
    {
    }
}
