namespace WorkScheduler.Base.Notification
{
    /// <summary>
    /// Defines a notification request to delete an time item
    /// </summary>
    public class DeleteItem
    {
    }
}
