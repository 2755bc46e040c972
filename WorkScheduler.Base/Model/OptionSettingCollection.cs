using System.Collections.ObjectModel;

namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// Defines a collection of options, keyed by name.
    /// </summary>
    public class OptionSettingCollection : KeyedCollection<string, OptionSetting>
    {
        protected override string GetKeyForItem(OptionSetting item)
        {
            return item.Name;
        }
    }
}
