using System.IO;
using Microsoft.Win32;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Provider;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.Controls;
using WorkScheduler.Data.DataProvider;

namespace WorkScheduler.Util
{
    /// <summary>
    /// Builds the program's services: the core services in SimpleIoc, the configuration, the
    /// built-in providers and the plugins; each proxy's Current is the provider its option names.
    /// </summary>
    public static class Factory
    {
        #region Fields

        private static PluginManager pluginManager_;
        private static ApplicationConfiguration configuration_;
        private static FileLogProvider logProvider_;

        /// <summary>
        /// The option that names the current provider of each proxy, and how a provider is opened.
        /// </summary>
        private static readonly List<(string Option, Func<IPlugin, bool> Select)> currentOptions_ = new();

        #endregion

        #region Start and shutdown

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Core services, configuration, the callback (the program's own registrations), the
        /// plugins, then the current providers.
        /// </summary>
        public static void InitializeFactory(Action configure)
        {
            var ioc = SimpleIoc.Default;
            var appInformation = new AppInformation();
            ioc.Register<IAppInformation>(appInformation);
            // The log file sits in the log location from AppInformation and is opened before
            // anything else, so every later step can write to it.
            logProvider_ = new FileLogProvider(Path.Combine(appInformation.LogLocation, "WorkScheduler.log"));
            ioc.Register<ILogProvider>(logProvider_);
            // The proxy wraps the same file log provider and is registered under its own type, for
            // classes that ask for LogProviderProxy.
            var logProxy = new LogProviderProxy(logProvider_);
            ioc.Register(logProxy);
            ioc.Register<IMessenger, Messenger>();
            ioc.Register<ObsoleteMessage>();
            ioc.Register<AutoUpdater>();

            // Each proxy is registered as IPluginProxy<T>. Only the returned ones get built-in
            // providers below; the report and project proxies get none here.
            var logs = RegisterProxy<ILogProvider, BasePluginProxy<ILogProvider>>();
            var data = RegisterProxy<IDataProvider, BasePluginProxy<IDataProvider>>();
            var costUnits = RegisterProxy<ICostUnitProvider, CostUnitProxy>();
            var costTypes = RegisterProxy<ICostTypeProvider, CostTypeProxy>();
            var favourites = RegisterProxy<IFavouriteProvider, FavouriteProxy>();
            var exports = RegisterProxy<IExportProvider, MonthExportProxy>();
            var synchronizations = RegisterProxy<IExportSynchronizationProvider, ExportSynchronizationProxy>();
            RegisterProxy<IExportReportProvider, ReportExportProxy>();
            RegisterProxy<IExportProjectProvider, ProjectProxy>();
            // The log proxy's only built-in element is the file log provider.
            logs.Register(logProvider_);

            // The configuration as it was stored before the data file: LiteDB's upgrade of an old
            // file takes it over from here.
            var xmlConfiguration = new ApplicationConfiguration(new XMLApplicationConfigurationStorage(logProvider_, appInformation));
            xmlConfiguration.Load();
            ioc.Register<IApplicationConfiguration>(xmlConfiguration);

            var liteDB = ioc.CreateInstance<LiteDBDataProvider>();
            ((IDataProvider)liteDB).ReadDBFile();
            data.Register(liteDB);
            data.Register(ioc.CreateInstance<XMLDataProvider>());
            costUnits.Register(liteDB);
            costUnits.Register(ioc.CreateInstance<XMLCostUnitProvider>());
            costTypes.Register(liteDB);
            favourites.Register(liteDB);
            favourites.Register(ioc.CreateInstance<XMLFavouriteProivder>());
            synchronizations.Register(new EmptyExportProvider());

            // From here on, options are stored in the LiteDB provider.
            configuration_ = new ApplicationConfiguration(liteDB);
            configuration_.Load();
            ioc.Register<IApplicationConfiguration>(configuration_);

            // Clearing keeps one entry per option if the factory is set up again.
            currentOptions_.Clear();
            // The log, report and project proxies have no entry, so changing their options
            // switches nothing.
            currentOptions_.Add((nameof(Settings.DataProvider), p => Select(data, p, x => x.ReadDBFile())));
            currentOptions_.Add((nameof(Settings.CostUnit), p => Select(costUnits, p, x => x.Load())));
            currentOptions_.Add((nameof(Settings.CostType), p => Select(costTypes, p, x => x.Load())));
            currentOptions_.Add((nameof(Settings.Favourite), p => Select(favourites, p, x => x.Load())));
            currentOptions_.Add((nameof(Settings.ExportType), p => Select(exports, p, null)));
            currentOptions_.Add((nameof(Settings.ExportSynchronizationType), p => Select(synchronizations, p, null)));
            // Cost units are selected before the migration, which moves old cost units into the
            // current provider. No defaults exist yet, so an empty option falls back to the
            // proxy's Current. When that is null, nothing is selected.
            SelectCurrent(costUnits, nameof(Settings.CostUnit), x => x.Load());

            // The migration runs before the defaults are added and before the change handler is
            // attached, so what it writes switches no provider.
            MigrateOldConfiguration(logProxy, appInformation, costUnits);
            AddDefaultOptions(configuration_);
            configure?.Invoke();

            // Plugins are loaded before the selection below, so an option may name a plugin's
            // provider.
            pluginManager_ = new PluginManager(logProvider_);
            pluginManager_.LoadPlugins();

            SelectCurrent(data, nameof(Settings.DataProvider), x => x.ReadDBFile());
            SelectCurrent(costUnits, nameof(Settings.CostUnit), x => x.Load());
            SelectCurrent(costTypes, nameof(Settings.CostType), x => x.Load());
            SelectCurrent(favourites, nameof(Settings.Favourite), x => x.Load());
            // With no open action, export and synchronization providers are only made current.
            SelectCurrent(exports, nameof(Settings.ExportType), null);
            SelectCurrent(synchronizations, nameof(Settings.ExportSynchronizationType), null);
            SetLogLevel();
            // The handler is attached last, so nothing during startup triggers it.
            configuration_.SettingChanged += Configuration_SettingChanged;

            // This is set only when every step has succeeded. If a step throws, ShutdownFactory
            // does nothing.
            IsInitialized = true;
        }

        /// <summary>
        /// Takes the plugins back and saves the configuration.
        /// </summary>
        public static void ShutdownFactory()
        {
            if (!IsInitialized) return;
            // This is cleared first, so a second call returns at once even if Save throws.
            IsInitialized = false;
            pluginManager_?.UnloadPlugins();
            configuration_?.Save();
            SimpleIoc.Default.GetInstance<AutoUpdater>().Dispose();
        }

        #endregion

        /// <summary>
        /// A file dialog for the files of the data providers (and exported XML).
        /// </summary>
        public static OpenFileDialog CreateProviderOpenFileDialog()
        {
            var providers = SimpleIoc.Default.GetInstance<IPluginProxy<IDataProvider>>().Elements;
            // For example, a provider "A" with Extension ".db" gives "A (*.db)|*.db", and XML is
            // appended as the last filter.
            var filter = string.Join("|", providers.Select(x => $"{x.PluginName} (*{x.Extension})|*{x.Extension}"));
            return new OpenFileDialog { Filter = filter + "|XML (*.xml)|*.xml", CheckFileExists = true };
        }

        #region Providers

        private static TProxy RegisterProxy<T, TProxy>() where T : class, IPlugin where TProxy : BasePluginProxy<T>, new()
        {
            var proxy = new TProxy();
            SimpleIoc.Default.Register<IPluginProxy<T>>(proxy);
            return proxy;
        }

        /// <summary>
        /// Opens the provider that the option names and makes it current.
        /// </summary>
        private static void SelectCurrent<T>(BasePluginProxy<T> proxy, string option, Action<T> open) where T : class, IPlugin
        {
            var name = configuration_.GetOptionAsString(option);
            // An option that names no element keeps the current provider. If there is none,
            // nothing changes.
            var element = proxy.Elements.FirstOrDefault(x => x.PluginName == name) ?? proxy.Current;
            if (element == null) return;
            // When open is given, it runs even for the provider that is already current, so that
            // provider is read again.
            if (!ReferenceEquals(element, proxy.Current) || open != null)
                open?.Invoke(element);
            proxy.Current = element;
        }

        private static bool Select<T>(BasePluginProxy<T> proxy, IPlugin plugin, Action<T> open) where T : class, IPlugin
        {
            // Gives false, without opening anything, for a plugin that is not a T or not
            // registered in this proxy.
            if (plugin is not T element || !proxy.Elements.Contains(element)) return false;
            open?.Invoke(element);
            proxy.Current = element;
            return true;
        }

        /// <summary>
        /// A changed provider option opens that provider and makes it current.
        /// </summary>
        private static void Configuration_SettingChanged(object sender, SettingEventArgs e)
        {
            // A provider that fails to open is shown to the user; the exception is not passed on
            // to the code that changed the setting.
            try
            {
                if (e.SettingName == nameof(Settings.LogLevel))
                    SetLogLevel();
                foreach (var (option, select) in currentOptions_.Where(x => x.Option == e.SettingName))
                {
                    // The first provider with that name across all proxies is taken. Select
                    // ignores it unless it belongs to this option's proxy.
                    var plugin = AllProviders().FirstOrDefault(x => x.PluginName == e.NewValue);
                    if (plugin != null)
                        select(plugin);
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        private static IEnumerable<IPlugin> AllProviders()
        {
            var ioc = SimpleIoc.Default;
            return ioc.GetInstance<IPluginProxy<IDataProvider>>().Elements.Cast<IPlugin>()
                .Concat(ioc.GetInstance<IPluginProxy<ICostUnitProvider>>().Elements)
                .Concat(ioc.GetInstance<IPluginProxy<ICostTypeProvider>>().Elements)
                .Concat(ioc.GetInstance<IPluginProxy<IFavouriteProvider>>().Elements)
                .Concat(ioc.GetInstance<IPluginProxy<IExportProvider>>().Elements)
                .Concat(ioc.GetInstance<IPluginProxy<IExportSynchronizationProvider>>().Elements);
        }

        #endregion

        #region Configuration

        private static void SetLogLevel()
        {
            // A name that does not parse keeps the current level. A numeric string parses too,
            // even outside the defined values.
            if (Enum.TryParse(configuration_.GetOptionAsString(nameof(Settings.LogLevel)), out LogLevel level))
                logProvider_.MinLogLevel = level;
        }

        /// <summary>
        /// Moves the cost units, options and connection strings of the old configuration file
        /// (once) into the current stores.
        /// </summary>
        private static void MigrateOldConfiguration(LogProviderProxy logProxy, IAppInformation appInformation, IPluginProxy<ICostUnitProvider> costUnits)
        {
            // A failed migration is only logged, and startup goes on with the current stores.
            try
            {
                var manager = new KonfigurationManager(logProxy, appInformation, appInformation.DataLocation);
                manager.LoadKonfigruation();
                manager.TransferConfigToNewProvider(configuration_, costUnits, appInformation);
            }
            catch (Exception exc)
            {
                logProxy.WriteError(exc);
            }
        }

        /// <summary>
        /// The program's own options with their defaults.
        /// </summary>
        private static void AddDefaultOptions(IApplicationConfiguration configuration)
        {
            var boolean = OptionSettingType.Boolean();
            var defaults = new List<OptionSetting>
            {
                new(nameof(Settings.DataProvider), nameof(LiteDBDataProvider)),
                new(nameof(Settings.CostUnit), nameof(LiteDBDataProvider)),
                new(nameof(Settings.CostType), nameof(LiteDBDataProvider)),
                new(nameof(Settings.Favourite), nameof(LiteDBDataProvider)),
                new(nameof(Settings.ExportType), string.Empty),
                new(nameof(Settings.ExportSynchronizationType), nameof(EmptyExportProvider)),
                new(nameof(Settings.LogLevel), nameof(LogLevel.Warning)),
                new(nameof(Settings.CostUnitDefault), "000000"),
                new(nameof(Settings.CostUnitHoliday), "000000"),
                new(nameof(Settings.CostUnitIll), "000000"),
                new(nameof(Settings.CostUnitCompensatoryTimeOff), "000000"),
                new(nameof(Settings.CompensatoryTimeOffComment), "Zeitausgleich"),
                new(nameof(Settings.ChildSickComment), "Kind krank"),
                new(nameof(Settings.GranularityTimeItem), "15", OptionSettingType.Number(1, 60)),
                new(nameof(Settings.SchedulerWeekday), "WorkWeek", OptionSettingType.ListEnumSimple<SchedulerViewMode>()),
                new(nameof(Settings.SynchronizationActivated), "False", boolean),
                new(nameof(Settings.SynchronizationLastDayActivated), "False", boolean),
                new(nameof(Settings.AutoScrollView), "True", boolean),
                new(nameof(Settings.DeactivateAutoTimeset), "False", boolean),
                new(nameof(Settings.MaxHourForSwitchingNewDay), "4", OptionSettingType.Number(0, 23)),
                new(nameof(Settings.StartStopTimeoffset), "00:00:00"),
                new(nameof(Settings.StatusMessageExceedingRelateEntirePeriod), "False", boolean),
                new(nameof(Settings.StatusMessageExceedingMonthlyWorkingTime), "False", boolean),
                new(nameof(Settings.StatusMessageExceedingWeeklyWorkingTime), "False", boolean),
                new(nameof(Settings.StatusMessageExceedingDailyWorkingTime), "False", boolean),
                new(nameof(Settings.StatusMessageExceedingLegalWorkingTime), "False", boolean),
                new(nameof(Settings.CompensatoryTimeOfAsHolidayForWorkingTimes), "False", boolean),
                new(nameof(Settings.UseCommentForGrouping), "False", boolean),
                new(nameof(Settings.ProjectOverviewProjectFilter), string.Empty),
                new(nameof(Settings.FullHomeofficeDayQuota), "50", OptionSettingType.Number(0, 100)),
                new(ExportHelper.SettingMakeTimesForLaw, "False", boolean),
                new(ExportHelper.SettingIgnoreCommentForExportProjectRegexFilter, string.Empty),
            };
            // DayOfWeek starts at Sunday. Monday to Friday default to 8 hours, Saturday and Sunday
            // to 0, and every day starts at 08:00.
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                bool workday = day != DayOfWeek.Saturday && day != DayOfWeek.Sunday;
                defaults.Add(new OptionSetting("WorkHour" + day, workday ? "8" : "0", OptionSettingType.Number(0, 24)));
                defaults.Add(new OptionSetting("StartingWork" + day, "08:00:00"));
            }

            // SortOrder follows list order and starts at 1. The 32 fixed options take 1 to 32,
            // then WorkHourSunday is 33 and StartingWorkSaturday is 46.
            int sortOrder = 0;
            foreach (var option in defaults)
            {
                option.SortOrder = ++sortOrder;
                configuration.DefaultOptionSettings.Add(option);
            }
        }

        #endregion
    }
}
