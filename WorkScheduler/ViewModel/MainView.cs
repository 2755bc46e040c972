/*
 * Backs the main scheduling window. It loads time entries month by month from the current data
 * provider into one observable collection, writes each tracked edit straight back through
 * SaveElement, and derives worked and target hours for the selected and the current day, week and
 * month. Edits arrive from UI commands, from messenger messages and from an UndefinedTimeItems
 * helper. The helper's callbacks lead into AddedElem, ReplaceElem and the status updates, which
 * keeps the provider, the collection and the PropertyChanged subscriptions in step. Collection
 * changes are meant for the dispatcher thread, so timers and worker tasks post back through
 * DispatcherHelper. Settings are read at startup and on each change notification, and a reading
 * flag stops the property setters from writing them straight back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Common.Auxiliary;
using WorkScheduler.Base.Common.Holidays;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Notification;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.Controls;
using WorkScheduler.Controls.Primitives;
using WorkScheduler.Services;
using WorkScheduler.Util;
using WorkScheduler.Model;

namespace WorkScheduler.ViewModel
{
    /// <summary>
    ///     ViewModel to Main-View
    /// </summary>
    public class MainView : ViewModelBase
    {
        #region Properties

        /// <summary>
        ///     The Name of StringResource perform to this ViewModel
        /// </summary>
        public const string c_ResxName = "WorkScheduler.General";

        /// <summary>
        ///     View is first initialized completely
        /// </summary>
        private bool initialized_;

        /// <summary>
        ///     View read an configuration, disable events, which can cannot use in these state
        /// </summary>
        private bool readConfiguration_;

        /// <summary>
        ///     Perform to Member <see cref="TimeItemTypes"/>
        /// </summary>
        private Dictionary<TimeItemTypes, string> types_;

        /// <summary>
        ///     Perform to Member <see cref="CostUnits" />
        /// </summary>
        private CostUnitBindingList _costUnits;

        /// <summary>
        /// Remark autimateed changes of <see cref="TimeItemTypes.Work"/>
        /// </summary>
        private bool deactivateAutoTimeset_;

        /// <summary>
        ///     Perform to Member <see cref="TimeItems" />
        /// </summary>
        private AdvancedObservableCollection<TimeItem> timeitems_;

        /// <summary>
        ///     CollectionView to Member <see cref="TimeItems" />
        /// </summary>
        private ListCollectionView timeItemsView_;

        /// <summary>
        ///     Timer to trigger the Auto-Timeset
        /// </summary>
        private Timer autoTimesetTimer_;

        /// <summary>
        ///     Timer to trigger the Sync last Day
        /// </summary>
        private Timer setSyncLastDay_;

        /// <summary>
        ///     Save the last Task to a possible cancelation
        /// </summary>
        private Task lastStartetTask_;

        /// <summary>
        ///     Perform to Member <see cref="SelectedTimeItem" />
        /// </summary>
        private TimeItem selectedTimeItem_;

        /// <summary>
        /// Synchronized element, for the opend unlimited time item
        /// </summary>
        private UndefinedTimeItems undefinedTimeItems_;

        /// <summary>
        /// Message for unfinished breaks
        /// </summary>
        private string lastUnfishedBreaksMessage_;

        /// <summary>
        ///     Perform to Member <see cref="SelectedDate" />
        /// </summary>
        private DateTime selectedDate_;

        /// <summary>
        /// Perform to Member <see cref="Favourites"/>
        /// </summary>
        private ObservableCollection<Favourite> favourites_;

        /// <summary>
        /// Dictionary of Loaded month
        /// </summary>
        private readonly HashSet<int> loadedMonth_ = new HashSet<int>();

        /// <summary>
        /// Munber of hour for switching to the new day
        /// </summary>
        private int maxHourForSwitchingNewDay_ = 8;

        /// <summary>
        /// Time offset for DurationFromStartStopPush
        /// </summary>
        private TimeSpan startStopTimeoffset_ = TimeSpan.Zero;

        /// <summary>
        ///     Perform to Member <see cref="ViewMode" />
        /// </summary>
        private SchedulerViewMode viewMode_;

        /// <summary>
        ///     Perform to Member <see cref="SynchronizationActivated" />
        /// </summary>
        private bool synchronizationActivated_;

        /// <summary>
        ///     Perform to Member <see cref="SyncronizationLastDayActivated" />
        /// </summary>
        private bool syncronizationLastDayActivated_;

        /// <summary>
        /// Value, if auto scroll view is activited
        /// </summary>
        private bool autoScrollActivated_;

        /// <summary>
        ///     If true, write to status-bar, for effected hours exceeding the entire period
        /// </summary>
        private bool messageExceedingRelateEntirePeriod_;

        /// <summary>
        ///     If true, write to status-bar for effected hours exceeding the monthly working working
        /// </summary>
        private bool messageExceedingMonthlyWorkingTime_;

        /// <summary>
        ///     If true, write to status-bar for effected hours exceeding the weekly working time
        /// </summary>
        private bool messageExceedingWeeklyWorkingTime_;

        /// <summary>
        ///     If true, write to status-bar for effected hours exceeding the daily working time
        /// </summary>
        private bool messageExceedingDailyWorkingTime_;

        /// <summary>
        ///     If true, write to status-bar for effected hours exceeding the daily burden
        /// </summary>
        private bool messageExceedingLegalWorkingTime_;

        /// <summary>
        ///     Include compensatory time off for working time calculations
        /// </summary>
        private bool compensatoryTimeOfAsHolidayForWorkingTimes_;

        /// <summary>
        ///     Perform to <see cref="SelectedMonthEffectedHours" />
        /// </summary>
        private double selectedMonthEffectedHours_;

        /// <summary>
        ///     Perform to <see cref="SelectedMonthWorkingHours" />
        /// </summary>
        private double selectedMonthWorkingHours_;

        /// <summary>
        ///     Perform to <see cref="SelectedWeekEffectedHours" />
        /// </summary>
        private double selectedWeekEffectedHours_;

        /// <summary>
        ///     Perform to <see cref="SelectedWeekWorkingHours" />
        /// </summary>
        private double selectedWeekWorkingHours_;

        /// <summary>
        ///     Perform to <see cref="SelectedDayEffectedHours" />
        /// </summary>
        private double selectedDayEffectedHours_;

        /// <summary>
        ///     Perform to <see cref="SelectedDayWorkingHours" />
        /// </summary>
        private double selectedDayWorkingHours_;

        /// <summary>
        ///     Perform to <see cref="CurrentMonthEffectedHours" />
        /// </summary>
        private double currentMonthEffectedHours_;

        /// <summary>
        ///     Perform to <see cref="CurrentMonthWorkingHours" />
        /// </summary>
        private double currentMonthWorkingHours_;

        /// <summary>
        ///     Perform to <see cref="CurrentWeekEffectedHours" />
        /// </summary>
        private double currentWeekEffectedHours_;

        /// <summary>
        ///     Perform to <see cref="CurrentWeekWorkingHours" />
        /// </summary>
        private double currentWeekWorkingHours_;

        /// <summary>
        ///     Perform to <see cref="CurrentDayEffectedHours" />
        /// </summary>
        private double currentDayEffectedHours_;

        /// <summary>
        ///     Perform to <see cref="CurrentDayWorkingHours" />
        /// </summary>
        private double currentDayWorkingHours_;

        /// <summary>
        /// Perform to <see cref="ClosingTime"/>
        /// </summary>
        private TimeSpan closingTime_;

        /// <summary>
        ///     Perform to Member <see cref="ExportSyncInformationen" />
        /// </summary>
        private string exportSyncInformationen_;

        /// <summary>
        /// Perform to <see cref="IsDragging"/>
        /// </summary>
        private bool isDragging_;

        /// <summary>
        ///     Perform to <see cref="ExceedingMonthlyWorkingTime" />
        /// </summary>
        private bool exceedingMonthlyWorkingTime_;

        /// <summary>
        ///     Perform to <see cref="ExceedingWeeklyWorkingTime" />
        /// </summary>
        private bool exceedingWeeklyWorkingTime_;

        /// <summary>
        ///     Perform to <see cref="ExceedingDailyWorkingTime" />
        /// </summary>
        private bool exceedingDailyWorkingTime_;

        /// <summary>
        ///     Perform to <see cref="ExceedingLegalWorkingTime" />
        /// </summary>
        private bool exceedingLegalWorkingTime_;

        /// <summary>
        ///     Perform to Member <see cref="StatusText" />
        /// </summary>
        private string lastStatusText_;

        /// <summary>
        /// Synchronization object for the time items
        /// </summary>
        private static readonly object timeitemsLock_ = new object();

        /// <summary>
        /// Snackbar message queue created with a display duration of two seconds per message; it is
        /// exposed read-only for bindings.
        /// </summary>
        public MaterialDesignThemes.Wpf.SnackbarMessageQueue MessageQueue { get; } = new MaterialDesignThemes.Wpf.SnackbarMessageQueue(TimeSpan.FromSeconds(2));

        /// <summary>
        /// Status infromations
        /// </summary>
        public IList<string> StatusTexts { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Status information for the footer
        /// </summary>
        public IList<ExtendedStatus> ExtendedStatus { get; } = new ObservableCollection<ExtendedStatus>();

        /// <summary>
        /// Provider for logging
        /// </summary>
        protected LogProviderProxy LogProvider { get; private set; }

        /// <summary>
        /// Provider for Messaging
        /// </summary>
        protected IMessenger Messenger { get; private set; }

        /// <summary>
        /// Provider for the application configuration
        /// </summary>
        protected IApplicationConfiguration ApplicationConfiguration { get; private set; }

        /// <summary>
        /// Provide to show an window
        /// </summary>
        protected IShowWindow ShowWindow { get; private set; }

        /// <summary>
        /// Provider for the auto updater
        /// </summary>
        protected AutoUpdater AutoUpdater { get; private set; }

        /// <summary>
        /// Provider for the informations about this application
        /// </summary>
        protected IAboutDataProvider AboutDataProvider { get; private set; }

        /// <summary>
        /// Provider for the program data
        /// </summary>
        protected IPluginProxy<IDataProvider> DataProvider { get; private set; }

        /// <summary>
        /// Provider for the cost units
        /// </summary>
        protected IPluginProxy<ICostUnitProvider> CostUnitProvider { get; private set; }

        /// <summary>
        /// Provider for the favourites
        /// </summary>
        protected IPluginProxy<IFavouriteProvider> FavouriteProvider { get; private set; }

        /// <summary>
        /// Provider for the cost types
        /// </summary>
        protected IPluginProxy<ICostTypeProvider> CostTypeProvider { get; private set; }

        /// <summary>
        /// Provider for the export
        /// </summary>
        protected IPluginProxy<IExportProvider> ExportProvider { get; private set; }

        /// <summary>
        /// Provider for the synchronization
        /// </summary>
        protected IPluginProxy<IExportSynchronizationProvider> ExportSynchronization { get; private set; }
        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="MainView" /> class.
        /// </summary>
        public MainView()
            : this(SimpleIoc.Default.GetInstance<LogProviderProxy>(), SimpleIoc.Default.GetInstance<IMessenger>(),
                  SimpleIoc.Default.GetInstance<IApplicationConfiguration>(),
                  SimpleIoc.Default.GetInstance<IShowWindow>(),
                  SimpleIoc.Default.GetInstance<AutoUpdater>(),
                  SimpleIoc.Default.GetInstance<IAboutDataProvider>(),
                  SimpleIoc.Default.GetInstance<IPluginProxy<IDataProvider>>(),
                  SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>(),
                  SimpleIoc.Default.GetInstance<IPluginProxy<IFavouriteProvider>>(),
                  SimpleIoc.Default.GetInstance<IPluginProxy<ICostTypeProvider>>(),
                  SimpleIoc.Default.GetInstance<IPluginProxy<IExportProvider>>(),
                  SimpleIoc.Default.GetInstance<IPluginProxy<IExportSynchronizationProvider>>(),
                  SimpleIoc.Default.GetInstance<WorkingTimeProvider>())
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="MainView" /> class.
        /// </summary>
        [PreferredConstructor]
        public MainView(LogProviderProxy logProvider, IMessenger messenger, IApplicationConfiguration appConfig, IShowWindow showWindow,
            AutoUpdater autoUpdater, IAboutDataProvider aboutDataProvider,
            IPluginProxy<IDataProvider> dataProvider, IPluginProxy<ICostUnitProvider> costUnitProvider, IPluginProxy<IFavouriteProvider> favouriteProvider, IPluginProxy<ICostTypeProvider> costTypeProvider, IPluginProxy<IExportProvider> exportProvider, IPluginProxy<IExportSynchronizationProvider> exportSynchronization, WorkingTimeProvider workingTimeProvider)
        {
            // Without an initialized Factory the constructor stops here. No provider is assigned,
            // Initialize never runs, and every command property stays null, so bindings see inert
            // commands.
            if (!Factory.IsInitialized)
                return;

            // Each dependency is required. A null argument throws ArgumentNullException naming the
            // parameter, before Initialize can reach any provider through it.
            LogProvider = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
            Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            ApplicationConfiguration = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            ShowWindow = showWindow ?? throw new ArgumentNullException(nameof(showWindow));
            AutoUpdater = autoUpdater ?? throw new ArgumentNullException(nameof(autoUpdater));
            AboutDataProvider = aboutDataProvider ?? throw new ArgumentNullException(nameof(aboutDataProvider));
            DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            CostUnitProvider = costUnitProvider ?? throw new ArgumentNullException(nameof(costUnitProvider));
            FavouriteProvider = favouriteProvider ?? throw new ArgumentNullException(nameof(favouriteProvider));
            CostTypeProvider = costTypeProvider ?? throw new ArgumentNullException(nameof(costTypeProvider));
            ExportProvider = exportProvider ?? throw new ArgumentNullException(nameof(exportProvider));
            ExportSynchronization = exportSynchronization ?? throw new ArgumentNullException(nameof(exportSynchronization));
            WorkingTime = workingTimeProvider ?? throw new ArgumentNullException(nameof(workingTimeProvider));

            // Runs only after every provider is set, because Initialize reads configuration, loads
            // data and subscribes to provider events through these properties.
            Initialize();
        }

        /// <summary>
        /// Initialize
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Set up before anything else: ReadConfiguration and the loaders insist on the
                // dispatcher thread, and LoadTimeItemsAsync continues on
                // DispatcherHelper.UIScheduler.
                DispatcherHelper.InitializeScheduler();

                LogProvider.WriteTrace("Loading ViewModel");

                LogProvider.WriteTrace("Define SelectionDate");
                // Starts on today with the time stripped. SetDurations counts whole days from this
                // value, and LoadTimeItemsData derives the visible range from it.
                selectedDate_ = DateTime.Now.Date;

                // Settings are read before any data is loaded, so the view mode used by
                // LoadTimeItemsData and the offset and switching hour given to UndefinedTimeItems
                // are already known. At this point undefinedTimeItems_ is still null, and
                // ReadConfiguration skips pushing values into it.
                ReadConfiguration();

                LogProvider.WriteTrace("Loading all data");

                // Read Enum, to define TimeItemTypes Combobox
                UpdateTimeItemTypes();

                // All cost data
                ReloadAllCostUnits();

                // Builds a fresh collection, loads the months the current view needs, and creates
                // the UndefinedTimeItems helper with its callbacks wired to this class.
                ResetTimeItems();
                UpdateFavourites();
                // Commands are created after the data. Until then the SelectedTimeItem setter
                // depends on its null-conditional calls to skip the CanExecute refreshes.
                CreateCommands();

                // Register to receive the notification from the data provider
                DataProvider.CurrentChanged += (s, e) => { try { ResetTimeItems(); } catch (Exception exc) { ExcHandler.ShowException(exc); } };
                // Register to receive the notification from the costunit provider
                CostUnitProvider.CurrentChanged += (s, e) => { try { ReloadAllCostUnits(); } catch (Exception exc) { ExcHandler.ShowException(exc); } };
                // Register to receives the notification from the favourite provider
                FavouriteProvider.CurrentChanged += (s, e) => { try { UpdateFavourites(); } catch (Exception exc) { ExcHandler.ShowException(exc); } };
                // Register to receives changes of the configuration
                ApplicationConfiguration.SettingChanged += (s, e) => { try { ReadConfiguration(e.SettingName); } catch (Exception exc) { ExcHandler.ShowException(exc); } };

                // Starts the per-minute timer. It closes the open time item on granularity
                // minutes, synchronizes at the full hour and refreshes the footer entries for
                // obsolete messages.
                SetAutoTimesetTimer();
                // Schedules one delayed synchronization of the last worked day. It is set up only
                // if both synchronization options are on at this moment.
                SetSyncLastData();
                Initialize_AutoUpdate();

                // Display names of the item types come from resources, so they are rebuilt
                // whenever the UI culture changes.
                CultureManager.UICultureChanged += CultureManager_UICultureChanged;

                LogProvider.WriteTrace("ViewModel loaded");
                // Set last on purpose: ShowExceeding returns early until this flag is true, so the
                // first sums computed during startup never open the exceeding dialog.
                initialized_ = true;
            }
            catch (Exception exc)
            {
                // A startup failure is shown, not rethrown. The instance can then be left partly
                // initialized, with some commands, timers or event subscriptions missing.
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Switched the language
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CultureManager_UICultureChanged(object sender, EventArgs e)
        {
            // Rebuilding the whole dictionary gives the bound combo box a new instance, so it
            // picks up the translated texts.
            UpdateTimeItemTypes();
        }

        /// <summary>
        /// Read Configuration
        /// </summary>
        /// <param name="settingName">Setting-Name</param>
        private void ReadConfiguration(string settingName = null)
        {
            // Settings are applied to bound properties, so a call from another thread fails
            // immediately instead of touching them.
            if (!DispatcherHelper.CheckOnDispatcherThread())
                throw new InvalidOperationException("Not the Dispatcher-Thread");

            try
            {
                LogProvider.WriteTrace("Read Configuration: " + (settingName ?? "<all>"));
                // While this flag is set, WriteConfiguration returns at once. Assigning the
                // properties below therefore does not save the values that are being read.
                readConfiguration_ = true;

                // A null settingName means a full read; otherwise only the setting with exactly
                // that name is refreshed. bool.Parse accepts only True or False, ignoring case.
                // Any other value throws FormatException, which leaves the method through the
                // finally block and reaches the caller.
                if (settingName == null || settingName == Settings.SynchronizationActivated.ToString())
                    SynchronizationActivated = bool.Parse(ApplicationConfiguration.GetOptionAsString(Settings.SynchronizationActivated));

                if (settingName == null || settingName == Settings.SynchronizationLastDayActivated.ToString())
                    SyncronizationLastDayActivated = bool.Parse(ApplicationConfiguration.GetOptionAsString(Settings.SynchronizationLastDayActivated));

                if (settingName == null || settingName == Settings.SchedulerWeekday.ToString())
                {
                    // An unparsable view-mode text is ignored and the current ViewMode is kept.
                    if (Enum.TryParse(ApplicationConfiguration.GetOptionAsString(Settings.SchedulerWeekday), out SchedulerViewMode schedulerViewMode))
                        ViewMode = schedulerViewMode;
                }

                if (settingName == null || settingName == Settings.AutoScrollView.ToString())
                    AutoScrollActivated = bool.Parse(ApplicationConfiguration.GetOptionAsString(Settings.AutoScrollView));

                // Kept in a field rather than a property because nothing binds to it. It is
                // forwarded to the UndefinedTimeItems helper below.
                if (settingName == null || settingName == Settings.DeactivateAutoTimeset.ToString())
                    deactivateAutoTimeset_ = bool.Parse(ApplicationConfiguration.GetOptionAsString(Settings.DeactivateAutoTimeset));

                // The configured hour replaces the field's default of 8 and is also forwarded to
                // the helper.
                if (settingName == null || settingName == Settings.MaxHourForSwitchingNewDay.ToString())
                    maxHourForSwitchingNewDay_ = ApplicationConfiguration.GetOptionAsInt(Settings.MaxHourForSwitchingNewDay);

                // A missing or malformed offset falls back to zero instead of throwing, unlike the
                // boolean options above.
                if (settingName == null || settingName == Settings.StartStopTimeoffset.ToString())
                    if (!TimeSpan.TryParse(ApplicationConfiguration.GetOptionAsString(Settings.StartStopTimeoffset.ToString()),
                        out startStopTimeoffset_))
                        startStopTimeoffset_ = TimeSpan.Zero;

                // During the first read at startup the helper does not exist yet; it receives
                // these values when ResetTimeItems creates it. Later reads push the current values
                // into the existing helper through its chained setters.
                if (undefinedTimeItems_ != null)
                    undefinedTimeItems_
                        .SetDeactivateLastTimeItem(deactivateAutoTimeset_)
                        .SetMaxHourForSwitchingNewDay(maxHourForSwitchingNewDay_)
                        .SetTimeOffset(startStopTimeoffset_);

                // Both sub-readers get the same filter. The status-view reader also recomputes all
                // sums, and the time-selection reader currently has nothing to read.
                ReadConfiguration_StatusView(settingName);
                ReadConfiguration_TimeSelection(settingName);
            }
            finally
            {
                // Cleared even when parsing throws, otherwise every later change of the four saved
                // options would be silently ignored.
                readConfiguration_ = false;
            }
        }

        /// <summary>
        /// Write Configuration
        /// </summary>
        private void WriteConfiguration()
        {
            // Skipped during ReadConfiguration, so values being loaded are not written back one by
            // one as their setters fire.
            if (readConfiguration_)
                return;

            LogProvider.WriteTrace("Write Configuration");

            // Only these four options are written. All four are saved together whenever any one of
            // their property setters sees a real change.
            ApplicationConfiguration.SetOption(Settings.SynchronizationActivated, SynchronizationActivated.ToString());
            ApplicationConfiguration.SetOption(Settings.SynchronizationLastDayActivated, SyncronizationLastDayActivated.ToString());
            ApplicationConfiguration.SetOption(Settings.SchedulerWeekday, ViewMode.ToString());
            ApplicationConfiguration.SetOption(Settings.AutoScrollView, AutoScrollActivated.ToString());

            // Persists immediately, so each toggle of one of these options costs a full
            // configuration save.
            ApplicationConfiguration.Save();
        }

        /// <summary>
        /// Create Commands
        /// </summary>
        private void CreateCommands()
        {
            // Each region creates its own commands. The TimeItems part also registers the
            // messenger handlers, and the TimeSelection part hooks WorkingTime configuration
            // changes to the WorkingTimes notification.
            CreateCommands_CostUnits();
            CreateCommands_TimeSelection();
            CreateCommands_TimeItems();
            CreateCommands_Favourite();
            CreateCommands_AutoUpdater();
        }

        /// <summary>
        /// Reads the type from TimeItemType
        /// </summary>
        private void UpdateTimeItemTypes()
        {
            // Maps every enum value to a display text found under the key Main.TimeItemType
            // followed by the value name. An added enum member therefore needs a matching resource
            // entry.
            var dic = new Dictionary<TimeItemTypes, string>();
            foreach (TimeItemTypes val in Enum.GetValues(typeof(TimeItemTypes)))
            {
                dic.Add(val, ResManager.GetLanguageText(c_ResxName, "Main.TimeItemType." + val.ToString()));
            }

            // Assigned through the property, so the view is notified once for the whole new
            // dictionary.
            Types = dic;
        }

        /// <summary>
        ///     Gets or sets the TimeItemTypes
        /// </summary>
        public Dictionary<TimeItemTypes, string> Types
        {
            get { return types_; }
            set { SetField(ref types_, value); }
        }
        #endregion

        #region Properties.CostUnits

        /// <summary>
        ///     Create Commands Properties CostUnits
        /// </summary>
        private void CreateCommands_CostUnits()
        {
            // The asynchronous handler is wrapped so the dialog it opens can be awaited from a
            // command.
            CostUnitAdmin = AsyncCommands.Create(RaiseCostUnitAdmin);
        }

        /// <summary>
        ///     Read All config Elements
        /// </summary>
        private void ReloadAllCostUnits()
        {
            // Replaces the bound list, so it must run on the dispatcher thread; the provider's
            // change handler reaches it from there as well.
            if (!DispatcherHelper.CheckOnDispatcherThread())
                throw new InvalidOperationException("Not the Dispatcher-Thread");

            // The list is built from the provider's current cost units through
            // CreateActiveWithSorting. It replaces the previous list as a whole, raising a single
            // change notification.
            CostUnits = CostUnitBindingList.CreateActiveWithSorting(CostUnitProvider.Current.CostUnits);
        }

        /// <summary>
        ///     Command: Administration of the Cost-Units
        /// </summary>
        public IRelayCommand CostUnitAdmin { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="CostUnitAdmin"/>
        /// </summary>
        /// <returns></returns>
        private async Task RaiseCostUnitAdmin()
        {
            try
            {
                // A fresh admin view model is created for every opening, so no dialog state
                // survives between openings.
                var vm = SimpleIoc.Default.CreateInstance<CostUnitAdminViewModel>();
                // A connection failure of the synchronization provider is shown but does not stop
                // the dialog from opening.
                try { ExportSynchronization.Current?.Connect(); } catch (Exception exc) { ExcHandler.ShowException(exc); }
                vm.Refresh();

                // The dialog result tells whether the user saved.
                var saveData = await ShowWindow.ShowDialogWindowAsync(vm, vm.GetTitle());

                // All three providers reload from their stores whatever the result, so their
                // in-memory state matches storage after the dialog closes.
                CostUnitProvider.Current.Load();
                CostTypeProvider.Current.Load();
                FavouriteProvider.Current.Load();

                // Only after a save are the bound cost units and favourites rebuilt from the
                // reloaded providers.
                if (saveData)
                {
                    ReloadAllCostUnits();
                    UpdateFavourites();
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
                // After a failure the synchronization provider is disconnected; on success its
                // connection stays as the dialog left it.
                ExportSynchronization.Current?.Disconnect();
            }
        }

        /// <summary>
        ///     Gets or sets the collection of CostUnits
        /// </summary>
        public CostUnitBindingList CostUnits
        {
            get { return _costUnits; }
            set { SetField(ref _costUnits, value); }
        }
        #endregion

        #region Properteis.TimeItems

        /// <summary>
        ///     Gets or sets the collection of TimeItems
        /// </summary>
        public AdvancedObservableCollection<TimeItem> TimeItems
        {
            get { return timeitems_; }
            set
            {
                // The default collection view is fetched only when a different collection instance
                // is assigned. TimeItemCollection_PropertyChanged refreshes that view when day
                // properties change.
                if (SetField(ref timeitems_, value))
                    timeItemsView_ = (ListCollectionView)CollectionViewSource.GetDefaultView(timeitems_);
            }
        }

        /// <summary>
        /// Create Commands Properties TimeItems
        /// </summary>
        private void CreateCommands_TimeItems()
        {
            // AddNewItem takes a TimeItem parameter; a null parameter makes RaiseAddNewItem create
            // a Work item on the selected date.
            AddNewItem = new RelayCommand<TimeItem>(RaiseAddNewItem, true);
            NewLastItem = AsyncCommands.Create(RaiseNewLastItem);
            // These four commands need a selected item. The SelectedTimeItem setter raises
            // CanExecuteChanged on them whenever the selection changes.
            GrapNextItem = new RelayCommand(RaiseGrapNextItem, CanGrapNextItem, false);
            PutIn = new RelayCommand(RaisePutIn, CanPutIn, false);
            DeleteItem = new RelayCommand(RaiseDeleteItem, CanDeleteItem, false);
            CopyItem = new RelayCommand(RaiseCopyItem, CanCopyItem, false);
            // Import uses AsyncCommand directly because its handler takes a CancellationToken.
            ImportTimeItem = new AsyncCommand(RaiseImportTimeItem);
            ExportMonth = AsyncCommands.Create(RaiseExportMonth);
            ExportSynchronize = AsyncCommands.Create(RaiseExportSynchronize);
            SaveTimeItem = new RelayCommand(RaiseSaveTimeItem, true);
            SaveAllTimeItem = new RelayCommand(RaiseSaveAllTimeItem, true);

            CreatePublicHolidays = new RelayCommand(RaiseCreatePublicHolidays, true);
            ViewModeChange = new RelayCommand<SchedulerViewMode>(RaiseViewModeChange, true);
            OptionAdmin = AsyncCommands.Create(RaiseOptionAdmin);

            // Invoked as commands, these pass no file, so the windows read the current data
            // provider. The messenger handlers below can pass a file instead.
            ShowDiagnose = AsyncCommands.Create(() => RaiseShowDiagnose(null));
            ShowWeekOverview = AsyncCommands.Create(() => RaiseShowWeekOverview(null));
            ShowMonthOverview = AsyncCommands.Create(() => RaiseShowMonthOverview(null));

            ShowInfo = new RelayCommand(RaiseShowInfo, true);

            // Registration of the messenger
            Messenger.Register<NewLastItem>(this, async nli => await RaiseNewLastItem());
            // Messenger messages let other views trigger the same handlers. An AddNewItem message
            // whose item is not a TimeItem arrives as null and creates a default Work item.
            Messenger.Register<AddNewItem>(this, (ani) => RaiseAddNewItem(ani.TimeItem as TimeItem));
            Messenger.Register<DeleteItem>(this, di => RaiseDeleteItem());
            // Messages carry an optional file name, which selects the data provider by extension
            // in the diagnose and overview handlers.
            Messenger.Register<ShowDiagnose>(this, async sd => await RaiseShowDiagnose(sd.Filename));
            Messenger.Register<ShowWeekOverview>(this, async swo => await RaiseShowWeekOverview(swo.Filename));
            Messenger.Register<ShowMonthOverview>(this, async smo => await RaiseShowMonthOverview(smo.Filename));
        }

        /// <summary>
        /// Disposes any previous timer before creating a new one, so repeated calls, such as the
        /// one from Undefined_OnResume, never leave two timers running.
        /// </summary>
        private void SetAutoTimesetTimer()
        {
            if (autoTimesetTimer_ != null)
            {
                autoTimesetTimer_.Dispose();
                autoTimesetTimer_ = null;
            }

            // The callback runs on a thread-pool thread, first six seconds after creation and then
            // every 60 seconds. Anything that touches bound collections is posted to the UI
            // thread.
            autoTimesetTimer_ = new Timer(_ =>
            {
                // On every minute that is a multiple of TimeItem.GranularityMin, the open item is
                // closed through RaiseSaveTimeItem on the UI thread. Posting failures are
                // swallowed so the timer keeps firing.
                if (DateTime.Now.Minute % TimeItem.GranularityMin == 0)
                {
                    try
                    {
                        LogProvider.WriteTrace("AutoTimeset is called");
                        DispatcherHelper.CheckBeginInvokeOnUI(() => RaiseSaveTimeItem());
                    }
                    catch { }
                }

                // At minute zero of every hour, if synchronization is on and the helper is not
                // locked, today's items are exported for synchronization.
                if (DateTime.Now.Minute == 0 && synchronizationActivated_ && !undefinedTimeItems_.CurrentlyLocked)
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(async () => await RaiseExportSynchronize(DateTime.Now));
                }

                // Pending obsolete messages are key and value pairs. An empty value removes that
                // key's footer entry; any other value replaces the entry when its formatted text
                // differs. The key is stored as the entry's Tag so it can be found next time.
                var obsMessage = SimpleIoc.Default.GetInstance<ObsoleteMessage>();
                if (obsMessage.HasChanges)
                {
                    foreach (var message in obsMessage.GetAndReset())
                    {
                        // Finds an existing footer entry whose Tag equals the message key.
                        var found = ExtendedStatus.FirstOrDefault(es => message.Key.Equals(es.Tag));

                        var msg = ResManager.GetLanguageTextFormat(c_ResxName, "Main.ObsoleteMessage", message.Key, message.Value);
                        // An empty value means the message for this key is withdrawn.
                        if (string.IsNullOrEmpty(message.Value))
                        {
                            if (found != null)
                                DispatcherHelper.CheckBeginInvokeOnUI(() => ExtendedStatus.Remove(found));
                        }
                        else if (msg != found?.Display)
                        {
                            // Removal and addition run in one UI-thread call, so the footer never
                            // holds two entries for the same key.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (found != null)
                                    ExtendedStatus.Remove(found);

                                AddNewExtendedStatus(msg, null, message.Key);
                            });
                        }
                    }
                }
            }, null, 6000, 60000);
        }

        /// <summary>
        /// Runs once at startup. If either option is off, no timer is created, and switching the
        /// options on later does not create one.
        /// </summary>
        private void SetSyncLastData()
        {
            if (synchronizationActivated_ && SyncronizationLastDayActivated)
            {
                // One-shot timer: it fires after 30 seconds and never repeats, because its period
                // is -1.
                setSyncLastDay_ = new Timer(_ =>
                {
                    // Takes the newest start time before today among items whose type is above the
                    // enum's default value. Without such an item, FirstOrDefault yields
                    // DateTime.MinValue.
                    var lastDataDay = timeitems_
                                        .Where(ti => ti.Type > default(TimeItemTypes))
                                        .Select(ti => ti.From)
                                        .OrderByDescending(ti => ti)
                                        .FirstOrDefault(ti => ti.Date < DateTime.Now.Date);

                    // Only a day inside the current month is synchronized. For example, if today
                    // is the 10th and the last entry started on the 9th at 08:00, that is after
                    // midnight of the 1st, so the 9th is exported. An entry from last month, or
                    // MinValue, is skipped.
                    if (lastDataDay > DateTime.Now.Date.AddDays(-DateTime.Now.Day + 1))
                    {
                        // Invoked on the UI thread because GetItemsForDay and the export read the
                        // bound collection.
                        DispatcherHelper.CheckInvokeOnUI(async () => await RaiseExportSynchronize(lastDataDay));
                    }
                }, null, 30000, -1);
            }
        }

        /// <summary>
        /// Full reload, used at startup, after an import and whenever the data provider's current
        /// instance changes.
        /// </summary>
        private void ResetTimeItems()
        {
            if (!DispatcherHelper.CheckOnDispatcherThread())
                throw new InvalidOperationException("Not the Dispatcher-Thread");

            // Handlers are detached from every old item before it is dropped, so edits to stale
            // objects no longer save or recompute.
            if (timeitems_ != null)
            {
                foreach (var timeitem in timeitems_)
                {
                    timeitem.PropertyChanged -= TimeItemCollection_PropertyChanged;
                }

                timeitems_.Clear();
                timeitems_ = null;
            }
            // Forgetting the loaded months makes LoadTimeItemsData read every month the view needs
            // again.
            loadedMonth_.Clear();

            var newItems = new AdvancedObservableCollection<TimeItem>();
            // Assigned through the property so that the default collection view is fetched for the
            // new instance.
            TimeItems = newItems;

            // Loads synchronously here, unlike date changes, which go through LoadTimeItemsAsync.
            LoadTimeItems();

            // A new helper is built on every reload. Its add callback goes to AddedElem, its reset
            // callback to ReplaceElem and its resume callback to Undefined_OnResume. Last-item
            // changes update the status line, and unfinished breaks update the footer.
            undefinedTimeItems_ = new UndefinedTimeItems(LogProvider, ShowWindow)
                    .SetTimeOffset(startStopTimeoffset_)
                    .OnAddNewItem(AddedElem)
                    .OnResetItem(ReplaceElem)
                    .OnResume(Undefined_OnResume)
                    .OnLastItemChanged(SetStatusLastSelect)
                    .OnUnfinishedBreak(Undefined_UnfishedBreaks)
                    .SetDeactivateLastTimeItem(deactivateAutoTimeset_)
                    .SetMaxHourForSwitchingNewDay(maxHourForSwitchingNewDay_);

            // Computed last, so ClosingTime already uses the new helper's Till.
            SetDurations();
        }

        /// <summary>
        /// Get the items for the given month
        /// </summary>
        /// <param name="date">Date to the month</param>
        /// <returns>found elements</returns>
        private List<TimeItem> GetItemsForMonth(DateTime date)
        {
            // Year and month are packed into one integer, Y*100+M, the same key that loadedMonth_
            // uses. Month 7 of year Y gives Y*100+7, so no two months share a key.
            var yearMonth = date.Year * 100 + date.Month;
            return timeitems_.Where(x => x.From.Year * 100 + x.From.Month == yearMonth)
                             .OrderBy(x => x.From)
                             .ToList();
        }

        /// <summary>
        /// Get the items for the given range
        /// </summary>
        /// <param name="start">first date</param>
        /// <param name="end">last date</param>
        /// <returns>found elements</returns>
        private List<TimeItem> GetItemsForRange(DateTime start, DateTime end)
        {
            // Compares only the date of From, so both ends are whole inclusive days. An item
            // starting on end at 23:00 is included; one starting the day before start is not, even
            // if it runs into the range.
            return timeitems_.Where(x => start <= x.From.Date && x.From.Date <= end)
                             .OrderBy(x => x.From)
                             .ToList();
        }

        /// <summary>
        /// Get the items for the selected month
        /// </summary>
        /// <returns>found elements</returns>
        private List<TimeItem> GetItemsForCurrentMonth()
        {
            return GetItemsForMonth(selectedDate_);
        }

        /// <summary>
        /// Get the items for the given day
        /// </summary>
        /// <param name="date">Date of the day</param>
        /// <returns>found elements</returns>
        private List<TimeItem> GetItemsForDay(DateTime date)
        {
            // Matches the start day only, so an item running past midnight belongs to the day it
            // started.
            return timeitems_.Where(x => x.From.Date == date.Date)
                             .OrderBy(x => x.From)
                             .ToList();
        }

        /// <summary>
        /// We need only the current elements
        /// </summary>
        private void LoadTimeItemsAsync()
        {
            // Reading from the provider runs on a worker task. The continuation applies the result
            // on the UI scheduler under a wait cursor.
            try
            {
                // LoadTimeItemsData reads selectedDate_, viewMode_ and loadedMonth_ at the time
                // the task runs.
                var task = Task.Factory.StartNew(LoadTimeItemsData);
                task.ContinueWith((obj) =>
                {
                    using (OverrideCursor.ShowWaitCursor())
                    {
                        // A later date change stores a newer task in lastStartetTask_, so an older
                        // load's result is dropped. Its months are not marked as loaded and are
                        // read again when needed.
                        if (obj != lastStartetTask_)
                            return;

                        // A faulted load shows its AggregateException and adds nothing to the
                        // collection.
                        if (obj.IsFaulted)
                        {
                            ExcHandler.ShowException(obj.Exception);
                            return;
                        }

                        try
                        {
                            ApplyData(obj.Result);
                        }
                        catch (Exception exc)
                        {
                            ExcHandler.ShowException(exc);
                        }
                    }
                }, DispatcherHelper.UIScheduler);

                // Remembers this task as the newest load; each continuation compares its own task
                // against it.
                lastStartetTask_ = task;
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Synchronous variant used by ResetTimeItems. A read error is shown and nothing is
        /// applied.
        /// </summary>
        private void LoadTimeItems()
        {
            try
            {
                Dictionary<int, List<TimeItem>> newTimeItems = LoadTimeItemsData();
                ApplyData(newTimeItems);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Load all elements into memory, which are necessary for display
        /// </summary>
        private Dictionary<int, List<TimeItem>> LoadTimeItemsData()
        {
            // Scheduler.GetFirstAndLastDate yields the visible range for the selected date and
            // view mode, using the configured start and end of the work week. A false result
            // aborts the load with an exception.
            if (!Scheduler.GetFirstAndLastDate(selectedDate_, viewMode_, out var firstDate, out var lastDate,
                WorkingTime.StartWorkWeek, WorkingTime.EndWorkWeek))
                throw new Exception("Cannot get First- and/or Last-Date");

            var newTimeItems = new Dictionary<int, List<TimeItem>>();
            // Starts at the first day of firstDate's month and steps one month while still before
            // lastDate. For example, a range from the 28th of one month to the 3rd of the next
            // reads both months. If lastDate were the 1st of the next month, that month would not
            // be read.
            for (var date = firstDate.AddDays(firstDate.Day * -1 + 1);
                date < lastDate;
                date = date.AddMonths(1))
            {
                var yearMonth = date.Year * 100 + date.Month;
                // Months already in loadedMonth_ are skipped, so moving back and forth reads each
                // month only once per reload.
                if (!loadedMonth_.Contains(yearMonth))
                {
                    LogProvider.WriteTrace($"New month loaded: {yearMonth}");
                    var newMonthItems = new List<TimeItem>();
                    // On the asynchronous path this runs on the worker thread; items are only
                    // gathered here, not added to the bound collection.
                    foreach (var exrefitem in DataProvider.Current.ReadElements(date.Year, date.Month))
                    {
                        var newTimeItem = new TimeItem(exrefitem);
                        newMonthItems.Add(newTimeItem);
                        // An entry without an identifier gets a new Guid in memory. It reaches
                        // storage the next time the item is saved.
                        if (newTimeItem.Guid == Guid.Empty)
                            newTimeItem.Guid = Guid.NewGuid();
                    }
                    // Keyed by Y*100+M, so ApplyData can mark exactly these months as loaded.
                    newTimeItems.Add(yearMonth, newMonthItems);
                }
            }

            return newTimeItems;
        }

        /// <summary>
        /// Apply loaded data
        /// </summary>
        /// <param name="result">Loaded data</param>
        private void ApplyData(Dictionary<int, List<TimeItem>> result)
        {
            // Adding to the bound collection must happen on the dispatcher thread.
            if (!DispatcherHelper.CheckOnDispatcherThread())
                throw new InvalidOperationException("Not the Dispatcher-Thread");

            using (OverrideCursor.ShowWaitCursor())
            {
                try
                {
                    foreach (var val in result)
                    {
                        foreach (var item in val.Value)
                        {
                            // Subscribing each item makes its later edits run SaveElem and
                            // SetDurations.
                            item.PropertyChanged += TimeItemCollection_PropertyChanged;
                            timeitems_.Add(item);
                        }

                        // A month is marked as loaded only after all of its items were added. If
                        // adding fails midway, the month stays unmarked.
                        loadedMonth_.Add(val.Key);
                    }
                }
                finally
                {
                    // Sums are recomputed even when applying fails or the dictionary is empty, so
                    // a date change that loads nothing still updates the figures.
                    SetDurations();
                }
            }
        }

        /// <summary>
        /// A new item is added
        /// </summary>
        /// <param name="newItem"></param>
        private void AddedElem(TimeItem newItem)
        {
            // An object already in the collection is ignored, so repeated callbacks for the same
            // instance add it only once.
            if (timeitems_.Contains(newItem))
                return;

            // Subscribed before saving, so any edit from here on saves automatically.
            newItem.PropertyChanged += TimeItemCollection_PropertyChanged;

            LogProvider.WriteDebug($"Added index: {newItem.Index} (From: {newItem.From:yyyyMMdd HHmm})");

            // Saved before it appears in the collection. SaveElem stores the returned index on the
            // item, so the collection never shows an entry that has not gone through the provider.
            SaveElem(newItem);
            // Added on the UI thread, because the helper's callbacks can arrive from elsewhere;
            // the sums follow immediately.
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                timeitems_.Add(newItem);
                SetDurations();
            });
        }

        /// <summary>
        /// An item is change
        /// </summary>
        /// <param name="curItem"></param>
        private void SaveElem(TimeItem curItem)
        {
            // Index before and after the save are both logged, which traces the index the provider
            // assigns.
            LogProvider.WriteDebug($"Save index: {curItem.Index} (Till: {curItem.Till:yyyyMMdd HHmm})");
            // The provider files the entry under the year and month of its From and returns an
            // index, which replaces the item's Index.
            curItem.Index = DataProvider.Current.SaveElement(curItem.From.Year, curItem.From.Month,
                                                             curItem.Index, curItem.ToEntryRef());
            LogProvider.WriteDebug($"Saved index: {curItem.Index} (Till: {curItem.Till:yyyyMMdd HHmm})");
        }
        /// <summary>
        /// An item is removed
        /// </summary>
        /// <param name="oldItem"></param>
        private void ResetElem(TimeItem oldItem)
        {
            // Only items in the collection are removed; any other item is ignored.
            if (!timeitems_.Contains(oldItem))
                return;

            LogProvider.WriteDebug($"Reset index: {oldItem.Index} (From: {oldItem.From:yyyyMMdd HHmm})");

            // Detached first, so removing the item cannot trigger a save of the entry being
            // deleted.
            oldItem.PropertyChanged -= TimeItemCollection_PropertyChanged;
            // Deleted in the provider, under its From month and index, before it leaves the
            // collection.
            DataProvider.Current.ResetElement(oldItem.From.Year, oldItem.From.Month, oldItem.Index);
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                timeitems_.Remove(oldItem);
                SetDurations();
            });

            // If the deleted item was the helper's open item, the helper is pointed at the item
            // with the latest Till whose Till day is not after the deleted item's Till. Without a
            // candidate the helper keeps its old reference.
            if (undefinedTimeItems_.IsLastTimeItem(oldItem))
            {
                var nextelem = timeitems_.OrderByDescending(x => x.Till)
                                         .FirstOrDefault(x => x.Till.Date <= oldItem.Till);
                if (nextelem != null)
                    undefinedTimeItems_.SetLastTimeItem(nextelem);
            }
        }
        /// <summary>
        /// An item is replaced
        /// </summary>
        /// <param name="oldItem"></param>
        /// <param name="newItem"></param>
        private void ReplaceElem(TimeItem oldItem, TimeItem newItem)
        {
            // Three cases follow. If the new item is already present, only the old one is deleted.
            // If the old one is unknown, the new one is added. Otherwise the new one takes the old
            // one's index and slot.
            LogProvider.WriteDebug(
                $"Replace index: {oldItem.Index} (From: {oldItem.From:yyyyMMdd HHmm} => {newItem.Index} (From: {newItem.From:yyyyMMdd HHmm})");
            // The new instance is already tracked, so only the old one has to go.
            if (timeitems_.Contains(newItem))
            {
                ResetElem(oldItem);
                return;
            }

            if (!timeitems_.Contains(oldItem))
            {
                AddedElem(newItem);
                return;
            }

            LogProvider.WriteDebug(
                $"Replace direkt index: {oldItem.Index} (From: {oldItem.From:yyyyMMdd HHmm} => {newItem.Index} (From: {newItem.From:yyyyMMdd HHmm})");

            // Handlers are swapped so that only the item now in the collection saves on edits.
            oldItem.PropertyChanged -= TimeItemCollection_PropertyChanged;
            newItem.PropertyChanged += TimeItemCollection_PropertyChanged;

            // The new item takes over the old index before saving, so it is stored under the slot
            // the old item held.
            newItem.Index = oldItem.Index;
            SaveElem(newItem);
            // The position is taken now, so the replacement lands at the same place in the
            // collection.
            var idx = timeitems_.IndexOf(oldItem);
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                timeitems_[idx] = newItem;
                SetDurations();
            });
        }
        #endregion

        #region Properties.TimeItems.SelectedTimeItem

        /// <summary>
        ///     Gets or sets the selected TimeItem
        /// </summary>
        public TimeItem SelectedTimeItem
        {
            get { return selectedTimeItem_; }
            set
            {
                // Commands that depend on a selection re-evaluate only when the selection actually
                // changes. The null-conditional calls cover the time before CreateCommands has
                // run.
                if (SetField(ref selectedTimeItem_, value))
                {
                    GrapNextItem?.RaiseCanExecuteChanged();
                    PutIn?.RaiseCanExecuteChanged();
                    DeleteItem?.RaiseCanExecuteChanged();
                    CopyItem?.RaiseCanExecuteChanged();
                    AddNewFavourite?.RaiseCanExecuteChanged();
                    ApplyFavourite?.RaiseCanExecuteChanged();
                }
            }
        }
        #endregion

        #region Properties.TimeItems.PropertyChanged

        /// <summary>
        ///     Register changed of the timeitem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimeItemCollection_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Duration changes alone neither save nor recompute; every other property does.
                if (e.PropertyName == nameof(TimeItem.Duration))
                    return;

                // A change of FromDay or TillDay refreshes the collection view, so its sorting,
                // grouping or filtering is applied to the item again.
                if (e.PropertyName == "FromDay" || e.PropertyName == "TillDay")
                    timeItemsView_.Refresh();

                var modItem = sender as TimeItem;
                if (modItem != null)
                {
                    LogProvider.WriteTrace($"PropertyChanged Saving index: {modItem.Index} [{e.PropertyName}] ({modItem.From:yyyyMMdd HHmm})");
                    // Every other property change saves at once, so a single edit costs one
                    // provider write plus a full SetDurations pass.
                    SaveElem(modItem);
                    SetDurations();
                }
            }
            catch (Exception exc)
            {
                // Save failures are shown instead of being thrown back into the item's property
                // setter.
                ExcHandler.ShowException(exc);
            }
        }
        #endregion

        #region Properties.TimeItems.AddNewItem

        /// <summary>
        ///     Command: Add new element
        /// </summary>
        public IRelayCommand AddNewItem { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="AddNewItem"/>
        /// </summary>
        /// <returns></returns>
        private void RaiseAddNewItem(TimeItem newItem)
        {
            try
            {
                // Without a parameter, a Work item on the selected date is created, with null as
                // the third constructor argument.
                if (newItem == null)
                    newItem = new TimeItem(SelectedDate, TimeItemTypes.Work, null);


                // Saved and appended through AddedElem, which also recomputes the sums.
                AddedElem(newItem);

                SetStatusInfoText("Main.AddNewElement", newItem.CostUnit);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        #endregion

        #region Properties.TimeItems.NewLastItem

        /// <summary>
        ///     Command: Add new Last element
        /// </summary>
        public IRelayCommand NewLastItem { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="NewLastItem"/>
        /// </summary>
        /// <returns></returns>
        private async Task RaiseNewLastItem()
        {
            try
            {
                // Asks through an AskBox of type NextWorking. Only a confirmed dialog with the
                // AddNewSession answer starts a new open item.
                var vm = SimpleIoc.Default.CreateInstance<AskBoxViewModel>();
                vm.AskBoxType = AskBoxType.NextWorking;
                vm.GetQuestion = () => ResManager.GetLanguageText(c_ResxName, "Main.NewLockQuestion");

                if (await ShowWindow.ShowDialogOwnWindowAsync(vm) && vm.AskBoxAnswer == AskBoxAnswer.AddNewSession)
                {
                    // The helper starts a new open item with the chosen cost unit key, task and
                    // caption. The collection is updated through the helper's callbacks.
                    undefinedTimeItems_.SetNewLastTimeItem(vm.SelectedCostUnit.Key, vm.SelectedTask, vm.Caption);
                    SetStatusInfoText("Main.NewLastElement", vm.SelectedCostUnit);
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        #endregion

        #region Properties.TimeItems.GrapNext

        /// <summary>
        ///     Command: Grap next timeitem
        /// </summary>
        public IRelayCommand GrapNextItem { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="GrapNextItem"/>
        /// </summary>
        private void RaiseGrapNextItem()
        {
            try
            {
                // Looks for the earliest other item on the same day that starts at or after the
                // selected one.
                var selElem = SelectedTimeItem;
                var nextElem = timeitems_.Where(x => x != selElem && x.From.Date == selElem.From.Date && x.From >= selElem.From)
                                         .OrderBy(x => x.From)
                                         .FirstOrDefault();

                if (nextElem == null)
                    return;

                // For example, selected 09:00–10:00 and next 10:00–11:30: the selected item
                // becomes 09:00–11:30 and the next is deleted. A next item that ends earlier is
                // simply deleted.
                if (nextElem.Till > selElem.Till)
                    selElem.Till = nextElem.Till;

                // Setting Till above has already saved the selected item through its
                // PropertyChanged handler.
                ResetElem(nextElem);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Can Grap next Item
        /// </summary>
        /// <returns></returns>
        private bool CanGrapNextItem()
        {
            return SelectedTimeItem != null;
        }
        #endregion

        #region Properties.TimeItems.PutIn

        /// <summary>
        ///     Command: Merge elements
        /// </summary>
        public IRelayCommand PutIn { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="PutIn"/>
        /// </summary>
        private void RaisePutIn()
        {
            try
            {
                using (OverrideCursor.ShowWaitCursor())
                {
                    var selElem = SelectedTimeItem;
                    // Collects every other item that overlaps the selected span: it starts before
                    // the span ends and ends after it starts. Items that only touch the span are
                    // left alone.
                    var newElems = timeitems_
                        .Where(x => x.From < selElem.Till && x.Till > selElem.From)
                        .Where(x => x != selElem)
                        .OrderBy(x => x.From)
                        .ToList();

                    foreach (var newElem in newElems)
                    {
                        // Four cases, with the selected item at 10:00–12:00. An item at
                        // 10:30–11:30 is deleted. One at 09:00–11:00 is cut to 09:00–10:00. One at
                        // 11:00–13:00 now starts at 12:00. One at 09:00–13:00 is split into
                        // 09:00–10:00 and a copy at 12:00–13:00.
                        if (newElem.Till <= selElem.Till)
                        {
                            if (newElem.From >= selElem.From)
                                ResetElem(newElem);
                            else
                            {
                                newElem.Till = selElem.From;
                                // If the cut item is the helper's open item, a clone starting at
                                // the selected end becomes the open item, so tracking continues
                                // after the inserted span.
                                if (undefinedTimeItems_.IsLastTimeItem(newElem))
                                {
                                    var modelem = (TimeItem)newElem.Clone();
                                    modelem.From = selElem.Till;
                                    undefinedTimeItems_.SetLastTimeItem(modelem);
                                }
                            }
                        }
                        else
                        {
                            if (newElem.From >= selElem.From)
                                newElem.From = selElem.Till;
                            else
                            {
                                // The clone becomes the tail part, while the original keeps the
                                // head.
                                var addelem = (TimeItem)newElem.Clone();
                                newElem.Till = selElem.From;
                                addelem.From = selElem.Till;

                                // The tail either becomes the helper's open item, if the original
                                // was open, or is saved and added as a new item.
                                if (undefinedTimeItems_.IsLastTimeItem(newElem))
                                    undefinedTimeItems_.SetLastTimeItem(addelem);
                                else
                                    AddedElem(addelem);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Can Put in Item
        /// </summary>
        /// <returns></returns>
        private bool CanPutIn()
        {
            return SelectedTimeItem != null;
        }
        #endregion

        #region Properties.TimeItems.DeleteItem

        /// <summary>
        ///     Command: Delete element
        /// </summary>
        public IRelayCommand DeleteItem { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="DeleteItem"/>
        /// </summary>
        private void RaiseDeleteItem()
        {
            try
            {
                // Deletes the selected item from provider and collection, and repoints the helper
                // when it was the open item.
                ResetElem(SelectedTimeItem);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Can Delete an item
        /// </summary>
        /// <returns></returns>
        private bool CanDeleteItem()
        {
            return SelectedTimeItem != null;
        }
        #endregion

        #region Properties.TimeItems.CopyItem

        /// <summary>
        ///     Command: Copy element
        /// </summary>
        public IRelayCommand CopyItem { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="CopyItem"/>
        /// </summary>
        private void RaiseCopyItem()
        {
            try
            {
                // Adds a clone of the selected item through AddedElem, which saves it and appends
                // it to the collection.
                AddedElem(SelectedTimeItem.Clone() as TimeItem);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Can copy an item
        /// </summary>
        /// <returns><c>true</c>, if can copy</returns>
        private bool CanCopyItem()
        {
            return SelectedTimeItem != null;
        }
        #endregion

        #region Properties.TimeItems.SaveElement

        /// <summary>
        ///     Command: Save element
        /// </summary>
        public IRelayCommand SaveTimeItem { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="SaveTimeItem"/>
        /// </summary>
        private void RaiseSaveTimeItem()
        {
            try
            {
                using (OverrideCursor.ShowWaitCursor())
                {
                    // Closing the open item is left to the helper. The timer also runs this
                    // handler on every granularity minute.
                    undefinedTimeItems_.SetTill();
                    SetStatusInfoText("Main.Save.One");
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        ///     Command: Save all element
        /// </summary>
        public IRelayCommand SaveAllTimeItem { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="SaveAllTimeItem"/>
        /// </summary>
        private void RaiseSaveAllTimeItem()
        {
            try
            {
                using (OverrideCursor.ShowWaitCursor())
                {
                    // Writes every loaded item again, one provider call each. Months that are not
                    // loaded are not touched.
                    foreach (TimeItem curItem in timeitems_)
                    {
                        SaveElem(curItem);
                    }
                    SetStatusInfoText("Main.Save.All");
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Extract exception an set it to the time items
        /// </summary>
        private void ExtractExceptionToTimeItems(Exception exc, List<TimeItem> timeItems)
        {
            // Each extracted error names a day and may name a cost unit and task. Its message is
            // written to the Error of every matching item in the given list.
            foreach (var extr in ExportExceptionExtension.ExtractException(exc))
            {
                // DateTime.Parse uses the current culture, so the day text in the exception has to
                // match it.
                DateTime day = DateTime.Parse(extr.Date);
                var found = timeItems.Where(x => x.From.Date == day);
                // A cost unit of zero or less puts the error on every item of that day.
                if (extr.CostUnit > 0)
                    found = found.Where(x => x.CostUnit == extr.CostUnit && x.Task == extr.Task);

                foreach (var item in found)
                    item.Error = extr.Error;
            }
        }
        #endregion

        #region Properties.PublicHolidays

        /// <summary>
        ///     Command: Create Public Holidays
        /// </summary>
        public IRelayCommand CreatePublicHolidays { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="CreatePublicHolidays"/>
        /// </summary>
        private void RaiseCreatePublicHolidays()
        {
            try
            {
                using (OverrideCursor.ShowWaitCursor())
                {
                    // Holidays of the selected year are narrowed to the selected month, so the
                    // command fills only that month.
                    var feastdays = GermanLogic.Instance.Get(SelectedDate.Year)
                        .Where(x => x.Date.Month == SelectedDate.Month)
                        .ToList();

                    foreach (var feastday in feastdays)
                    {
                        var date = feastday.Date;
                        var workingtime = WorkingTime.WorkingTimes[date.DayOfWeek];
                        var localname = feastday.LocalName;

                        // Holidays limited to some regions get the region names from GetCounties
                        // appended to their title.
                        if (feastday.Counties != null)
                        {
                            var counties = GermanLogic.Instance.GetCounties();
                            localname = $"{localname} @ {string.Join(", ", feastday.Counties.Select(x => counties[x]))}";
                        }

                        // If the weekday has working time, the holiday starts at that day's
                        // working start and lasts the working time's Tag in hours. Otherwise it
                        // starts at 08:00 and lasts eight hours.
                        var from = workingtime.Duration > 0 ? date.Add(workingtime.From) : date.AddHours(8);
                        var till = workingtime.Duration > 0 ? from.AddHours((double)workingtime.Tag) : from.AddHours(8);
                        // Each holiday becomes an OfficialHoliday item, saved and added through
                        // AddedElem.
                        AddedElem(new TimeItem(from, till, TimeItemTypes.OfficialHoliday, localname));
                    }

                    // The status shows how many holidays were created and how many of them are
                    // regional.
                    SetStatusInfoText("Main.CreatePublicHolidays", feastdays.Count, feastdays.Count(x => x.Counties != null));
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        #endregion

        #region Properties.ImportExport

        /// <summary>
        ///     Command: Import one time item
        /// </summary>
        public IRelayCommand ImportTimeItem { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="ImportTimeItem"/>
        /// </summary>
        /// <returns></returns>
        private async Task RaiseImportTimeItem(CancellationToken ct)
        {
            try
            {
                var openFileDlg = Factory.CreateProviderOpenFileDialog();

                var dlg = openFileDlg.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit true continues.
                if (dlg != null && dlg.Value)
                {
                    using (OverrideCursor.ShowWaitCursor())
                    {
                        var filename = new FileInfo(openFileDlg.FileName);
                        SetStatusInfoText("Main.Import.Start", filename);

                        ICollection<TimeItem> elems; ;
                        // XML files are deserialized by XmlSerializer as a collection of TimeItem.
                        // The extension check ignores case.
                        if (filename.Extension.ToLower() == ".xml")
                        {
                            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ObservableCollection<TimeItem>));
                            using (var sr = new StreamReader(filename.FullName))
                            {
                                elems = serializer.Deserialize(sr) as ObservableCollection<TimeItem>;
                            }
                        }
                        else
                        {
                            elems = await Task.Run(() =>
                            {
                                // Any other file is read on a worker thread by the data provider
                                // registered for its extension, compared without case. The
                                // provider receives the path without the extension.
                                var dp = DataProvider.Elements.FirstOrDefault(x => x.Extension.ToLower() == filename.Extension.ToLower());
                                if (dp == null)
                                    throw new ArgumentNullException("DataProvider for File-Extension not found");

                                return dp.ExportAllElements(filename.FullName.Substring(0, filename.FullName.Length - filename.Extension.Length))
                                    .Select(elem => new TimeItem(elem)).ToList();
                            });
                        }

                        bool cancelStatus = false;
                        // The status dialog counts from zero to the number of items. Its cancel
                        // action only sets a flag that the loop checks after each save.
                        var statInfo = new StatusInfoViewModel(0, elems.Count, () => cancelStatus = true){ StatusText = StatusText };

                        System.Action callback = () =>
                        {
                            var idx = 0;
                            var cnt = elems.Count;

                            try
                            {
                                foreach (var curItem in elems)
                                {
                                    var newItem = curItem.ToEntryRef();
                                    // Each imported item gets a fresh Guid and is saved with index
                                    // -1 under its own From month.
                                    newItem.Guid = Guid.NewGuid();

                                    DataProvider.Current.SaveElement(curItem.From.Year, curItem.From.Month, -1, newItem);
                                    // Progress is posted asynchronously, and idx is incremented on
                                    // the UI thread inside that post.
                                    DispatcherHelper.CheckBeginInvokeOnUI(() => statInfo.SetValue(++idx));
                                    // Cancellation is checked after the save, so the item in
                                    // progress is still written.
                                    if (cancelStatus)
                                        break;
                                }
                            }
                            catch (Exception exc)
                            {
                                ExcHandler.ShowException(exc);
                                // A failure inside the loop counts as a cancellation for the
                                // dialog result.
                                cancelStatus = true;
                            }
                            finally
                            {
                                DispatcherHelper.CheckInvokeOnUI(() =>
                                {
                                    // Closing with !cancelStatus makes ShowDialogAsync return true
                                    // only for a complete import.
                                    Messenger.TrySend(new ShowViewClose(!cancelStatus));
                                });
                            }
                        };

                        var Result = await ShowWindow.ShowDialogAsync(statInfo, null, callback);
                        // Everything is reloaded, because imported items went straight to the
                        // provider and never through the collection.
                        ResetTimeItems();

                        if (Result)
                            SetStatusInfoText("Main.Import.Completed.Successfully");
                        else
                            SetStatusInfoText("Main.Import.Completed.Canceled");
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors outside the save loop end up here; errors inside it are shown there and
                // reported as a cancellation.
                SetStatusInfoText("Main.Import.Completed.Incorrectly");
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        ///     Command: Export one month
        /// </summary>
        public IRelayCommand ExportMonth { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="ExportMonth"/>
        /// </summary>
        /// <returns></returns>
        private async Task RaiseExportMonth()
        {
            List<TimeItem> viewMonth = null;

            try
            {
                var firstDay = new DateTime(SelectedDate.Year, SelectedDate.Month, 1);
                // Number of days in the selected month, for example 31 for a 31-day month. It is
                // the progress maximum and is compared against ExportedDay.
                var days = (firstDay.AddMonths(1) - firstDay).Days;

                // Cancelling asks the export provider to stop and closes the dialog at once.
                var statInfo = new StatusInfoViewModel(0, days, () =>
                {
                    ExportProvider.Current.Cancel();
                    Messenger.TrySend(new ShowViewClose(false));
                }) { StatusText = "" };

                // Progress events can come from the export thread, so value and text are posted to
                // the UI thread.
                var setStat = new EventHandler<ExportProgressEventArgs>((s, e) =>
                {
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        statInfo.SetValue(e.ExportedDay);
                        statInfo.StatusText = e.StatusMsg;
                    });
                });

                using (OverrideCursor.ShowWaitCursor())
                {
                    // The export runs as the dialog's callback while the dialog is open.
                    await ShowWindow.ShowDialogAsync(statInfo, null, () =>
                    {
                        try
                        {
                            // Subscribed before Connect and removed in the finally block, so
                            // handlers do not pile up across exports.
                            ExportProvider.Current.ProgressChanged += setStat;
                            // If Connect returns false, nothing is exported and the dialog simply
                            // closes.
                            if (ExportProvider.Current.Connect())
                            {
                                (ExportProvider.Current as IExportProviderWorkingTime)?.SetWorkingTimes(WorkingTime.CalcWorkingTimes);
                                (ExportProvider.Current as IExportProviderRefreshData)?.SetRefreshMonthFunction(() => GetItemsForMonth(firstDay), firstDay);

                                // Errors from an earlier export are cleared on the selected
                                // month's items, sorted by From, before they are exported.
                                viewMonth = GetItemsForCurrentMonth();
                                viewMonth.ForEach(x => x.Error = string.Empty);
                                ExportProvider.Current.ExportMonth(SelectedDate.Month, SelectedDate.Year, viewMonth);
                            }
                        }
                        catch (Exception exc)
                        {
                            ExcHandler.ShowException(exc);
                        }
                        finally
                        {
                            // The dialog closes with false whether the export succeeded or not,
                            // and the status text reports completion in both cases.
                            DispatcherHelper.CheckInvokeOnUI(() => Messenger.TrySend(new ShowViewClose(false)));
                            ExportProvider.Current.ProgressChanged -= setStat;
                            SetStatusInfoText("Main.Exort.Completed");
                        }
                    });
                }
            }
            catch (Exception exc)
            {
                // viewMonth is set only once the export has started; only then can errors be
                // mapped onto items.
                if (viewMonth != null)
                    ExtractExceptionToTimeItems(exc, viewMonth);

                ExcHandler.ShowException(exc);
            }
            finally
            {
                // Disconnects in every case, including after a failed Connect or a shown error.
                ExportProvider.Current.Disconnect();
            }
        }
        #endregion

        #region Synchronization

        /// <summary>
        ///     Command: Export one day with synchronization
        /// </summary>
        public IRelayCommand ExportSynchronize { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="ExportSynchronize"/>
        /// </summary>
        /// <returns></returns>
        private async Task RaiseExportSynchronize()
        {
            // The command form synchronizes the selected date.
            await RaiseExportSynchronize(selectedDate_);
        }

        /// <summary>
        /// Main-Handler <see cref="ExportSynchronize"/>
        /// </summary>
        /// <returns></returns>
        private async Task RaiseExportSynchronize(DateTime date)
        {
            // Without a current synchronization provider nothing happens.
            var exportSync = ExportSynchronization.Current;
            if (exportSync == null)
                return;

            List<TimeItem> viewDay = null;
            try
            {
                using (OverrideCursor.ShowWaitCursor())
                {
                    // Connect, the collection read and the export all run on a worker thread.
                    await Task.Run(() =>
                    {
                        if (exportSync.Connect())
                        {
                            (exportSync as IExportProviderWorkingTime)?.SetWorkingTimes(WorkingTime.CalcWorkingTimes);

                            // Only items that start on that day are exported, after their old
                            // errors are cleared.
                            viewDay = GetItemsForDay(date);
                            viewDay.ForEach(x => x.Error = string.Empty);
                            exportSync.ExportDate(date.Day, date.Month, date.Year, viewDay);
                            // A provider that offers extra information has it joined line by line
                            // into ExportSyncInformationen.
                            if (exportSync is IExportSynchronizationProviderExtraInformation syncExtra)
                                ExportSyncInformationen = string.Join(Environment.NewLine, syncExtra.ReadInformation());
                        }
                    });
                    // Written even when Connect returned false and nothing was exported.
                    SetStatusInfoText("Main.ExortSync.Completed");
                }
            }
            catch (Exception exc)
            {
                if (viewDay != null)
                    ExtractExceptionToTimeItems(exc, viewDay);

                ExcHandler.ShowException(exc);
                // The connection is dropped only after a failure; after success it stays open.
                exportSync.Disconnect();
            }
        }
        #endregion

        #region Diagnose

        /// <summary>
        /// Register Command ShowDiagnose
        /// </summary>
        public IRelayCommand ShowDiagnose { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="ShowDiagnose"/>
        /// </summary>
        /// <returns>Task</returns>
        private async Task RaiseShowDiagnose(string file)
        {
            try
            {
                DiagDataViewModel vm = null;
                using (OverrideCursor.ShowWaitCursor())
                {
                    vm = await Task.Run(() =>
                    {
                        // Without a file, the current data provider is inspected. With a file, the
                        // provider registered for its extension, compared as is, opens that file;
                        // none found throws.
                        if (string.IsNullOrWhiteSpace(file))
                            return new DiagDataViewModel(Messenger, DataProvider.Current);
                        else
                        {
                            var ext = Path.GetExtension(file);
                            var dp = DataProvider.Elements.FirstOrDefault(x => x.Extension == ext);
                            if (dp == null)
                                throw new Exception("Dem ausgewählten Dateityp ist kein DataProvider zugeordnet");
                            return new DiagDataViewModel(Messenger, dp, file);
                        }
                    });
                }

                // The view model is built on a worker thread, then shown in its own dialog window.
                await ShowWindow.ShowDialogWindowAsync(vm, vm.GetTitle());
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Register Command ShowWeekOverview
        /// </summary>
        public IRelayCommand ShowWeekOverview { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="ShowWeekOverview"/>
        /// </summary>
        /// <returns>Task</returns>
        private async Task RaiseShowWeekOverview(string file)
        {
            try
            {
                DiagWeekOverviewViewModel vm = null;
                using (OverrideCursor.ShowWaitCursor())
                {
                    vm = await Task.Run(() =>
                    {
                        // Same choice as the diagnose view: current provider without a file,
                        // otherwise the provider matching the file's extension.
                        if (string.IsNullOrWhiteSpace(file))
                            return new DiagWeekOverviewViewModel(Messenger, DataProvider.Current);
                        else
                        {
                            var ext = Path.GetExtension(file);
                            var dp = DataProvider.Elements.FirstOrDefault(x => x.Extension == ext);
                            if (dp == null)
                                throw new Exception("Dem ausgewählten Dateityp ist kein DataProvider zugeordnet");

                            return new DiagWeekOverviewViewModel(Messenger, dp, file);
                        }
                    });
                }

                // Shown only after the view model was built; a missing provider goes to the catch
                // below.
                await ShowWindow.ShowDialogWindowAsync(vm, vm.GetTitle());
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Register Command ShowMonthOverview
        /// </summary>
        public IRelayCommand ShowMonthOverview { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="ShowMonthOverview"/>
        /// </summary>
        /// <returns>Task</returns>
        private async Task RaiseShowMonthOverview(string file)
        {
            try
            {
                DiagMonthOverviewViewModel vm = null;
                using (OverrideCursor.ShowWaitCursor())
                {
                    vm = await Task.Run(() =>
                    {
                        // The month overview also receives the cost unit provider proxy, besides
                        // the chosen data provider.
                        if (string.IsNullOrWhiteSpace(file))
                            return new DiagMonthOverviewViewModel(Messenger, CostUnitProvider, DataProvider.Current);
                        else
                        {
                            var ext = Path.GetExtension(file);
                            var dp = DataProvider.Elements.FirstOrDefault(x => x.Extension == ext);
                            if (dp == null)
                                throw new Exception("Dem ausgewählten Dateityp ist kein DataProvider zugeordnet");

                            return new DiagMonthOverviewViewModel(Messenger, CostUnitProvider, dp, file);
                        }
                    });
                }

                // Built off the UI thread, then shown with its own title.
                await ShowWindow.ShowDialogWindowAsync(vm, vm.GetTitle());
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        #endregion

        #region Info

        /// <summary>
        /// Command: Show Info
        /// </summary>
        public IRelayCommand ShowInfo { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="ShowInfo"/>
        /// </summary>
        /// <returns></returns>
        private void RaiseShowInfo()
        {
            try
            {
                // Opens the about window, with the about data provider as content and a localized
                // title.
                ShowWindow.ShowDialogWindowAsync(AboutDataProvider, ResManager.GetLanguageText(c_ResxName, "Main.Command.About"));
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        #endregion

        /// <summary>
        /// Event: Application is resume
        /// </summary>
        private async void Undefined_OnResume()
        {
            // After a resume the selected date is synchronized first when enabled. Then the timer
            // is restarted and the view jumps to today.
            if (synchronizationActivated_)
                await RaiseExportSynchronize();

            SetAutoTimesetTimer();
            RaiseCurrentDate();
        }

        /// <summary>
        /// Event: Unfinished breaks
        /// </summary>
        /// <param name="unfinishedBreakFrom">Time since which no new booking can be recorded</param>
        private void Undefined_UnfishedBreaks(DateTime? unfinishedBreakFrom)
        {
            // No time means the breaks are finished, so the previous footer entry is removed.
            if (!unfinishedBreakFrom.HasValue)
            {
                if (lastUnfishedBreaksMessage_ != null)
                    RemoveExtendedStatus(lastUnfishedBreaksMessage_);
                lastUnfishedBreaksMessage_ = null;
                return;
            }

            // The resource text is formatted with the time. The exact text is kept so that entry
            // can be removed later.
            lastUnfishedBreaksMessage_ = string.Format(ResManager.GetLanguageText(c_ResxName, "Main.UnfinishedBreak"),
                                                       unfinishedBreakFrom);
            AddNewExtendedStatus(lastUnfishedBreaksMessage_);
        }
        #region Properties.TimeSelection

        /// <summary>
        /// Read the configuration for the selection of the time
        /// </summary>
        /// <param name="settingName"></param>
        private void ReadConfiguration_TimeSelection(string settingName = null)
        {
        }

        /// <summary>
        /// Create commands for the TimeSelection
        /// </summary>
        private void CreateCommands_TimeSelection()
        {
            // Date navigation commands all go through the SelectedDate setter, which loads missing
            // months.
            CurrentDate = new RelayCommand(RaiseCurrentDate, true);
            PreviousDate = new RelayCommand(RaisePreviousDate, true);
            NextDate = new RelayCommand(RaiseNextDate, true);

            // Hook into the workingtime
            WorkingTime.SetNewConfiguration(() => OnPropertyChanged(nameof(WorkingTimes)));
        }

        /// <summary>
        /// Gets or sets the Selected Date
        /// </summary>
        public DateTime SelectedDate
        {
            get { return selectedDate_; }
            set
            {
                // Only a real change loads data: months the new range needs are read in the
                // background, and loaded ones are skipped. ApplyData still recomputes the sums
                // when nothing new is read.
                if (SetField(ref selectedDate_, value))
                    LoadTimeItemsAsync();
            }
        }

        /// <summary>
        /// Command: Set Current Date
        /// </summary>
        public IRelayCommand CurrentDate { get; private set; }

        /// <summary>
        /// <see cref="CurrentDate"/>
        /// </summary>
        private void RaiseCurrentDate()
        {
            // Jumps to today without a time part, matching how selectedDate_ starts.
            SelectedDate = DateTime.Now.Date;
        }

        /// <summary>
        /// Command: Set Previous Date
        /// </summary>
        public IRelayCommand PreviousDate { get; private set; }

        /// <summary>
        /// <see cref="PreviousDate"/>
        /// </summary>
        private void RaisePreviousDate()
        {
            // Stepping one day can cross into a month that is not loaded yet; the setter loads it.
            SelectedDate = SelectedDate.AddDays(-1);
        }

        /// <summary>
        /// Command: Set Next Date
        /// </summary>
        public IRelayCommand NextDate { get; private set; }

        /// <summary>
        /// <see cref="NextDate"/>
        /// </summary>
        private void RaiseNextDate()
        {
            SelectedDate = SelectedDate.AddDays(1);
        }

        /// <summary>
        /// Provider for the working times
        /// </summary>
        private WorkingTimeProvider WorkingTime { get; }

        /// <summary>
        /// Gets the working times per day of week
        /// </summary>
        public Dictionary<DayOfWeek, WorkScheduler.Controls.Primitives.WorkingTime> WorkingTimes
        {
            // Returns a new copy on every read, so the change notification from WorkingTime's
            // configuration hook gives bindings a new instance.
            get { return WorkingTime.WorkingTimes.ToDictionary(x => x.Key, x => x.Value); }
        }
        #endregion

        #region Favourite

        /// <summary>
        /// Create Commands
        /// </summary>
        private void CreateCommands_Favourite()
        {
            FavouriteAdmin = AsyncCommands.Create(RaiseFavouriteAdmin);
            AddNewFavourite = new RelayCommand(RaiseAddNewFavourite, CanAddNewFavourite, false);
            ApplyFavourite = new RelayCommand<Favourite>(RaiseApplyFavourite, CanApplyFavourite, false);
        }

        /// <summary>
        /// Read All config Elements
        /// </summary>
        private void UpdateFavourites()
        {
            if (!DispatcherHelper.CheckOnDispatcherThread())
                throw new InvalidOperationException("Not the Dispatcher-Thread");

            // Copied into a new collection, so the bound list and the provider's list are separate
            // objects that AddNewFavourite updates one after the other.
            var fav = new ObservableCollection<Favourite>();
            foreach (var curitem in FavouriteProvider.Current.Favourites)
                fav.Add(curitem);

            Favourites = fav;
        }

        /// <summary>
        /// Command: Administration of the Favourite
        /// </summary>
        public IRelayCommand FavouriteAdmin { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="FavouriteAdmin"/>
        /// </summary>
        /// <returns></returns>
        private async Task RaiseFavouriteAdmin()
        {
            try
            {
                var vm = SimpleIoc.Default.CreateInstance<FavouriteAdminViewModel>();
                var saveData = await ShowWindow.ShowDialogWindowAsync(vm, vm.GetTitle());

                // Reloaded whatever the result; the bound list is rebuilt only after a save.
                FavouriteProvider.Current.Load();
                if (saveData)
                    UpdateFavourites();
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Command: Add new Favourite
        /// </summary>
        public IRelayCommand AddNewFavourite { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="AddNewFavourite"/>
        /// </summary>
        private void RaiseAddNewFavourite()
        {
            try
            {
                using (OverrideCursor.ShowWaitCursor())
                {
                    var newFav = new Favourite(SelectedTimeItem.ProjectNumber, SelectedTimeItem.Task,
                                               SelectedTimeItem.Caption);

                    // IndexOf uses Favourite's own equality, so a favourite that counts as equal
                    // is updated in place instead of being added again.
                    int idx = Favourites.IndexOf(newFav);
                    if (idx < 0)
                        Favourites.Add(newFav);
                    else
                        Favourites[idx].SetNewValues(newFav.CostUnit, newFav.Task, newFav.Caption);

                    // The same lookup is repeated on the provider's list, which is the one that
                    // gets saved.
                    idx = FavouriteProvider.Current.Favourites.IndexOf(newFav);
                    if (idx < 0)
                        FavouriteProvider.Current.Favourites.Add(newFav);
                    else
                        FavouriteProvider.Current.Favourites[idx].SetNewValues(newFav.CostUnit, newFav.Task, newFav.Caption);

                    // Persisted at once, after both lists are updated.
                    FavouriteProvider.Current.Save();

                    SetStatusInfoText("Main.Favourite.AddNew");
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Can Add New Favourite
        /// </summary>
        /// <returns></returns>
        private bool CanAddNewFavourite()
        {
            return SelectedTimeItem != null;
        }

        /// <summary>
        /// Command: Apply the selected favourite
        /// </summary>
        public IRelayCommand ApplyFavourite { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="ApplyFavourite"/>
        /// </summary>
        private void RaiseApplyFavourite(Favourite fav)
        {
            try
            {
                // Copies cost unit key, task and caption from the favourite into the selected
                // item.
                SelectedTimeItem.CostUnit = fav.CostUnitKey;
                SelectedTimeItem.Task = fav.Task;
                SelectedTimeItem.Caption = fav.Caption;

                SetStatusInfoText("Main.Favourite.Applied");
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Can Apply Favourite
        /// </summary>
        /// <returns></returns>
        private bool CanApplyFavourite(Favourite fav)
        {
            // Needs both a favourite parameter and a selection.
            return fav != null && SelectedTimeItem != null;
        }

        /// <summary>
        /// Gets or sets the collection of favourite
        /// </summary>
        public ObservableCollection<Favourite> Favourites
        {
            get { return favourites_; }
            private set { SetField(ref favourites_, value); }
        }
        #endregion

        #region Properties.Options

        /// <summary>
        ///     Gets or sets whether to show week or month
        /// </summary>
        public SchedulerViewMode ViewMode
        {
            get { return viewMode_; }
            // A real change is persisted at once; RaiseViewModeChange then loads the range for the
            // new mode.
            set { if (SetField(ref viewMode_, value)) WriteConfiguration(); }
        }

        /// <summary>
        ///     Commando: Switch view mode
        /// </summary>
        public IRelayCommand ViewModeChange { get; private set; }

        /// <summary>
        ///     Main-Handler <see cref="ViewModeChange" />
        /// </summary>
        private void RaiseViewModeChange(SchedulerViewMode viewMode)
        {
            try
            {
                // Setting ViewMode alone does not reload. The following load reads only the months
                // of the new range that are not loaded yet.
                ViewMode = viewMode;
                LoadTimeItemsAsync();
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Command: Administration of the Options
        /// </summary>
        public IRelayCommand OptionAdmin { get; private set; }

        /// <summary>
        /// Main-Handler <see cref="OptionAdmin"/>
        /// </summary>
        /// <returns></returns>
        private async Task RaiseOptionAdmin()
        {
            try
            {
                var vm = SimpleIoc.Default.CreateInstance<OptionViewModel>();
                await ShowWindow.ShowDialogWindowAsync(vm, vm.GetTitle());
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// On/Off Synchronization
        /// </summary>
        public bool SynchronizationActivated
        {
            get
            {
                return synchronizationActivated_;
            }

            set
            {
                // Persists all four saved options on a real change; during ReadConfiguration the
                // write is suppressed.
                if (SetField(ref synchronizationActivated_, value))
                    WriteConfiguration();
            }
        }

        /// <summary>
        /// On/Off Sync in idle state
        /// </summary>
        public bool SyncronizationLastDayActivated
        {
            get
            {
                return syncronizationLastDayActivated_;
            }

            set
            {
                // A runtime change is saved but does not start or stop the one-shot timer from
                // SetSyncLastData.
                if (SetField(ref syncronizationLastDayActivated_, value))
                    WriteConfiguration();
            }
        }

        /// <summary>
        /// Gets or sets the value of auto scroll view mode
        /// </summary>
        public bool AutoScrollActivated
        {
            get
            {
                return autoScrollActivated_;
            }

            set
            {
                if (SetField(ref autoScrollActivated_, value))
                    WriteConfiguration();
            }
        }
        #endregion

        #region SetDurations

        /// <summary>
        /// Calculate the Workingtime of a day
        /// </summary>
        /// <param name="date"></param>
        /// <returns>Count of hours</returns>
        private double GetWorkingTimeForDay(DateTime date)
        {
            // Target hours for the weekday, taken from WorkingTime.CalcWorkingTimes; the value
            // depends only on the day of week.
            return WorkingTime.CalcWorkingTimes[date.DayOfWeek];
        }

        /// <summary>
        /// Read the configuration for the StatusView
        /// </summary>
        /// <param name="settingName"></param>
        private void ReadConfiguration_StatusView(string settingName = null)
        {
            // Each status-message flag is refreshed only on a full read or for its own setting
            // name.
            if (settingName == null || settingName == Settings.StatusMessageExceedingRelateEntirePeriod.ToString())
                messageExceedingRelateEntirePeriod_ = bool.Parse(ApplicationConfiguration.GetOptionAsString(Settings.StatusMessageExceedingRelateEntirePeriod));

            if (settingName == null || settingName == Settings.StatusMessageExceedingMonthlyWorkingTime.ToString())
                messageExceedingMonthlyWorkingTime_ = bool.Parse(ApplicationConfiguration.GetOptionAsString(Settings.StatusMessageExceedingMonthlyWorkingTime));

            if (settingName == null || settingName == Settings.StatusMessageExceedingWeeklyWorkingTime.ToString())
                messageExceedingWeeklyWorkingTime_ = bool.Parse(ApplicationConfiguration.GetOptionAsString(Settings.StatusMessageExceedingWeeklyWorkingTime));

            if (settingName == null || settingName == Settings.StatusMessageExceedingDailyWorkingTime.ToString())
                messageExceedingDailyWorkingTime_ = bool.Parse(ApplicationConfiguration.GetOptionAsString(Settings.StatusMessageExceedingDailyWorkingTime));

            if (settingName == null || settingName == Settings.StatusMessageExceedingLegalWorkingTime.ToString())
                messageExceedingLegalWorkingTime_ = bool.Parse(ApplicationConfiguration.GetOptionAsString(Settings.StatusMessageExceedingLegalWorkingTime));

            // Controls whether compensatory time off lowers the target hours the way an official
            // holiday does.
            if (settingName == null || settingName == Settings.CompensatoryTimeOfAsHolidayForWorkingTimes.ToString())
                compensatoryTimeOfAsHolidayForWorkingTimes_ = bool.Parse(ApplicationConfiguration.GetOptionAsString(Settings.CompensatoryTimeOfAsHolidayForWorkingTimes));

            // Sums are recomputed after every settings read, even an unrelated one. Before the
            // collection exists, SetDurations leaves every value at zero.
            SetDurations();
        }

        /// <summary>
        /// Calculate the working hours for the given period
        /// </summary>
        /// <param name="firstDay">Period frist date</param>
        /// <param name="lastDay">Period last date</param>
        /// <param name="officialHoliday">Day of the month with official holiday</param>
        /// <returns></returns>
        private double GetWorkingHours(DateTime firstDay, DateTime lastDay, Dictionary<DateTime, double> officialHoliday)
        {
            double result = 0;

            var curDay = firstDay;
            // Both ends are inclusive. The days are compared as dictionary keys, so they must
            // carry no time part to match the holiday dates.
            while (curDay <= lastDay)
            {
                if (officialHoliday.TryGetValue(curDay, out var count))
                {
                    // With an 8 h target, holiday items totalling 8 h on that day add 0, totalling
                    // 4 h add 4, and totalling 10 h add 0 rather than -2.
                    result += Math.Max(0, GetWorkingTimeForDay(curDay) - count);
                }
                else
                {
                    result += GetWorkingTimeForDay(curDay);
                }
                curDay = curDay.AddDays(1);
            }

            return result;
        }

        /// <summary>
        /// Calculate the substracted working hours to known by the official holidays and compensatory time off
        /// </summary>
        /// <param name="viewItems"></param>
        /// <param name="includeCompensatoryTimeOff"></param>
        /// <returns></returns>
        private Dictionary<DateTime, double> GetSubstractedDays(IOrderedEnumerable<TimeItem> viewItems, bool includeCompensatoryTimeOff)
        {
            // Hours of official holidays, plus compensatory time off when requested, summed per
            // start day.
            return viewItems.Where(ti => ti.Type == TimeItemTypes.OfficialHoliday
                                      || (includeCompensatoryTimeOff && ti.Type == TimeItemTypes.CompensatoryTimeOff))
                            .GroupBy(ti => ti.From.Date)
                            .ToDictionary(key => key.Key, value => value.Sum(ti => ti.Duration.TotalHours));
        }

        /// <summary>
        /// Calculate the working hours for the given range
        /// </summary>
        /// <param name="items">TimeItems for the period</param>
        /// <param name="firstDay">Period first date</param>
        /// <param name="lastDay">Period last date</param>
        /// <returns></returns>
        private double GetWorkingTimes(IEnumerable<TimeItem> items, DateTime firstDay, DateTime lastDay)
        {
            // The last moment of the last day, one second before the next midnight, so the window
            // covers whole days.
            DateTime realyLastDay = lastDay.AddDays(1).AddSeconds(-1);
            // Items overlapping the window count as worked time, except breaks, compensatory time
            // off and official holidays.
            var range = items.Where(x => realyLastDay > x.From && firstDay < x.Till && x.Type != TimeItemTypes.Break
                                         && x.Type != TimeItemTypes.CompensatoryTimeOff && x.Type != TimeItemTypes.OfficialHoliday);

            var result = 0.0;
            foreach (var val in range)
            {
                // Each item is clipped to the window. An item from 22:00 to 02:00 the next morning
                // counts just under two hours toward the first day alone.
                var diff = TimeSpan.FromTicks(Math.Min(val.Till.Ticks, realyLastDay.Ticks) - Math.Max(val.From.Ticks, firstDay.Ticks));

                // Holiday and Ill items are capped at the target hours of their start weekday, so
                // an all-day sick entry counts 8 h against an 8 h target.
                if (diff.TotalHours > GetWorkingTimeForDay(val.From) && (val.Type == TimeItemTypes.Holiday || val.Type == TimeItemTypes.Ill))
                    diff = TimeSpan.FromHours(GetWorkingTimeForDay(val.From));

                result += diff.TotalHours;
            }

            return result;
        }

        /// <summary>
        /// Views the exceeding of working time
        /// </summary>
        private async void ShowExceeding()
        {
            // No dialog during startup, while the helper is locked or while the grid is being
            // dragged.
            if (!initialized_ || undefinedTimeItems_.CurrentlyLocked || IsDragging)
                return;

            // The dialog receives all four flags, so it shows every exceeded limit, not only the
            // one that triggered it.
            var vm = new ExceedingBoxViewModel()
            {
                ExceedingMonthlyWorkingTime = ExceedingMonthlyWorkingTime,
                ExceedingWeeklyWorkingTime = ExceedingWeeklyWorkingTime,
                ExceedingDailyWorkingTime = ExceedingDailyWorkingTime,
                ExceedingLegalWorkingTime = ExceedingLegalWorkingTime
            };
            await ShowWindow.ShowDialogOwnWindowAsync(vm);
        }

        /// <summary>
        /// Ad a new entry to the extended status line
        /// </summary>
        /// <param name="message">Message that appears in the tooltip</param>
        /// <param name="command">Command</param>
        /// <param name="tag">Tag</param>
        private void AddNewExtendedStatus(string message, ICommand command = null, object tag = null)
        {
            // The tag lets later code find this entry again, as the obsolete-message handling does
            // with its keys.
            ExtendedStatus.Add(new WorkScheduler.Model.ExtendedStatus(message, command) { Tag = tag });
        }

        /// <summary>
        /// Remove an entry to the extended status line
        /// </summary>
        /// <param name="message">Message that appears in the tooltip</param>
        private void RemoveExtendedStatus(string message)
        {
            // Removes whatever entry the collection treats as equal to a new one with this message
            // and no command.
            ExtendedStatus.Remove(new WorkScheduler.Model.ExtendedStatus(message, null));
        }

        /// <summary>
        /// Set Durations, etc.
        /// </summary>
        public void SetDurations()
        {
            try
            {
                // Selected values cover the selected date's month and week up to that date.
                // Current values use today and, depending on the entire-period option, either the
                // whole month and week or only up to today.
                var selMonthEffectedHours = TimeSpan.Zero;
                var selWeekEffectedHours = TimeSpan.Zero;
                var selDayEffectedHours = TimeSpan.Zero;

                double curMonthEffectedHours = 0, curMonthWorkingHours = 0;
                double curWeekEffectedHours = 0, curWeekWorkingHours = 0;
                double curDayEffectedHours = 0, curDayWorkingHours = 0;
                double selMonthLegalHours = 0;
                double selWeekLegalHours = 0;
                double selDayLegalHours = 0;
                double monthToDateEffectedHours = 0, monthToDateWorkingHours = 0;

                // Before the first load every value stays zero.
                if (timeitems_ != null)
                {
                    var monthStart = new DateTime(SelectedDate.Year, SelectedDate.Month, 1);
                    var monthEnd = SelectedDate.Date;

                    // Start of the selected week on Monday. The offset is -(7 + day - 1) % 7:
                    // Wednesday (3) gives -9 % 7 = -2, Sunday (0) gives -6 and Monday gives 0.
                    var weekStart = SelectedDate.AddDays(-(7 + (int)SelectedDate.DayOfWeek - 1) % 7);
                    var weekEnd = SelectedDate.Date;

                    // One query fetches the union of month and week, because a week can begin in
                    // the previous month.
                    var firstDate = monthStart < weekStart ? monthStart : weekStart;
                    var lastDate = monthEnd > weekEnd ? monthEnd : weekEnd;

                    var viewItems = GetItemsForRange(firstDate, lastDate).OrderBy(x => x.From);
                    // Subtracted holiday hours are computed once and shared by the month, week and
                    // day sums.
                    var substractedDays = GetSubstractedDays(viewItems, compensatoryTimeOfAsHolidayForWorkingTimes_);


                    selMonthLegalHours = GetWorkingHours(monthStart, monthEnd, substractedDays);
                    selMonthEffectedHours = TimeSpan.FromHours(GetWorkingTimes(viewItems, monthStart, monthEnd));

                    selWeekLegalHours = GetWorkingHours(weekStart, weekEnd, substractedDays);
                    selWeekEffectedHours = TimeSpan.FromHours(GetWorkingTimes(viewItems, weekStart, weekEnd));

                    selDayLegalHours = GetWorkingHours(SelectedDate, SelectedDate, substractedDays);
                    selDayEffectedHours = TimeSpan.FromHours(GetWorkingTimes(viewItems, SelectedDate, SelectedDate));

                    var curDate = DateTime.Now.Date;
                    monthStart = new DateTime(curDate.Year, curDate.Month, 1);
                    // With the entire-period option, targets and worked hours run to month end and
                    // to Sunday, so a flag means the whole period is used up. Otherwise they stop
                    // at today.
                    monthEnd = messageExceedingRelateEntirePeriod_ ? monthStart.AddMonths(1).AddDays(-1) : curDate;
                    weekStart = curDate.AddDays(-(7 + (int)curDate.DayOfWeek - 1) % 7);
                    weekEnd = messageExceedingRelateEntirePeriod_ ? weekStart.AddDays(6) : curDate;

                    firstDate = monthStart < weekStart ? monthStart : weekStart;
                    lastDate = monthEnd > weekEnd ? monthEnd : weekEnd;

                    viewItems = GetItemsForRange(firstDate, lastDate).OrderBy(x => x.From);
                    substractedDays = GetSubstractedDays(viewItems, compensatoryTimeOfAsHolidayForWorkingTimes_);

                    curMonthWorkingHours = GetWorkingHours(monthStart, monthEnd, substractedDays);
                    curMonthEffectedHours = GetWorkingTimes(viewItems, monthStart, monthEnd);

                    curWeekWorkingHours = GetWorkingHours(weekStart, weekEnd, substractedDays);
                    curWeekEffectedHours = GetWorkingTimes(viewItems, weekStart, weekEnd);

                    curDayWorkingHours = GetWorkingHours(curDate, curDate, substractedDays);
                    curDayEffectedHours = GetWorkingTimes(viewItems, curDate, curDate);

                    // Month-to-date values drive ClosingTime. They equal the current month values
                    // unless the month end lies after today.
                    if (monthEnd != curDate)
                    {
                        monthToDateWorkingHours = GetWorkingHours(monthStart, curDate, substractedDays);
                        monthToDateEffectedHours = GetWorkingTimes(viewItems, monthStart, curDate);
                    }
                    else
                    {
                        monthToDateWorkingHours = curMonthWorkingHours;
                        monthToDateEffectedHours = curMonthEffectedHours;
                    }
                }

                SelectedMonthEffectedHours = selMonthEffectedHours.TotalHours;
                SelectedMonthWorkingHours = selMonthLegalHours;

                SelectedWeekEffectedHours = selWeekEffectedHours.TotalHours;
                SelectedWeekWorkingHours = selWeekLegalHours;

                SelectedDayEffectedHours = selDayEffectedHours.TotalHours;
                SelectedDayWorkingHours = selDayLegalHours;

                CurrentMonthEffectedHours = curMonthEffectedHours;
                CurrentMonthWorkingHours = curMonthWorkingHours;

                CurrentWeekEffectedHours = curWeekEffectedHours;
                CurrentWeekWorkingHours = curWeekWorkingHours;

                CurrentDayEffectedHours = curDayEffectedHours;
                CurrentDayWorkingHours = curDayWorkingHours;

                if (undefinedTimeItems_ != null)
                {
                    var estimatedEnd = undefinedTimeItems_.Till;
                    // Estimated closing time is the open item's Till plus the month-to-date hours
                    // still missing. Till 15:00, target 120 h and worked 118 h give 17:00; being 1
                    // h ahead gives 14:00.
                    estimatedEnd = estimatedEnd.AddHours(monthToDateWorkingHours - monthToDateEffectedHours);

                    // Only the time of day is kept, so an estimate past midnight wraps around.
                    ClosingTime = estimatedEnd.TimeOfDay;
                }

                // A limit counts as exceeded once worked hours reach the target and the target is
                // positive, so periods without target hours never trigger.
                ExceedingMonthlyWorkingTime = curMonthEffectedHours >= curMonthWorkingHours && curMonthWorkingHours > 0;
                ExceedingWeeklyWorkingTime = curWeekEffectedHours >= curWeekWorkingHours && curWeekWorkingHours > 0;
                ExceedingDailyWorkingTime = curDayEffectedHours >= curDayWorkingHours && curDayWorkingHours > 0;
                // The legal flag is raised at ten or more worked hours today, independent of the
                // configured targets.
                ExceedingLegalWorkingTime = curDayEffectedHours >= 10;
            }
            catch (Exception exc)
            {
                // Errors are only logged; properties not yet assigned keep their previous values.
                LogProvider.WriteError(exc);
            }
        }

        /// <summary>
        /// Effected hours by selected month
        /// </summary>
        public double SelectedMonthEffectedHours
        {
            get { return selectedMonthEffectedHours_; }
            private set { SetField(ref selectedMonthEffectedHours_, value); }
        }

        /// <summary>
        /// Working hours by selected month
        /// </summary>
        public double SelectedMonthWorkingHours
        {
            get { return selectedMonthWorkingHours_; }
            private set { SetField(ref selectedMonthWorkingHours_, value); }
        }

        /// <summary>
        /// Effected hours by selected week
        /// </summary>
        public double SelectedWeekEffectedHours
        {
            get { return selectedWeekEffectedHours_; }
            private set { SetField(ref selectedWeekEffectedHours_, value); }
        }

        /// <summary>
        /// Working hours by selected week
        /// </summary>
        public double SelectedWeekWorkingHours
        {
            get { return selectedWeekWorkingHours_; }
            private set { SetField(ref selectedWeekWorkingHours_, value); }
        }

        /// <summary>
        /// Effected hours by selected day
        /// </summary>
        public double SelectedDayEffectedHours
        {
            get { return selectedDayEffectedHours_; }
            private set { SetField(ref selectedDayEffectedHours_, value); }
        }

        /// <summary>
        /// Working hours by selected day
        /// </summary>
        public double SelectedDayWorkingHours
        {
            get { return selectedDayWorkingHours_; }
            private set { SetField(ref selectedDayWorkingHours_, value); }
        }

        /// <summary>
        /// Effected hours by current month
        /// </summary>
        public double CurrentMonthEffectedHours
        {
            get { return currentMonthEffectedHours_; }
            private set { SetField(ref currentMonthEffectedHours_, value); }
        }

        /// <summary>
        /// Working hours by current month
        /// </summary>
        public double CurrentMonthWorkingHours
        {
            get { return currentMonthWorkingHours_; }
            private set { SetField(ref currentMonthWorkingHours_, value); }
        }

        /// <summary>
        /// Effected hours by current week
        /// </summary>
        public double CurrentWeekEffectedHours
        {
            get { return currentWeekEffectedHours_; }
            private set { SetField(ref currentWeekEffectedHours_, value); }
        }

        /// <summary>
        /// Working hours by current week
        /// </summary>
        public double CurrentWeekWorkingHours
        {
            get { return currentWeekWorkingHours_; }
            private set { SetField(ref currentWeekWorkingHours_, value); }
        }

        /// <summary>
        /// Effected hours by current day
        /// </summary>
        public double CurrentDayEffectedHours
        {
            get { return currentDayEffectedHours_; }
            private set { SetField(ref currentDayEffectedHours_, value); }
        }

        /// <summary>
        /// Working hours by current day
        /// </summary>
        public double CurrentDayWorkingHours
        {
            get { return currentDayWorkingHours_; }
            private set { SetField(ref currentDayWorkingHours_, value); }
        }

        /// <summary>
        /// @Clock Time
        /// </summary>
        public TimeSpan ClosingTime
        {
            get { return closingTime_; }
            private set { SetField(ref closingTime_, value); }
        }

        /// <summary>
        ///     Gets the text for the synchronizationstatus
        /// </summary>
        public string ExportSyncInformationen
        {
            get { return exportSyncInformationen_; }
            private set { SetField(ref exportSyncInformationen_, value); }
        }

        /// <summary>
        /// Grid is in dragging mode
        /// </summary>
        public bool IsDragging
        {
            get
            {
                return isDragging_;
            }

            set
            {
                SetField(ref isDragging_, value);
            }
        }

        /// <summary>
        /// Exceeding monthly working time
        /// </summary>
        public bool ExceedingMonthlyWorkingTime
        {
            get
            {
                return exceedingMonthlyWorkingTime_;
            }

            private set
            {
                // The dialog opens only when the flag turns on and its status-message option is
                // enabled. Staying exceeded does not reopen it.
                if (SetField(ref exceedingMonthlyWorkingTime_, value)
                    && exceedingMonthlyWorkingTime_
                    && messageExceedingMonthlyWorkingTime_)
                    ShowExceeding();
            }
        }

        /// <summary>
        /// Exceeding weekly working time
        /// </summary>
        public bool ExceedingWeeklyWorkingTime
        {
            get
            {
                return exceedingWeeklyWorkingTime_;
            }

            private set
            {
                // Same rule for the week: only the switch to exceeded, with its option enabled,
                // opens the dialog.
                if (SetField(ref exceedingWeeklyWorkingTime_, value)
                    && exceedingWeeklyWorkingTime_
                    && messageExceedingWeeklyWorkingTime_)
                    ShowExceeding();
            }
        }

        /// <summary>
        /// Exceeding daily working time
        /// </summary>
        public bool ExceedingDailyWorkingTime
        {
            get
            {
                return exceedingDailyWorkingTime_;
            }

            private set
            {
                // Same rule for the day, based on the day's target hours.
                if (SetField(ref exceedingDailyWorkingTime_, value)
                    && exceedingDailyWorkingTime_
                    && messageExceedingDailyWorkingTime_)
                    ShowExceeding();
            }
        }

        /// <summary>
        /// Exceeding legal working time
        /// </summary>
        public bool ExceedingLegalWorkingTime
        {
            get
            {
                return exceedingLegalWorkingTime_;
            }

            private set
            {
                // Same rule for the fixed daily limit computed in SetDurations.
                if (SetField(ref exceedingLegalWorkingTime_, value)
                    && exceedingLegalWorkingTime_
                    && messageExceedingLegalWorkingTime_)
                    ShowExceeding();
            }
        }
        #endregion

        #region Properties.StatusText

        /// <summary>
        /// Set the status info message from Resource
        /// </summary>
        /// <param name="resxKey">Resource-Key</param>
        /// <param name="args">Further arguments</param>
        private void SetStatusInfoText(string resxKey, params object[] args)
        {
            // The resource text is used as a composite format string for the arguments.
            string message = string.Format(ResManager.GetLanguageText(c_ResxName, resxKey), args);
            SetStatusText(message);
        }

        /// <summary>
        /// Set the status info message dirct
        /// </summary>
        /// <param name="text">Message</param>
        private void SetStatusText(string text)
        {
            StatusText = text;

            // History is limited to ten entries by dropping the oldest first.
            while (StatusTexts.Count > 10)
                StatusTexts.RemoveAt(0);
        }

        /// <summary>
        /// TimeItem from undefinedTimeItems_ is save
        /// </summary>
        private void SetStatusLastSelect()
        {
            // Shows the open item's cost unit, start and duration whenever the helper reports a
            // change.
            SetStatusInfoText("Main.LastItem", undefinedTimeItems_.CostUnit, undefinedTimeItems_.From, undefinedTimeItems_.Duration);
        }

        /// <summary>
        /// Gets or sets the StatusText
        /// </summary>
        public string StatusText
        {
            get
            {
                return lastStatusText_;
            }

            private set
            {
                // Only a changed text is appended, so repeating the same message adds no history
                // entry. The append happens on the UI thread.
                if (SetField(ref lastStatusText_, value))
                    DispatcherHelper.CheckBeginInvokeOnUI(() => StatusTexts.Add(lastStatusText_));
            }
        }
        #endregion

        #region AutoUpdater

        /// <summary>
        /// Create Commands
        /// </summary>
        private void CreateCommands_AutoUpdater()
        {
            InstallNewVersion = new RelayCommand(RaiseInstallNewVersion, CanRaiseInstallNewVersion, false);
        }

        /// <summary>
        /// Initialize <see cref="AutoUpdater"/>
        /// </summary>
        private void Initialize_AutoUpdate()
        {
            // Footer entry and command state follow every version change reported by the updater.
            AutoUpdater.NewVersionChanged += AutoUpdater_NewVersionChanged;
        }

        /// <summary>
        /// Resource key shared by the footer entry's add and remove, so removal finds the same
        /// text.
        /// </summary>
        private const string c_Lang_InstallNewVersion = "Main.Command.InstallNewVersion";

        /// <summary>
        /// Get the New-Version informaation for the message body
        /// </summary>
        /// <returns></returns>
        private string GetNewVersionBody()
        {
            // Empty while no newer version is pending.
            if (AutoUpdater.NewVersion == null)
                return string.Empty;

            return ResManager.GetLanguageTextFormat(c_ResxName, "NewVersion.Body",
                AutoUpdater.NewVersion.Version, AutoUpdater.NewVersion.VersionType, AutoUpdater.NewVersion.Description);
        }

        /// <summary>
        /// Get the New-Version informaation for the message title
        /// </summary>
        /// <returns></returns>
        private string GetNewVersionTitle()
        {
            if (AutoUpdater.NewVersion == null)
                return string.Empty;

            return ResManager.GetLanguageTextFormat(c_ResxName, "NewVersion.Title",
                AutoUpdater.NewVersion.Version, AutoUpdater.NewVersion.VersionType);
        }

        /// <summary>
        ///     Command: Install New version
        /// </summary>
        public IRelayCommand InstallNewVersion { get; private set; }


        /// <summary>
        /// Main-Handler <see cref="InstallNewVersion"/>
        /// </summary>
        private void RaiseInstallNewVersion()
        {
            var messageResult = MessageBox.Show(GetNewVersionBody(), GetNewVersionTitle(),
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            // Cancel drops the offered version and disables the command; No leaves it pending for
            // later.
            if (messageResult == MessageBoxResult.Cancel)
            {
                AutoUpdater.resetVersion();
                InstallNewVersion.RaiseCanExecuteChanged();
                return;
            }
            if (messageResult == MessageBoxResult.Yes)
            {
                // Yes launches the downloaded file through the shell, then quits the application
                // on the UI thread.
                Process.Start(new ProcessStartInfo(AutoUpdater.NewVersion.FilePath) { UseShellExecute = true });
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    WorkScheduler.Services.WorkSchedulerCommands.QuitWindow.Execute(this, null);
                });
            }
        }

        /// <summary>
        /// Can RaiseInstallNewVersion
        /// </summary>
        /// <returns></returns>
        private bool CanRaiseInstallNewVersion()
        {
            // Enabled only while a newer version is pending.
            return AutoUpdater.NewVersion != null;
        }

        /// <summary>
        /// Notification, that new version exists
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoUpdater_NewVersionChanged(object sender, EventArgs e)
        {
            // A cleared version removes the footer entry found by its text. A new version updates
            // the status line and command state and adds a footer entry bound to the install
            // command, on the UI thread.
            if (AutoUpdater.NewVersion == null)
                RemoveExtendedStatus(ResManager.GetLanguageText(c_ResxName, c_Lang_InstallNewVersion));
            else
            {
                DispatcherHelper.CheckInvokeOnUI(() =>
                {
                    SetStatusText(GetNewVersionTitle());
                    InstallNewVersion.RaiseCanExecuteChanged();
                    AddNewExtendedStatus(ResManager.GetLanguageText(c_ResxName, c_Lang_InstallNewVersion), InstallNewVersion);
                });
            }
        }
        #endregion
    }
}
