namespace WorkScheduler.Base.Notification
{
    /// <summary>
    /// Defines a notification request to create a new last item
    /// </summary>
    public class NewLastItem
    {
    }
}
