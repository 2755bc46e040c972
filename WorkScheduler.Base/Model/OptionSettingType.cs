using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using WorkScheduler.Base.Common;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Model {
    /// <summary>
    /// Represents the type of an option setting.
    /// </summary>
    public abstract class OptionSettingType {
        /// <summary>
        /// Represents the type of an option setting with boolean.
        /// </summary>
        public sealed class OptionSettingTypeBoolean : OptionSettingType {
            public const string c_TypeName = "Boolean";
            public override string TypeName => c_TypeName;

            /// <summary>
            /// Initializes a new instance of the <see cref="OptionSettingTypeBoolean"/> class.
            /// </summary>
            public OptionSettingTypeBoolean() {
            }

            /// <inheritdoc />
            public override object TransferValue(object value) => bool.TryParse(value?.ToString(), out var b) && b;
        }

        /// <summary>
        /// Represents the type of an option setting with string.
        /// </summary>
        public sealed class OptionSettingTypeString : OptionSettingType {
            public const string c_TypeName = "String";
            public override string TypeName => c_TypeName;

            /// <summary>
            /// Initializes a new instance of the <see cref="OptionSettingTypeString"/> class.
            /// </summary>
            public OptionSettingTypeString() {
            }

            /// <inheritdoc />
            public override object TransferValue(object value) {
                if (value == null) {
                    return null;
                }

                return value.ToString();
            }
        }

        /// <summary>
        /// Represents the type of an option setting with numbers.
        /// </summary>
        public sealed class OptionSettingTypeNumber : OptionSettingType {
            public const string c_TypeName = "Number";
            public override string TypeName => c_TypeName;

            /// <summary>
            /// Initializes a new instance of the <see cref="OptionSettingTypeNumber"/> class.
            /// </summary>
            /// <param name="min">
            /// Minimum value of the setting.
            /// </param>
            /// <param name="max">
            /// Maximum value of the setting.
            /// </param>
            public OptionSettingTypeNumber(double min = 0, double max = 0) {
                Min = min;
                Max = max;
            }

            /// <summary>
            /// Gets the minimum value the setting can hold.
            /// </summary>
            public double Min { get; private set; }

            /// <summary>
            /// Gets the maximum value the setting can hold.
            /// </summary>
            public double Max { get; private set; }

            /// <inheritdoc />
            public override object TransferValue(object value) {
                // Text that does not parse as a double falls back to Min rather than failing, and
                // a parsed value is clamped into [Min, Max]. With the default 0/0 every value
                // becomes 0; with Min 1 and Max 10, "15" gives 10, "-3" gives 1 and "abc" gives 1.
                return double.TryParse(value?.ToString(), out double number)
                        ? Math.Min(Math.Max(number, Min), Max)
                        : Min;
            }

            /// <inheritdoc/>
            public override int GetHashCode() => base.GetHashCode() ^ Min.GetHashCode() ^ Max.GetHashCode();

            /// <inheritdoc/>
            public override bool Equals(object obj) {
                // The base check requires the exact same runtime type before the bounds are
                // compared.
                bool resBase = base.Equals(obj);
                if (!resBase) return false;
                if (!(obj is OptionSettingTypeNumber objNumber)) return false;
                return objNumber.Min == Min && objNumber.Max == Max;
            }
        }

        public interface IOptionSelection{
            public Dictionary<string, string> Values { get; }
        }

        /// <summary>
        /// Represents the type of an option setting with a selection constraint.
        /// </summary>
        public sealed class OptionSettingTypeList : OptionSettingType, IOptionSelection {
            public const string c_TypeName = "List";
            public override string TypeName => c_TypeName;

            /// <summary>
            /// Initializes a new instance of the <see cref="OptionSettingTypeList"/> class.
            /// </summary>
            /// <param name="values">
            /// The values available for selection.
            /// </param>
            public OptionSettingTypeList(Dictionary<string, string> values) {
                Values = values ?? throw new ArgumentNullException(nameof(values));
            }

            /// <summary>
            /// Gets the values available for selection.
            /// </summary>
            public Dictionary<string, string> Values { get; private set; }

            /// <inheritdoc />
            public override object TransferValue(object value) {
                if (value == null) return null;
                string valueString = value.ToString();
                if (valueString == null) return null;
                // A value that is not a key of the selection maps to null rather than to a default
                // entry.
                return Values.ContainsKey(valueString) ? valueString : null;
            }

            /// <inheritdoc/>
            public override int GetHashCode() => base.GetHashCode() ^ Values.GetHashCode();

            /// <inheritdoc/>
            public override bool Equals(object obj) {
                bool resBase = base.Equals(obj);
                if (!resBase) return resBase;
                if (!(obj is OptionSettingTypeList objList)) return false;
                // Equality compares dictionary references, not contents, so two lists built
                // separately from equal values are not equal.
                return objList.Values == Values;
            }
        }

        /// <summary>
        /// Represents the type of an option setting with a selection constraint.
        /// </summary>
        public sealed class OptionSettingTypeFuncList : OptionSettingType, IOptionSelection {
            public const string c_TypeName = "FuncList";
            public override string TypeName => c_TypeName;

            private readonly Func<Dictionary<string, string>> funcValues_;

            /// <summary>
            /// Initializes a new instance of the <see cref="OptionSettingTypeFuncList"/> class.
            /// </summary>
            /// <param name="values">
            /// The values available for selection.
            /// </param>
            public OptionSettingTypeFuncList(Func<Dictionary<string, string>> values) {
                funcValues_ = values ?? throw new ArgumentNullException(nameof(values));
            }

            /// <summary>
            /// Gets the values available for selection.
            /// </summary>
            public Dictionary<string, string> Values { get; private set; }

            /// <inheritdoc />
            public override object TransferValue(object value) {
                // The value list is rebuilt on every call, so Values stays null until the first
                // TransferValue call and then reflects the provider's latest result.
                Values = funcValues_();
                if (value == null) return null;
                string valueString = value.ToString();
                if (valueString == null) return null;
                return Values.ContainsKey(valueString) ? valueString : null;
            }

            /// <inheritdoc/>
            public override int GetHashCode() => base.GetHashCode() ^ funcValues_.GetHashCode();

            /// <inheritdoc/>
            public override bool Equals(object obj) {
                bool resBase = base.Equals(obj);
                if (!resBase) return resBase;
                if (!(obj is OptionSettingTypeFuncList objFuncList)) return false;
                // Equality compares delegate instances; each factory call wraps the caller's
                // function in a new lambda, so two FuncList types are not equal even when built
                // from the same function.
                return objFuncList.funcValues_ == funcValues_;
            }
        }

        /// <summary>
        /// Gets the type of this option.
        /// </summary>
        public abstract string TypeName { get; }

        const string c_ResxName = @"WorkScheduler.Base.General";

        /// <summary>
        /// Format placeholders are the enum type name and then the member name, for example
        /// "EnumPriority.High".
        /// </summary>
        public const string c_DefaultFormatEnumLanguageText = "Enum{0}.{1}";

        /// <summary>Tranfer the specified value to the value supported by this setting type.</summary>
        /// <param name="value">The value.</param>
        /// <returns>The transferred value.</returns>
        public abstract object TransferValue(object value);

        private DataTemplate dataTemplate_;

        /// <summary>Gets resource.</summary>
        /// <returns>The resource.</returns>
        protected virtual ResourceDictionary GetResource() => null;

        /// <summary>Gets data template.</summary>
        /// <returns>The data template.</returns>
        public virtual DataTemplate GetDataTemplate() {
            // The template is looked up once and cached; if the resource is null, the lookup is
            // repeated on each call.
            if (dataTemplate_ == null) {
                var resource = GetResource();
                if (resource != null) {
                    // The template is keyed by TypeName in the resource dictionary, so each
                    // subclass's TypeName must match a key in its resources.
                    dataTemplate_ = (DataTemplate)resource[TypeName];
                }
            }

            return dataTemplate_;
        }

        /// <summary>
        /// Hashing by runtime type only keeps the shared Boolean and String instances
        /// interchangeable with any other instance of their type.
        /// </summary>
        public override int GetHashCode() => GetType().GetHashCode();

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj != null && obj.GetType() == GetType();

        /// <summary>
        /// Keys are the enum member names. Values start as the same names and are replaced with
        /// localized text unless resxName is null or empty.
        /// </summary>
        public static Dictionary<string, string> EnumValuesDict(Type type, string resxName = c_ResxName, string formatLanguageText = c_DefaultFormatEnumLanguageText) {
            Dictionary<string, string> values = [];

            foreach (var val in Enum.GetValues(type)) {
                var key = val?.ToString();
                if (key is not null) {
                    // Enum members that share a numeric value repeat the same name here; it is
                    // kept once.
                    values.TryAdd(key, key);
                }
            }
            
            if (!string.IsNullOrEmpty(resxName)) {
                IDictionary<string, string> dict = values;
                UpdateEnumLanguageText(type, ref dict, resxName, formatLanguageText);
            }

            return values;
        }

        public static void UpdateEnumLanguageText(Type type, ref IDictionary<string, string> dict, string resxName = c_ResxName, string formatLanguageText = c_DefaultFormatEnumLanguageText) {
            if (dict is null) return;
            // The keys are copied to a list first because assigning through the indexer while
            // enumerating Keys would invalidate the enumerator.
            foreach (var key in dict.Keys.ToList()) {
                dict[key] = ResManager.GetLanguageText(resxName, string.Format(formatLanguageText, type.Name, key));
            }
        }

        /// <summary>
        /// The Boolean and String types carry no state, so a single shared instance is returned for
        /// each.
        /// </summary>
        private readonly static OptionSettingTypeBoolean boolean_ = new OptionSettingTypeBoolean();

        public static OptionSettingType Boolean() => boolean_;

        private static readonly OptionSettingTypeString string_ = new OptionSettingTypeString();

        public static OptionSettingType String() => string_;

        public static OptionSettingType Number(double min, double max) => new OptionSettingTypeNumber(min, max);

        public static OptionSettingType List(Dictionary<string, string> values)
            => new OptionSettingTypeList(values);

        
        /// <summary>
        /// The names act as both key and display text; a duplicate name makes ToDictionary throw.
        /// </summary>
        public static OptionSettingType List(IEnumerable<string> values)
            => new OptionSettingTypeList(values.ToDictionary(x=>x, x=>x));

        /// <summary>
        /// The caller's dictionary is copied on every evaluation, so later changes to it are not
        /// seen until the next TransferValue call.
        /// </summary>
        public static OptionSettingType FuncList(Func<IDictionary<string, string>> values)
            => new OptionSettingTypeFuncList(()=>values().ToDictionary(x=>x.Key, x=>x.Value));

        public static OptionSettingType FuncList(Func<IEnumerable<string>> values)
            => new OptionSettingTypeFuncList(() => values().ToDictionary(x => x, x => x));

        public static OptionSettingType ListEnum<T>() where T : struct, IConvertible {
            // The struct and IConvertible constraint still admits non-enum types, so this runtime
            // check is required.
            if (typeof(T).GetTypeInfo().IsEnum) {
                return List(EnumValuesDict(typeof(T), c_ResxName, c_DefaultFormatEnumLanguageText));
            }

            throw new ArgumentException("T must be an enumerated type");
        }

        /// <summary>
        /// The empty resource name skips localization, so the displayed text is the member name
        /// itself.
        /// </summary>
        public static OptionSettingType ListEnumSimple<T>() where T : struct, IConvertible {
            if (typeof(T).GetTypeInfo().IsEnum) {
                return List(EnumValuesDict(typeof(T), string.Empty, c_DefaultFormatEnumLanguageText));
            }

            throw new ArgumentException("T must be an enumerated type");
        }
    }
}
