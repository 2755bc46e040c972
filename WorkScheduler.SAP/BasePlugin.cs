/*
 * Registers the SAP plugin. Register adds a fixed set of default option settings, all in one SAP
 * group, to the application configuration that it resolves from SimpleIoc. It then creates an
 * export provider and a project-number provider and hands each one to its plugin proxy. Deregister
 * takes those two providers back out through the static fields that Register filled. If Register
 * never ran, Deregister only resolves the proxies. Setting descriptions and other texts come
 * through ResManager from the resource set named by c_ResxName.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.SAP.Export;

namespace WorkScheduler.SAP
{
    public class BasePlugin : IBasePlugin
    {
        /// <summary>
        /// Resource set name used for every text lookup in this class; it is public, so code
        /// outside this class can read it too.
        /// </summary>
        public const string c_ResxName = "WorkScheduler.SAP.General";

        private const string c_Group_SAP = "SAP";
        /// <summary>
        /// Passed with c_Group_SAP to the single OptionSettingGroup that every SAP setting below
        /// shares.
        /// </summary>
        private const int c_GroupNo_SAP = 120;

        /// <summary>
        /// Static, so one reference is shared by all BasePlugin instances. Register overwrites it
        /// with a newly created provider on each call, and Deregister removes the instance stored
        /// last. It stays null until Register runs, which Deregister checks.
        /// </summary>
        private static SAPExport _sapExport;
        private static SAPProjectNumber _sapProjectNumber;

#pragma warning disable format

        /// <summary>
        /// Choices for the SAPGUI.NumberFormat setting, passed to OptionSettingType.List. The key
        /// is what the setting stores (its default "-" is a key here), and the value is the text
        /// paired with it. Each value's sample number shows the separators: "-" uses periods for
        /// thousands and a comma for decimals, "X" the reverse, and "Y" spaces with a comma.
        /// </summary>
        internal static readonly Dictionary<string, string> numberFormats = new()
        {
            { "-", "  1.234.567,89"},
            { "X", "X 1,234,567.89"},
            { "Y", "Y 1 234 567,89"},
        };

        /// <summary>
        /// Choices for SAPGUI.DateFormat, keyed the same way as numberFormats; the default "1"
        /// pairs with DD.MM.YYYY. Each text begins with its own key, so the key stays visible next
        /// to the pattern.
        /// </summary>
        internal static readonly Dictionary<string, string> dateFormats = new()
        {
            { "1", "1 DD.MM.YYYY" },
            { "2", "2 MM/DD/YYYY" },
            { "3", "3 MM-DD-YYYY" },
            { "4", "4 YYYY.MM.DD" },
            { "5", "5 YYYY/MM/DD" },
            { "6", "6 YYYY-MM-DD" },
            { "7", "7 GYY.MM.DD  (Japanese Date)" },
            { "8", "8 GYY/MM/DD  (Japanese Date)" },
            { "9", "9 GYY-MM-DD  (Japanese Date)" },
            { "A", "A YYYY/MM/DD (Islamic Date 1)" },
            { "B", "B YYYY/MM/DD (Islamic Date 2)" },
            { "C", "C YYYY/MM/DD (Iranian Date)" },
        };

#pragma warning restore format

        /// <summary>
        /// Builds the resource key by prefixing "Settings.", so "Group.SAP" becomes
        /// "Settings.Group.SAP", looked up in the c_ResxName resource set. Unlike GetLanguageText,
        /// it has no empty-string fallback for a null result.
        /// </summary>
        private static string GetSettingDescription(string setting)
        {
            return ResManager.GetLanguageText(c_ResxName, "Settings." + setting);
        }
        public void Register()
        {
            // Counter for SortOrder: each setting takes ++i, so a block's numbering starts at one
            // more than the value i holds before that block.
            var i = 0;

            var appConfig = SimpleIoc.Default.GetInstance<IApplicationConfiguration>();

            // One group object shared by every setting added below, so all of them carry the same
            // Group.
            var grpSAP = new OptionSettingGroup(c_GroupNo_SAP, c_Group_SAP)
            {
                Description = GetSettingDescription("Group.SAP")
            };

            //
            // SAP
            //

            i = 0;
            // First block: i restarts at 0, so these nine settings get SortOrder 1 to 9 in the
            // order they are added. Reordering the Add calls changes their SortOrder values.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPExport.ReceiverCostCenter", "86000___", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPExport.ReceiverCostCenter"),
                SortOrder = ++i,
                Group = grpSAP,
            });
            // The default holds several values separated by "|" in one string setting; it is
            // stored exactly as written.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPExport.AATypeRequiresRecCCtr", "0840|0850|0880", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPExport.AATypeRequiresRecCCtr"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            // Boolean defaults are stored as the string from false.ToString(), i.e. "False",
            // because every OptionSetting default here is passed as a string.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPExport.AveragingWorkHour", false.ToString(), OptionSettingType.Boolean())
            {
                Description = GetSettingDescription("SAPExport.AveragingWorkHour"),
                SortOrder = ++i,
                Group = grpSAP,
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPExport.ShowErrorOnUnknownProjectAndTask", false.ToString(), OptionSettingType.Boolean())
            {
                Description = GetSettingDescription("SAPExport.ShowErrorOnUnknownProjectAndTask"),
                SortOrder = ++i,
                Group = grpSAP,
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPExport.UseCommentForGroupProjectAndTask", false.ToString(), OptionSettingType.Boolean())
            {
                Description = GetSettingDescription("SAPExport.UseCommentForGroupProjectAndTask"),
                SortOrder = ++i,
                Group = grpSAP,
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPProjectNumber.AttendanceAbsencePostfix", "AA", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPProjectNumber.AttendanceAbsencePostfix"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPExport.NetworkNumber", "", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPExport.NetworkNumber"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPExport.ActivityNumber", "<-", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPExport.ActivityNumber"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPExport.AttendanceAbsenceNumber", "</", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPExport.AttendanceAbsenceNumber"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });

            //
            // SAP
            //

            i = 20;
            // Second block: i is set to 20 first, so these settings get SortOrder 21 to 42 in
            // order. Numbers 10 to 20 stay unused, so up to eleven settings can be appended to the
            // first block without their SortOrder overlapping this block.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.OvertimeComment", "U", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.OvertimeComment"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SaveAfterWrite", false.ToString(), OptionSettingType.Boolean())
            {
                Description = GetSettingDescription("SAPGUI.SaveAfterWrite"),
                SortOrder = ++i,
                Group = grpSAP,
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.TrimComment", false.ToString(), OptionSettingType.Boolean())
            {
                Description = GetSettingDescription("SAPGUI.TrimComment"),
                SortOrder = ++i,
                Group = grpSAP,
            });
            // Number(2, 180) gives the setting a numeric type with those two bounds, and the
            // default "5" lies inside them.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.PipeTimeout", "5", OptionSettingType.Number(2, 180))
            {
                Description = GetSettingDescription("SAPGUI.PipeTimeout"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.OutputAllColumns", false.ToString(), OptionSettingType.Boolean())
            {
                Description = GetSettingDescription("SAPGUI.OutputAllColumns"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SAPPersonalNumber", "", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SAPPersonalNumber"),
                SortOrder = ++i,
                Group = grpSAP,
            });
            
            // The SapId settings take element identifiers as default strings. From this one on,
            // each is marked IsExtended like most of the settings in this block.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.TableCat", "tblSAPLCATSTC_CATSD", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.TableCat"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColLinetype", "txtCATSFIELDS-ASTERISK", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColLinetype"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColReceiverCostCenter", "ctxtCATSD-RKOSTL", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColReceiverCostCenter"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColNetwork", "ctxtCATSD-RNPLNR", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColNetwork"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColActivity", "ctxtCATSD-VORNR", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColActivity"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColAttendanceAbsence", "ctxtCATSD-AWART", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColAttendanceAbsence"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColOvertime", "ctxtCATSD-VERSL", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColOvertime"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            // The defaults for Monday to Sunday follow one pattern with DAY1 to DAY7 in weekday
            // order; changing one day's default does not affect the others.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColMonday", "txtCATSD-DAY1", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColMonday"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColTuesday", "txtCATSD-DAY2", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColTuesday"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColWednesday", "txtCATSD-DAY3", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColWednesday"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColThursday", "txtCATSD-DAY4", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColThursday"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColFriday", "txtCATSD-DAY5", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColFriday"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColSaturday", "txtCATSD-DAY6", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColSaturday"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.SapId.ColSunday", "txtCATSD-DAY7", OptionSettingType.String())
            {
                Description = GetSettingDescription("SAPGUI.SapId.ColSunday"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            // The defaults "-" and "1" are keys of numberFormats and dateFormats, the tables these
            // List types are built from; a new default has to be a key of its table too.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.NumberFormat", "-", OptionSettingType.List(numberFormats))
            {
                Description = GetSettingDescription("SAPGUI.NumberFormat"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("SAPGUI.DateFormat", "1", OptionSettingType.List(dateFormats))
            {
                Description = GetSettingDescription("SAPGUI.DateFormat"),
                SortOrder = ++i,
                Group = grpSAP,
                IsExtended = true
            });

            // Providers are created through SimpleIoc.CreateInstance and kept in the static
            // fields, so Deregister can pass the very same instances back to the proxies.
            var expProxy = SimpleIoc.Default.GetInstance<IPluginProxy<IExportProvider>>();
            _sapExport = SimpleIoc.Default.CreateInstance<SAPExport>();
            expProxy.Register(_sapExport);

            // Same pattern for the project-number provider, which goes to the
            // IExportProjectProvider proxy rather than the export proxy.
            var expExtProxy = SimpleIoc.Default.GetInstance<IPluginProxy<IExportProjectProvider>>();
            _sapProjectNumber = SimpleIoc.Default.CreateInstance<SAPProjectNumber>();
            expExtProxy.Register(_sapProjectNumber);
        }

        /// <summary>
        /// Undoes only the provider part of Register; the default option settings added there are
        /// not touched. Each provider is deregistered only if its field is non-null.
        /// </summary>
        public void Deregister()
        {
            var expProxy = SimpleIoc.Default.GetInstance<IPluginProxy<IExportProvider>>();
            if (_sapExport != null)
                expProxy.Deregister(_sapExport);

            var expExtProxy = SimpleIoc.Default.GetInstance<IPluginProxy<IExportProjectProvider>>();
            if (_sapProjectNumber != null)
                expExtProxy.Deregister(_sapProjectNumber);
        }

        /// <summary>
        /// Formats the resource text for key with args through ResManager and turns a null result
        /// into an empty string, so callers can use the result without a null check.
        /// </summary>
        internal static string GetLanguageText(string key, params object[] args)
        {
            return ResManager.GetLanguageTextFormat(c_ResxName, key, args) ?? string.Empty;
        }
    }
}
