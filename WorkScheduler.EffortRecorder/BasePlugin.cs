/*
 * Registers the effort recorder plugin's option settings and exporters with the application, and
 * removes the exporters again in Deregister. Register fills the configuration's default option
 * settings, all in one group and each with a description looked up from the resource file. It adds
 * a connection string only if none exists and rewrites two older stored values. It then creates
 * three exporters through the container and hands them to the export provider proxy, and the
 * online one also to the synchronization proxy. The instances live in static fields shared by all
 * BasePlugin objects, and Deregister reads those fields to undo the registration.
 */
using System;
using System.Linq;
using WorkScheduler.EffortRecorder.Export;
using WorkScheduler.Base;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;

namespace WorkScheduler.EffortRecorder
{
    /// <summary>
    /// Registers the option settings, the default connection string and the three exporters; the
    /// online exporter is also registered as a synchronization provider.
    /// </summary>
    public class BasePlugin : IBasePlugin
    {
        /// <summary>
        /// Resource name that GetSettingDescription passes to ResManager for every setting and
        /// group description.
        /// </summary>
        public const string c_ResxName = "WorkScheduler.EffortRecorder.General";

        public const double c_ZeroDouble = 0.0;

        /// <summary>
        /// Name and number of the one option setting group that every setting registered below
        /// belongs to.
        /// </summary>
        private const string c_Group_EffortRecorder = "EffortRecorder";
        private const int c_GroupNo_EffortRecorder = 100;

        /// <summary>
        /// Static, so the instances are shared across BasePlugin objects; each Register replaces
        /// them, and Deregister removes whichever instances the fields hold at that time.
        /// </summary>
        private static Export.EffortRecorder _effortRecorder;
        private static EffortRecorderOnline _effortRecorderOnline;
        private static EffortRecorderOverview _effortRecorderOverview;

        /// <summary>
        /// Descriptions come from the resource file under the key "Settings." plus the setting
        /// name.
        /// </summary>
        private static string GetSettingDescription(string setting) => ResManager.GetLanguageText(c_ResxName, "Settings." + setting);

        /// <summary>
        /// Adds defaults to DefaultOptionSettings each time it runs; only the connection string and
        /// the two rewrites check the stored configuration first.
        /// </summary>
        public void Register()
        {
            // SortOrder uses pre-increment, so the first setting of a block gets its base plus
            // one, e.g. 1 for IgnoreCertificateError here and 21 for CostTypeGuid below.
            int sortOrder = 0;

            // The configuration is taken from the container on each call rather than kept in a
            // field.
            IApplicationConfiguration appConfig = SimpleIoc.Default.GetInstance<IApplicationConfiguration>();
            // The group's description is read under the key "Settings.Group.EffortRecorder".
            OptionSettingGroup group = new OptionSettingGroup(c_GroupNo_EffortRecorder, c_Group_EffortRecorder) { Description = GetSettingDescription("Group.EffortRecorder") };

            // Sort orders restart at fixed bases (0, 20, 30, 40, 50) so each block keeps its place
            // in the settings list however many entries the block before it holds.
            sortOrder = 0;
            // Boolean defaults are stored as the text of bool.ToString(), "False" or "True"; this
            // first block takes sort orders 1 to 9.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.IgnoreCertificateError", false.ToString(), OptionSettingType.Boolean()) { Description = GetSettingDescription("EffortRecorderOnline.IgnoreCertificateError"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.DeleteNotUsedElements", false.ToString(), OptionSettingType.Boolean()) { Description = GetSettingDescription("EffortRecorderOnline.DeleteNotUsedElements"), SortOrder = ++sortOrder, Group = group });
            // Settings marked IsExtended differ from the plain ones only by that flag, which is
            // set on some entries of this block and not on others.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.RequestUrl", "_vti_bin/beltaTorEffortRecorderService/beltaTorEffortRecorderService.svc/GetEffortRecorderItemsJS") { Description = GetSettingDescription("EffortRecorderOnline.RequestUrl"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.ShowResourceGroupTask", false.ToString(), OptionSettingType.Boolean()) { Description = GetSettingDescription("EffortRecorderOnline.ShowResourceGroupTask"), SortOrder = ++sortOrder, Group = group });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.ShowErrorOnUnknownProjectAndTask", true.ToString(), OptionSettingType.Boolean()) { Description = GetSettingDescription("EffortRecorderOnline.ShowErrorOnUnknownProjectAndTask"), SortOrder = ++sortOrder, Group = group });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.AveragingWorkHour", false.ToString(), OptionSettingType.Boolean()) { Description = GetSettingDescription("EffortRecorderOnline.AveragingWorkHour"), SortOrder = ++sortOrder, Group = group });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.UseCommentForGroupProjectAndTask", false.ToString(), OptionSettingType.Boolean()) { Description = GetSettingDescription("EffortRecorderOnline.UseCommentForGroupProjectAndTask"), SortOrder = ++sortOrder, Group = group });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.ExtraInformationNames", "Flextime|Holiday; d.") { Description = GetSettingDescription("EffortRecorderOnline.ExtraInformationNames"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            // The key starts with "EffortRecorder." rather than "EffortRecorderOnline."; it
            // matches SettingHomeOfficeComment, which the exporter reads once in its constructor
            // as the comment for home-office periods.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorder.HomeOfficeComment", "HO") { Description = GetSettingDescription("EffortRecorder.HomeOfficeComment"), SortOrder = ++sortOrder, Group = group, IsExtended = true });

            // The connection string is only added when missing, so a user-edited entry is never
            // overwritten on registration.
            if (!appConfig.ConnectionStrings.Contains("EffortRecorderOnline"))
            {
                // The last argument is true for this entry; what it controls depends on
                // ConStringSetting.
                appConfig.ConnectionStrings.Add(new ConStringSetting("EffortRecorderOnline", "Data Source=project-server.example;User ID=;Password=", "System.Data.SqlClient", true));
            }

            // The cost type block takes sort orders 21 and 22.
            sortOrder = 20;

            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.CostTypeGuid", "GUID") { Description = GetSettingDescription("EffortRecorderOnline.CostTypeGuid"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.CostTypeName", "Name") { Description = GetSettingDescription("EffortRecorderOnline.CostTypeName"), SortOrder = ++sortOrder, Group = group, IsExtended = true });

            // The project number block takes sort orders 31 to 34.
            sortOrder = 30;

            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.ProjectNumberUrl", "_vti_bin/beltaTorEffortRecorderService/beltaTorEffortRecorderService.svc/PutAttendance") { Description = GetSettingDescription("EffortRecorderOnline.ProjectNumberUrl"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.ProjectNumberGuid", "GUID") { Description = GetSettingDescription("EffortRecorderOnline.ProjectNumberGuid"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.ProjectNumberNo", "Name|< /") { Description = GetSettingDescription("EffortRecorderOnline.ProjectNumberNo"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.ProjectNumberName", "Name") { Description = GetSettingDescription("EffortRecorderOnline.ProjectNumberName"), SortOrder = ++sortOrder, Group = group, IsExtended = true });

            // Stored values still equal to "Name|0-6" are rewritten to the current default "Name|<
            // /"; any other user value is kept.
            if (appConfig.GetOptionAsString("EffortRecorderOnline.ProjectNumberNo", out string identifier) && (identifier == "Name|0-6"))
            {
                // Unlike the defaults above, SetOption changes the stored value itself. Because of
                // that, a user who still has the old text gets the new one without editing it.
                appConfig.SetOption("EffortRecorderOnline.ProjectNumberNo", "Name|< /");
            }

            // Likewise "Name|8" is rewritten to plain "Name", and other values are left alone.
            if (appConfig.GetOptionAsString("EffortRecorderOnline.ProjectNumberName", out identifier) && (identifier == "Name|8"))
            {
                // Same rewrite as above for the project name; the check runs only when
                // GetOptionAsString reports that a value was found.
                appConfig.SetOption("EffortRecorderOnline.ProjectNumberName", "Name");
            }

            // The task block takes sort orders 41 to 46, so TaskDefaultChildGuid ends up at 46.
            sortOrder = 40;

            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.TaskUrl", "_vti_bin/beltaTorEffortRecorderService/beltaTorEffortRecorderService.svc/PutTaskHour") { Description = GetSettingDescription("EffortRecorderOnline.TaskUrl"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.TaskGuid", "GUID") { Description = GetSettingDescription("EffortRecorderOnline.TaskGuid"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.TaskChildGuid", "ChildGUID") { Description = GetSettingDescription("EffortRecorderOnline.TaskChildGuid"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.TaskNo", "") { Description = GetSettingDescription("EffortRecorderOnline.TaskNo"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            // Together with the lazily built list below, this is the last task setting, so adding
            // a task setting means choosing a number that stays below the next base of 50.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.TaskName", "Name") { Description = GetSettingDescription("EffortRecorderOnline.TaskName"), SortOrder = ++sortOrder, Group = group, IsExtended = true });
            // The choice list is built lazily from the active cost type provider, keyed by Guid
            // text; with no provider active, opening the list throws instead of showing an empty
            // list.
            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.TaskDefaultChildGuid", Guid.Empty.ToString(), () => SimpleIoc.Default.GetInstance<IPluginProxy<ICostTypeProvider>>().Current?.CostTypes.ToDictionary(x => x.Guid.ToString(), x => x.Description) ?? throw new InvalidOperationException("Not cost type provider are activated")) { Description = GetSettingDescription("EffortRecorderOnline.TaskDefaultChildGuid"), SortOrder = ++sortOrder, Group = group, IsExtended = true });

            // The close block holds a single setting with sort order 51.
            sortOrder = 50;

            appConfig.DefaultOptionSettings.Add(new OptionSetting("EffortRecorderOnline.CloseUrl", "_vti_bin/beltaTorEffortRecorderService/beltaTorEffortRecorderService.svc/PutResourceBooking") { Description = GetSettingDescription("EffortRecorderOnline.CloseUrl"), SortOrder = ++sortOrder, Group = group, IsExtended = true });

            // The exporters are kept in static fields so that Deregister can remove the same
            // instances that were registered here.
            IPluginProxy<IExportProvider> plugin = SimpleIoc.Default.GetInstance<IPluginProxy<IExportProvider>>();

            // CreateInstance builds a new exporter with its constructor dependencies taken from
            // the container. The exporter's constructor reads GeneralExport.MakeTimesForLaw and
            // the home-office comment from the configuration, which is why it is created after the
            // defaults are added.
            _effortRecorder = SimpleIoc.Default.CreateInstance<Export.EffortRecorder>();
            // The same proxy takes all three exporters in turn.
            plugin.Register(_effortRecorder);

            // This instance is registered twice: here as an export provider and at the end as a
            // synchronization provider.
            _effortRecorderOnline = SimpleIoc.Default.CreateInstance<EffortRecorderOnline>();
            plugin.Register(_effortRecorderOnline);

            // The overview exporter is registered only as an export provider.
            _effortRecorderOverview = SimpleIoc.Default.CreateInstance<EffortRecorderOverview>();
            plugin.Register(_effortRecorderOverview);

            // The online exporter is registered with both proxies, so Deregister must remove it
            // from both.
            SimpleIoc.Default.GetInstance<IPluginProxy<IExportSynchronizationProvider>>().Register(_effortRecorderOnline);
        }

        /// <summary>
        /// Each exporter is removed only if it was created, so calling this before Register or
        /// after a partial Register does not pass null to the proxy.
        /// </summary>
        public void Deregister()
        {
            // The proxy is resolved again from the container, since Register keeps no reference to
            // it.
            IPluginProxy<IExportProvider> plugin = SimpleIoc.Default.GetInstance<IPluginProxy<IExportProvider>>();

            // Each removal passes the exact instance stored by Register, so removal by identity
            // matches what was added.
            if (_effortRecorder != null) plugin.Deregister(_effortRecorder);
            if (_effortRecorderOnline != null) plugin.Deregister(_effortRecorderOnline);
            if (_effortRecorderOverview != null) plugin.Deregister(_effortRecorderOverview);

            // The synchronization proxy only ever received the online exporter, so that is the
            // only instance removed from it.
            IPluginProxy<IExportSynchronizationProvider> online = SimpleIoc.Default.GetInstance<IPluginProxy<IExportSynchronizationProvider>>();

            // The static fields are not set back to null, so after Deregister they still hold the
            // instances, and a later call would pass them to both proxies again.
            if (_effortRecorderOnline != null) online.Deregister(_effortRecorderOnline);
        }
    }
}
