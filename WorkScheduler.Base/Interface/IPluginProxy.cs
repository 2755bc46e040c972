namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// The registered plugins of one kind and the one in use.
    /// </summary>
    public interface IPluginProxy<T> where T : class, IPlugin
    {
        T Current { get; }

        IList<T> Elements { get; }

        event EventHandler CurrentChanged;

        void Register(T plugin);

        void Deregister(T plugin);
    }
}
