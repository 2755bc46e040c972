using WorkScheduler.Base.Common;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Interface
{
    /// <summary>
    /// The options and connection strings of the application: the stored values over the
    /// defaults that the program and the plugins register.
    /// </summary>
    public interface IApplicationConfiguration
    {
        event EventHandler<SettingEventArgs> SettingChanged;

        ConStringSettingCollection ConnectionStrings { get; }
        OptionSettingCollection OptionSettings { get; }
        OptionSettingCollection DefaultOptionSettings { get; }

        string GetOptionAsString(string name);
        string GetOptionAsString(Settings name);
        bool GetOptionAsString(string name, out string value);
        int GetOptionAsInt(string name);
        int GetOptionAsInt(Settings name);
        bool GetOptionAsInt(string name, out int value);
        void SetOption(string name, string value);
        void SetOption(string name, int value);
        void SetOption(Settings name, string value);
        void SetConnectionString(string name, string connectionString);
        void Save();
    }
}
