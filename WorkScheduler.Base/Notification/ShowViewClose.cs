namespace WorkScheduler.Base.Notification
{
    /// <summary>
    /// Defines a notification request to close a view
    /// </summary>
    public class ShowViewClose
    {
        /// <summary>
        /// The flag is carried unchanged for whoever closes the view.
        /// </summary>
        public ShowViewClose(bool dialogResult)
        {
            DialogResult = dialogResult;
        }

        /// <summary>
        /// Gets dialog result
        /// </summary>
        public bool DialogResult { get; private set; }
    }
}
