using System.Collections.ObjectModel;
using System.ComponentModel;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// Store of the cost units, keyed by their number.
    /// </summary>
    public interface ICostUnitProvider : IPlugin
    {
        KeyedCollection<int, CostUnit> CostUnits { get; }

        void Load();

        void Save();
    }
}
