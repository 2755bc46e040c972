using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// Plugin proxy for the cost-type providers; behaviour comes from the base proxy.
    /// </summary>
    public class CostTypeProxy : BasePluginProxy<ICostTypeProvider>
    {
    }
}
