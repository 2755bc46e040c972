/*
 * Declares a messenger keyed by notification type and an optional identification code. Recipients
 * register actions, senders address a type or a type and code, GetIdentCodes lists the codes in
 * use for a type, and Unregister drops a recipient's registration for one code.
 */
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
        bool TrySend<TNotification>(TNotification notification);
        bool TrySend<TNotification>(TNotification notification, string identCode);
        void Unregister<TNotification>(object recipient, string identCode);
    }
}
