/*
 * Declares the plugin that keeps the favourites in a bindable list, filled by Load and stored by
 * Save.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// Store of the favourites.
    /// </summary>
    public interface IFavouriteProvider : IPlugin
    {
        BindingList<Favourite> Favourites { get; }

        void Load();

        void Save();
    }
}
