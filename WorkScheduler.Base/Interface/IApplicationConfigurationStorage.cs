/*
 * Declares saving two setting collections together and loading them back as a tuple in that order.
 */
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Interface
{
    public interface IApplicationConfigurationStorage
    {
        void Save(ConStringSettingCollection conStrings, OptionSettingCollection options);

        (ConStringSettingCollection, OptionSettingCollection) Load();
    }
}
