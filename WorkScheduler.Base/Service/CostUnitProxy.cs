using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// Plugin proxy for the cost-unit providers; behaviour comes from the base proxy.
    /// </summary>
    public class CostUnitProxy : BasePluginProxy<ICostUnitProvider>
    {
    }
}
