using System.Collections.ObjectModel;

namespace WorkScheduler.Base.Common
{
    /// <summary>
    /// The observable collection of the main view's time items.
    /// </summary>
    public class AdvancedObservableCollection<T> : ObservableCollection<T>
    {
    }
}
