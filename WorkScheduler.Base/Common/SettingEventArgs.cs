namespace WorkScheduler.Base.Common
{
    /// <summary>
    /// An option that got a new value.
    /// </summary>
    public class SettingEventArgs : EventArgs
    {
        public SettingEventArgs(string settingName, string newValue, bool isDefault = false)
        {
            SettingName = settingName;
            NewValue = newValue;
            IsDefault = isDefault;
        }

        public string SettingName { get; }

        public string NewValue { get; }

        /// <summary>
        /// True when the value is the option's default.
        /// </summary>
        public bool IsDefault { get; }
    }
}
