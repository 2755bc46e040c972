namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// Entry point of a plugin assembly: Register adds its options and providers, Deregister
    /// takes the providers back.
    /// </summary>
    public interface IBasePlugin
    {
        void Register();

        void Deregister();
    }
}
