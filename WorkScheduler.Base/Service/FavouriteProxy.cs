using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// Plugin proxy for the favourite providers; behaviour comes from the base proxy.
    /// </summary>
    public class FavouriteProxy : BasePluginProxy<IFavouriteProvider>
    {
    }
}
