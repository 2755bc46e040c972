/*
 * Builds an editable, sortable entry from an OptionSetting, copying its name, type, value and
 * group placement. Allowed values are held as a dictionary that maps each value to itself, and
 * HasValues tracks whether such a dictionary is present.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Model
{
    [DebuggerDisplay("{SortOrder}/{Name} ({GroupSortOrder}/{GroupName})")]
    internal sealed class OptionSettingItem
    {
        public string Description { get; set; }
        public string ToolTip { get; set; }
        public string Name { get; private set; }
        public string Value { get; set; }
        /// <summary>
        /// How the option is edited (the setting's type).
        /// </summary>
        public OptionSettingType Type { get; private set; }
        public bool HasValues { get; set; }
        public IDictionary<string, string> Values {
            get { return values_; }
            // The setter stores the dictionary and sets HasValues to whether it is non-null.
            set { HasValues = ((values_ = value) != null); } }

        public OptionSettingItem(OptionSetting sett)
        {
            Name = sett.Name;
            Type = sett.Type;
            ToolTip = sett.ToolTip;
            Value = sett.Value;
            // FuncValues, when present, replaces the static Values list and is run once here, not
            // on each read.
            Values = (sett.FuncValues ?? (() => GetValuesAsDictionary(sett.Values))).Invoke();
            SortOrder = sett.SortOrder;
            // A setting without a group sorts with group order 0 and an empty group name.
            GroupSortOrder = sett.Group?.SortOrder ?? 0;
            GroupName = sett.Group?.Name ?? "";
        }

        public void SetValues(IEnumerable<string> values)
        {
            Values = GetValuesAsDictionary(values);
        }

        public static IDictionary<string, string> GetValuesAsDictionary(IEnumerable<string> values)
        {
            // Null input gives null, which clears HasValues through the Values setter; duplicate
            // entries such as ["a","a"] make ToDictionary throw.
            return values == null ? null : values.ToDictionary(x => x, x => x);
        }

        #region Privates

        private IDictionary<string, string> values_;

        #endregion

        public int GroupSortOrder { get; private set; }
        public string GroupName { get; private set; }
        public string GroupDescription { get; set; }

        public int SortOrder { get; private set; }
    }
}
