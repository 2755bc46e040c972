using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// The options and connection strings of the program. OptionSettings holds every option: the
    /// registered defaults (with their descriptions and choices) carrying the stored value where
    /// there is one, and stored options that have no default.
    /// </summary>
    public class ApplicationConfiguration : IApplicationConfiguration
    {
        private readonly IApplicationConfigurationStorage storage_;

        #region Constructors

        public ApplicationConfiguration(IApplicationConfigurationStorage storage)
        {
            storage_ = storage ?? throw new ArgumentNullException(nameof(storage));
            DefaultOptionSettings = new DefaultCollection(this);
        }

        #endregion

        #region Properties

        public event EventHandler<SettingEventArgs> SettingChanged;

        public ConStringSettingCollection ConnectionStrings { get; private set; } = new();

        public OptionSettingCollection OptionSettings { get; private set; } = new();

        public OptionSettingCollection DefaultOptionSettings { get; }

        #endregion

        #region Load and save

        /// <summary>
        /// Reads the stored options and connection strings; connection strings that a plugin
        /// registered before and that are not stored stay.
        /// </summary>
        public void Load()
        {
            var (conStrings, options) = storage_.Load();
            foreach (var conString in ConnectionStrings.Where(x => !conStrings.Contains(x.Name)))
                conStrings.Add(conString);
            ConnectionStrings = conStrings;

            OptionSettings = new OptionSettingCollection();
            foreach (var option in options)
                OptionSettings.Add(DefaultOptionSettings.TryGetValue(option.Name, out var defaultOption) ? WithValue(defaultOption, option.Value) : option);
            foreach (var defaultOption in DefaultOptionSettings.Where(x => !OptionSettings.Contains(x.Name)))
                OptionSettings.Add(WithValue(defaultOption, defaultOption.Value));
        }

        public void Save() => storage_.Save(ConnectionStrings, OptionSettings);

        #endregion

        #region Options

        public string GetOptionAsString(string name) => GetOptionAsString(name, out var value) ? value : null;

        public string GetOptionAsString(Settings name) => GetOptionAsString(name.ToString());

        /// <summary>
        /// False when the option is neither stored nor has a default.
        /// </summary>
        public bool GetOptionAsString(string name, out string value)
        {
            value = null;
            if (!OptionSettings.TryGetValue(name, out var option) && !DefaultOptionSettings.TryGetValue(name, out option))
                return false;
            value = option.Value;
            return true;
        }

        public int GetOptionAsInt(string name) => GetOptionAsInt(name, out var value) ? value : 0;

        public int GetOptionAsInt(Settings name) => GetOptionAsInt(name.ToString());

        public bool GetOptionAsInt(string name, out int value)
        {
            value = 0;
            return GetOptionAsString(name, out var text) && int.TryParse(text, out value);
        }

        /// <summary>
        /// Sets the value and raises SettingChanged when it differs from the current one.
        /// </summary>
        public void SetOption(string name, string value)
        {
            if (OptionSettings.TryGetValue(name, out var option))
            {
                if (option.Value == value) return;
                option.Value = value;
            }
            else
            {
                if (GetOptionAsString(name, out var current) && current == value) return;
                OptionSettings.Add(DefaultOptionSettings.TryGetValue(name, out var defaultOption) ? WithValue(defaultOption, value) : new OptionSetting(name, value));
            }
            SettingChanged?.Invoke(this, new SettingEventArgs(name, value, DefaultOptionSettings.TryGetValue(name, out var d) && d.Value == value));
        }

        public void SetOption(string name, int value) => SetOption(name, value.ToString());

        public void SetOption(Settings name, string value) => SetOption(name.ToString(), value);

        /// <summary>
        /// Replaces the connection string of the entry, keeping its provider and whether its
        /// password is encrypted; raises SettingChanged as "ConnectionString_{name}".
        /// </summary>
        public void SetConnectionString(string name, string connectionString)
        {
            ConnectionStrings.TryGetValue(name, out var old);
            if (old?.ConnectionString == connectionString) return;
            if (old != null) ConnectionStrings.Remove(name);
            ConnectionStrings.Add(new ConStringSetting(name, connectionString, old?.ProviderName, old?.PasswordEncrypted ?? false));
            SettingChanged?.Invoke(this, new SettingEventArgs("ConnectionString_" + name, connectionString));
        }

        #endregion

        #region Defaults

        /// <summary>
        /// A copy of the default with its description and choices and the given value.
        /// </summary>
        private static OptionSetting WithValue(OptionSetting defaultOption, string value)
        {
            var option = defaultOption.FuncValues != null ? new OptionSetting(defaultOption.Name, value, defaultOption.FuncValues)
                : defaultOption.Values != null ? new OptionSetting(defaultOption.Name, value, defaultOption.Values)
                : new OptionSetting(defaultOption.Name, value, defaultOption.Type);
            option.SetType(defaultOption.Type);
            option.Description = defaultOption.Description;
            option.ToolTip = defaultOption.ToolTip;
            option.SortOrder = defaultOption.SortOrder;
            option.Group = defaultOption.Group;
            option.IsExtended = defaultOption.IsExtended;
            return option;
        }

        /// <summary>
        /// A default added after loading (by a plugin's Register) joins OptionSettings at once.
        /// </summary>
        private sealed class DefaultCollection : OptionSettingCollection
        {
            private readonly ApplicationConfiguration owner_;

            public DefaultCollection(ApplicationConfiguration owner) => owner_ = owner;

            protected override void InsertItem(int index, OptionSetting item)
            {
                base.InsertItem(index, item);
                var options = owner_.OptionSettings;
                if (options.TryGetValue(item.Name, out var stored))
                {
                    options.Remove(item.Name);
                    options.Add(WithValue(item, stored.Value));
                }
                else
                {
                    options.Add(WithValue(item, item.Value));
                }
            }
        }

        #endregion
    }
}
