using System.Collections.ObjectModel;
using System.ComponentModel;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// Store of the cost types, keyed by their Guid.
    /// </summary>
    public interface ICostTypeProvider : IPlugin
    {
        KeyedCollection<Guid, CostType> CostTypes { get; }

        void Load();

        void Save();
    }
}
