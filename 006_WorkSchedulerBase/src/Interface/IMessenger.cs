namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// Sends notifications to the recipients registered for their type and identification code.
    /// </summary>
    public interface IMessenger
    {
        void Register<TNotification>(object recipient, Action<TNotification> action);
        void Register<TNotification>(object recipient, string identCode, Action<TNotification> action);
        IEnumerable<string> GetIdentCodes<TNotification>();
        void Send<TNotification>(TNotification notification);
        void Send<TNotification>(TNotification notification, string identCode);
        void SendAll<TNotification>(TNotification notification);
        bool TrySend<TNotification>(TNotification notification);
        bool TrySend<TNotification>(TNotification notification, string identCode);
        bool TrySendAll<TNotification>(TNotification notification);
        void Unregister<TNotification>(object recipient);
        void Unregister<TNotification>(object recipient, string identCode);
        void Unregister(object recipient);
        void Unregister(object recipient, string identCode);
        void UnregisterAll<TNotification>();
        void UnregisterAll<TNotification>(string identCode);
    }
}
