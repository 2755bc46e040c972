using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// Keeps the registered plugins of one kind and the one in use. The first registered plugin
    /// is current until another is chosen.
    /// </summary>
    public class BasePluginProxy<T> : IPluginProxy<T> where T : class, IPlugin
    {
        private readonly List<T> elements_ = new();
        private T current_;

        public BasePluginProxy()
        {
        }

        public T Current
        {
            get => current_;
            set
            {
                if (ReferenceEquals(current_, value)) return;
                current_ = value;
                CurrentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IList<T> Elements => elements_.AsReadOnly();

        public event EventHandler CurrentChanged;

        public void Register(T plugin)
        {
            ArgumentNullException.ThrowIfNull(plugin);
            if (!elements_.Contains(plugin))
                elements_.Add(plugin);
            Current ??= plugin;
        }

        public void Deregister(T plugin)
        {
            elements_.Remove(plugin);
            if (ReferenceEquals(current_, plugin))
                Current = elements_.FirstOrDefault();
        }
    }
}
