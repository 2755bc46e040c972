using System.Collections.ObjectModel;

namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// Defines a collection of connection settings
    /// </summary>
    public class ConStringSettingCollection : KeyedCollection<string, ConStringSetting>
    {
        /// <summary>
        /// Name is the key, so two settings with one name cannot both be added.
        /// </summary>
        protected override string GetKeyForItem(ConStringSetting item)
        {
            return item.Name;
        }
    }
}
