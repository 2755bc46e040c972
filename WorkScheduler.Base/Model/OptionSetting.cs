namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// An option: its name, value and how it is offered for editing.
    /// </summary>
    public class OptionSetting
    {
        public OptionSetting(string name, string value)
            : this(name, value, OptionSettingType.String())
        {
        }

        public OptionSetting(string name, string value, OptionSettingType type)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Value = value;
            Type = type ?? OptionSettingType.String();
        }

        /// <summary>
        /// An option whose value is one of the given values.
        /// </summary>
        public OptionSetting(string name, string value, IList<string> values)
            : this(name, value, values == null ? null : OptionSettingType.List(values))
        {
            Values = values;
        }

        /// <summary>
        /// An option whose choices (value to text) are read each time they are shown.
        /// </summary>
        public OptionSetting(string name, string value, Func<IDictionary<string, string>> funcValues)
            : this(name, value, funcValues == null ? null : OptionSettingType.FuncList(funcValues))
        {
            FuncValues = funcValues;
        }

        public string Name { get; }
        public string Value { get; set; }
        public string Description { get; set; }
        public string ToolTip { get; set; }
        public int SortOrder { get; set; }
        public OptionSettingGroup Group { get; set; }
        public bool IsExtended { get; set; }
        public IList<string> Values { get; }
        public Func<IDictionary<string, string>> FuncValues { get; }
        public OptionSettingType Type { get; private set; }

        public void SetType(OptionSettingType type)
        {
            Type = type ?? throw new ArgumentNullException(nameof(type));
        }
    }
}
