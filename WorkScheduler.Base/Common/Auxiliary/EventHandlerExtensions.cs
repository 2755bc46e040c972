namespace WorkScheduler.Base.Common.Auxiliary
{
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Raises the event with empty arguments.
        /// </summary>
        public static void Raise(this EventHandler handler, object sender)
        {
            handler?.Invoke(sender, EventArgs.Empty);
        }
    }
}
