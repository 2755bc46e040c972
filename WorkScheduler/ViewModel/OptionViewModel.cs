/*
 * Backs the options window. Each configured option becomes an editable item with a localized
 * description and group, and known option names also get a list of allowed values; connection
 * strings are copied into editable items. Save writes every item back into the application
 * configuration, persists it and sends ShowViewClose(true). Cancel sends ShowViewClose(false), and
 * neither message carries an ident code. The autostart command acts through AutoStarter at once,
 * outside Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Notification;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.Controls;
using WorkScheduler.Model;
using WorkScheduler.Util;

namespace WorkScheduler.ViewModel
{
    internal class OptionViewModel : ViewModelBase
    {
        protected IMessenger Messenger { get; private set; }

        protected IApplicationConfiguration AppConfig { get; private set; }
        protected IPluginProxy<IDataProvider> DataProvider { get; private set; }
        protected IPluginProxy<IExportProvider> ExportProvider { get; private set; }
        protected IPluginProxy<IExportSynchronizationProvider> ExportSynchronization { get; private set; }
        protected IPluginProxy<ICostUnitProvider> CostUnitProvider { get; private set; }
        protected IPluginProxy<IFavouriteProvider> FavouriteProvider { get; private set; }
        protected IPluginProxy<ICostTypeProvider> CostTypeProvider { get; private set; }

        [PreferredConstructor]
        public OptionViewModel(IMessenger messenger, IApplicationConfiguration appConfig, IPluginProxy<IDataProvider> dataProvider,
            IPluginProxy<IExportProvider> exportProvider, IPluginProxy<IExportSynchronizationProvider> exportSynchronization,
            IPluginProxy<ICostUnitProvider> costUnitProvider, IPluginProxy<IFavouriteProvider> favouriteProvider, IPluginProxy<ICostTypeProvider> costTypeProvider)
        {
            Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            ExportProvider = exportProvider ?? throw new ArgumentNullException(nameof(exportProvider));
            ExportSynchronization = exportSynchronization ?? throw new ArgumentNullException(nameof(exportSynchronization));
            CostUnitProvider = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));
            FavouriteProvider = favouriteProvider ?? throw new ArgumentNullException(nameof(favouriteProvider));
            CostTypeProvider = costTypeProvider ?? throw new ArgumentNullException(nameof(costTypeProvider));

            CreateCommands();

            var settings = new List<OptionSettingItem>();
            foreach (var setting in AppConfig.OptionSettings)
            {
                // An explicit description wins; otherwise the text is looked up by name. For
                // example, an ungrouped setting named LogLevel uses the keys
                // Option.Settings.LogLevel and Option.Settings.Group.None.
                var item = new OptionSettingItem(setting)
                {
                    Description = setting.Description ?? ResManager.GetLanguageText("WorkScheduler.General", "Option.Settings." + setting.Name),
                    GroupDescription = setting.Group?.Description ?? ResManager.GetLanguageText("WorkScheduler.General", "Option.Settings.Group." + (setting.Group?.Name ?? "None"))
                };
                // Known option names get a choice list: the plugin names of the matching provider,
                // or the enum member names for LogLevel and ViewMode. Any other name gets no
                // values here.
                switch (item.Name)
                {
                    case "DataProvider":
                        item.SetValues(DataProvider.Elements.Select(x => x.PluginName));
                        break;
                    case "LogLevel":
                        item.SetValues(((LogLevel[])Enum.GetValues(typeof(LogLevel))).Select(x => x.ToString()));
                        break;
                    case "ExportType":
                        item.SetValues(ExportProvider.Elements.Select(x => x.PluginName));
                        break;
                    case "ExportSynchronizationType":
                        item.SetValues(ExportSynchronization.Elements.Select(x => x.PluginName));
                        break;
                    case "ViewMode":
                        item.SetValues(((SchedulerViewMode[])Enum.GetValues(typeof(SchedulerViewMode))).Select(x => x.ToString()));
                        break;
                    case "CostUnit":
                        item.SetValues(CostUnitProvider.Elements.Select(x => x.PluginName));
                        break;
                    case "CostType":
                        item.SetValues(CostTypeProvider.Elements.Select(x => x.PluginName));
                        break;
                    case "Favourite":
                        item.SetValues(FavouriteProvider.Elements.Select(x => x.PluginName));
                        break;
                    // The five cost unit options each get a dictionary built from the current cost
                    // unit provider, assigned to Values directly instead of through SetValues.
                    case "CostUnitDefault":
                        item.Values = CostUnitProvider.Current.ToCostUnitDictionary();
                        break;
                    case "CostUnitGeneral":
                        item.Values = CostUnitProvider.Current.ToCostUnitDictionary();
                        break;
                    case "CostUnitHoliday":
                        item.Values = CostUnitProvider.Current.ToCostUnitDictionary();
                        break;
                    case "CostUnitCompensatoryTimeOff":
                        item.Values = CostUnitProvider.Current.ToCostUnitDictionary();
                        break;
                    case "CostUnitIll":
                        item.Values = CostUnitProvider.Current.ToCostUnitDictionary();
                        break;
                    default:
                        break;
                }
                settings.Add(item);
            }
            Settings = settings;

            // Entries with a null or empty name are dropped after projection, so they are neither
            // shown nor written back on Save.
            ConStrings = new List<ConStringItem>(from x in appConfig.ConnectionStrings
                                                 select new ConStringItem(x.Name, x.ConnectionString, x.ProviderName, x.PasswordEncrypted) 
                                                 into x where !string.IsNullOrEmpty(x.Name) select x);
        }

        public string GetTitle()
        {
            return ResManager.GetLanguageText("WorkScheduler.General", "Option.Title");
        }
        
        IList<OptionSettingItem> _settings;
        public IList<OptionSettingItem> Settings
        {
            get { return _settings; }
            private set
            {
                // Notifies only when a different list instance is assigned; edits inside the list
                // raise nothing here.
                if (_settings != value)
                {
                    _settings = value;
                    RaisePropertyChanged(() => Settings);
                }
            }
        }

        IList<ConStringItem> _conStrings;
        public IList<ConStringItem> ConStrings
        {
            get { return _conStrings; }
            private set
            {
                if (_conStrings != value)
                {
                    _conStrings = value;
                    RaisePropertyChanged(() => ConStrings);
                }
            }
        }
        
        private void CreateCommands()
        {
            Save = new DelegateCommand("Speichern", RaiseSave);
            Cancel = new DelegateCommand("Cancel", RaiseCancel);
            Autostart = new DelegateCommand("Autostart", RaiseAutostart);
        }

        public DelegateCommand Save { get; private set; }
        private void RaiseSave(object parameter)
        {
            // If any SetOption or SetConnectionString call throws, AppConfig.Save and the close
            // message are skipped and the exception is shown instead.
            try
            {
                using (OverrideCursor.ShowWaitCursor(false))
                {
                    foreach (var item in Settings)
                    {
                        // Every setting is written, whether or not it was changed.
                        AppConfig.SetOption(item.Name, item.Value);
                    }

                    foreach (var item in ConStrings)
                    {
                        AppConfig.SetConnectionString(item.Name, item.ConnectionString);
                    }

                    AppConfig.Save();

                    // Sent last, so the options view closes only after the configuration has been
                    // saved.
                    Messenger.Send(new ShowViewClose(true));
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        public DelegateCommand Cancel { get; private set; }
        private void RaiseCancel(object parameter)
        {
            try
            {
                // Edits are discarded simply by never being written to AppConfig.
                Messenger.Send(new ShowViewClose(false));
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        
        public DelegateCommand Autostart { get; private set; }
        private void RaiseAutostart(object parameter)
        {
            if (AutoStarter.IsAutoStartEnabled)
            {
                AutoStarter.UnSetAutoStart();
            }
            else
            {
                AutoStarter.SetAutoStart();
            }
            // IsAutostartActive has no field and reads AutoStarter on each get, so bindings must
            // be told to re-read it after the toggle.
            RaisePropertyChanged(() => IsAutostartActive);
        }

        public bool IsAutostartActive
        {
            get { return AutoStarter.IsAutoStartEnabled; }
        }
    }
}
