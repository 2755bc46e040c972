/*
 * Backs an administration view for cost units and their tasks. It loads both collections and the
 * cost types from plugin providers, and it sorts and filters them through their default WPF
 * collection views. Commands merge entries from the clipboard, from an export-synchronization
 * source or from manual input. WriteCostUnit and WriteTask do the merging: each matches an
 * existing entry by Guid, then by description, and otherwise adds one under the next free key.
 * Refresh has to run before most commands, because they read the collections and filtered views it
 * sets up. Save persists both providers, clears the change flags and closes the window through the
 * messenger, while Cancel only closes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Localization;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Notification;
using WorkScheduler.Base.Service;
using WorkScheduler.Base.Util;
using WorkScheduler.Controls;
using WorkScheduler.View;

namespace WorkScheduler.ViewModel
{
    /// <summary>
    /// Each property setter below calls SetField and does its follow-up work only when that call
    /// returns true.
    /// </summary>
    public class CostUnitAdminViewModel : Base.Model.ViewModelBase
    {
        #region Konstanten

        /// <summary>
        /// Resource group for every localized text read in this class; the keys below are looked up
        /// within it.
        /// </summary>
        private const string c_LangGroup                = "WorkScheduler.General";

        private const string c_LangNewCostUnitTitle     = "CostUnitAdmin.NewCostUnit.Title";
        private const string c_LangNewCostUnitText      = "CostUnitAdmin.NewCostUnit.Text";
        
        /// <summary>
        /// Error text keys: the first is used by InsertCostUnit, the second by
        /// DeactivateNotExistingCostUnit and SyncProjects, and the third by WriteTask.
        /// </summary>
        private const string c_ExcProjectnumberExists   = "CostUnitAdmin.Exception.ProjectnumberExists";
        private const string c_ExcProjectnumbersMustBeLoaded = "CostUnitAdmin.Exception.ProjectnumbersMustBeLoaded";
        private const string c_ExcInputMustBeNumber     = "CostUnitAdmin.Exception.InputMustBeANumber";

        #endregion

        #region Membervariablen

        private KeyedCollection<int, CostUnit> _costUnits;
        private CostUnit _currentCostUnit;
        private Task _currentTask;
        /// <summary>
        /// True by default, so the intern filters hide inactive cost units and tasks until the user
        /// turns this off.
        /// </summary>
        private bool _invisibleInactiveElements = true;

        private System.DateTime selectedDate_ = System.DateTime.Today;

        /// <summary>
        /// Backing field for CostTypes. It is public, so writing it directly skips the property's
        /// change notification.
        /// </summary>
        public KeyedCollection<Guid, CostType> costTypes_;

        /// <summary>
        /// Regex patterns for the external list and for the cost-unit list; a null or empty value
        /// means no text filter.
        /// </summary>
        private string _filterTextExtern;
        private string _filterTextIntern;


        /// <summary>
        /// Static, so every instance of this view model shares the loaded external project list for
        /// as long as the process runs.
        /// </summary>
        private static IEnumerable<CostUnit> _externProjectNumbers;

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Used when no IoC container builds the object. It resolves the configuration from
        /// SimpleIoc and creates concrete proxies, and the ShowWindow helper receives a Messenger
        /// instance of its own.
        /// </summary>
        public CostUnitAdminViewModel()
            : this(SimpleIoc.Default.GetInstance<IApplicationConfiguration>(), new Messenger(), new CostUnitProxy(), new ExportSynchronizationProxy(), new CostTypeProxy(), new Util.ShowWindow(new Messenger()))
        {
        }

        /// <summary>
        /// Constructor picked by the IoC container. All six dependencies are required, and a null
        /// one throws ArgumentNullException before any command is created.
        /// </summary>
        [PreferredConstructor]
        public CostUnitAdminViewModel(IApplicationConfiguration appConfig, IMessenger messenger, IPluginProxy<ICostUnitProvider> costUnit,
                                      IPluginProxy<IExportSynchronizationProvider> exportSync, IPluginProxy<ICostTypeProvider> costType, IShowWindow showWindow)
        {
            AppConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            CostUnit = costUnit ?? throw new ArgumentNullException(nameof(costUnit));
            ExportSync = exportSync ?? throw new ArgumentNullException(nameof(exportSync));
            CostType = costType ?? throw new ArgumentNullException(nameof(costType));
	        ShowWindow = showWindow ?? throw new ArgumentNullException(nameof(showWindow));

            // Each command pairs an execute method with an optional CanExecute check. The checks
            // that depend on CurrentCostUnit or CurrentTask are re-queried from those property
            // setters.
            try
            {
                // Commands
                Cancel                         = new RelayCommand(RaiseCancel);
                Save                           = new RelayCommand(RaiseSave);
                // LoadFromExportSync, LoadTasks and LoadCostTypes are enabled only while the
                // export-sync provider reports a connection.
                LoadFromExportSync             = new RelayCommand(RaiseLoadFromExportSync, CanRaiseLoadFromExportSync);
                LoadCostUnitFromClipboard      = new RelayCommand(RaiseLoadCostUnitFromClipboard, CanRaiseLoadCostUnitFromClipboard);
                // Shares the CanExecute of LoadCostUnitFromClipboard: a cost unit must be selected
                // and the clipboard must hold text or CSV data.
                LoadCostUnitGuidFromClipboard  = new RelayCommand(RaiseLoadCostUnitGuidFromClipboard, CanRaiseLoadCostUnitFromClipboard);
                WriteCostUnitToClipboard       = new RelayCommand(RaiseWriteCostUnitToClipboard, CanRaiseWriteCostUnitToClipboard);
                // Generic command; the view passes the CostUnit row to add as the parameter.
                AddNewCostUnit                 = new RelayCommand<CostUnit>(RaiseAddNewCostUnit);
                InsertCostUnit                 = new RelayCommand(RaiseInsertCostUnit);
                DeactivateNotExistingCostUnit  = new RelayCommand(RaiseDeactivateNotExistingCostUnit, CanRaiseDeactivateNotExistingCostUnit);
                SyncProjects                   = new RelayCommand(RaiseSyncProjects, CanRaiseSyncProjects);
                LoadTasks                      = new RelayCommand(RaiseLoadTasks, CanRaiseLoadTasks);
                // The three task clipboard loaders share one CanExecute check, which needs a
                // selected task and text on the clipboard.
                LoadTasksFromClipboard         = new RelayCommand(RaiseLoadTasksFromClipboard, CanRaiseLoadTaskFromClipboard);
                LoadTasksGuidFromClipboard     = new RelayCommand(RaiseLoadTasksGuidFromClipboard, CanRaiseLoadTaskFromClipboard);
                LoadTasksChildGuidFromClipboard= new RelayCommand(RaiseLoadTasksChildGuidFromClipboard, CanRaiseLoadTaskFromClipboard);
                WriteTaskToClipboard           = new RelayCommand(RaiseWriteTaskToClipboard, CanRaiseWriteTaskToClipboard);
                // Reuses the cost-unit write check, so it is enabled whenever a cost unit is
                // selected, even one without tasks.
                WriteAllTaskToClipboard        = new RelayCommand(RaiseWriteAllTaskToClipboard, CanRaiseWriteCostUnitToClipboard);
                InsertTask                     = new RelayCommand(RaiseInsertTask, CanRaiseInsertTask);
                LoadCostTypes                  = new RelayCommand(RaiseLoadCostTypes, CanRaiseLoadCostTypes);
            }
            catch
            {
            }
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Pulls the current collections from the providers and then reapplies all three filters.
        /// The filters attach to the default views of these exact collection instances, so they
        /// must run after the assignment.
        /// </summary>
        public void Refresh()
        {
            CostUnits = CostUnit.Current.CostUnits;
            CostTypes = CostType.Current.CostTypes;
            SetFilterExternToSourceData();
            SetFilterInternToSourceDataCostUnit();
            SetFilterInternToSourceDataTask();
        }

        /// <summary>
        /// Sorts the default collection view of source by Description, ascending. Every control
        /// bound to the same collection shares that view, so each of them shows the sort.
        /// </summary>
        private void SetSortDescription(object source)
        {
            var dataView = CollectionViewSource.GetDefaultView(source);

            // Clearing first stops repeated calls from stacking duplicate sort entries.
            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(new SortDescription("Description", ListSortDirection.Ascending));
        }
        #endregion

        #region Properties

        protected IApplicationConfiguration AppConfig { get; }
        protected IMessenger Messenger { get; }
        protected IPluginProxy<ICostUnitProvider> CostUnit { get; }
        protected IPluginProxy<ICostTypeProvider> CostType { get; }
        protected IPluginProxy<IExportSynchronizationProvider> ExportSync { get; }
        protected IShowWindow ShowWindow { get; private set; }
        /// <summary>
        /// Window title, read as localized text from the general resource group.
        /// </summary>
        public string GetTitle()
        {
            return ResManager.GetLanguageText(c_LangGroup, "CostUnitAdmin.Title");
        }


        /// <summary>
        /// A change reapplies both intern filters, so inactive cost units and the inactive tasks of
        /// the selected unit appear or disappear together.
        /// </summary>
        public bool InvisibleInactiveElements
        {
            get => _invisibleInactiveElements;
            set
            {
                if (SetField(ref _invisibleInactiveElements, value, nameof(InvisibleInactiveElements)))
                {
                    SetFilterInternToSourceDataCostUnit();
                    SetFilterInternToSourceDataTask();
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="SelectedDate"/> property value.
        /// </summary>
        public DateTime SelectedDate
        {
            get
            {
                return selectedDate_;
            }
            set
            {
                // Stores the date only; LoadFromExportSync passes it to the provider when it reads
                // project numbers.
                SetField(ref selectedDate_, value, nameof(SelectedDate));
	        }
	    }

        /// <summary>
        /// Gets or sets the <see cref="CostUnits"/> property value.
        /// </summary>
        public KeyedCollection<int, CostUnit> CostUnits
        {
            get => _costUnits;
            set
            {
                // A new collection instance gets the Description sort on its default view. Filters
                // are not reapplied here; Refresh does that right after assigning.
                if (SetField(ref _costUnits, value, nameof(CostUnits)))
                {
                    SetSortDescription(_costUnits);
                }
            }
        }


        /// <summary>
        /// Gets or sets the <see cref="CurrentCostUnit"/> property value.
        /// </summary>
        public CostUnit CurrentCostUnit
        {
            get => _currentCostUnit;
            set
            {
                // Selecting another unit re-evaluates every command that depends on the selection
                // and attaches the inactive filter to the task view of the newly selected unit.
                if (SetField(ref _currentCostUnit, value, nameof(CurrentCostUnit)))
                {
                    LoadTasks.RaiseCanExecuteChanged();
                    InsertTask.RaiseCanExecuteChanged();
                    LoadCostUnitFromClipboard.RaiseCanExecuteChanged();
                    LoadCostUnitGuidFromClipboard.RaiseCanExecuteChanged();
                    WriteCostUnitToClipboard.RaiseCanExecuteChanged();
                    WriteAllTaskToClipboard.RaiseCanExecuteChanged();
                    SetFilterInternToSourceDataTask();
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="CurrentTask"/> property value.
        /// </summary>
        public Task CurrentTask
        {
            get => _currentTask;
            set
            {
                // Re-evaluates the task clipboard commands, whose CanExecute needs a selected
                // task.
                if (SetField(ref _currentTask, value, nameof(CurrentTask)))
                {
                    LoadTasksFromClipboard.RaiseCanExecuteChanged();
                    LoadTasksGuidFromClipboard.RaiseCanExecuteChanged();
                    LoadTasksChildGuidFromClipboard.RaiseCanExecuteChanged();
                    WriteTaskToClipboard.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="CostTypes"/> property value.
        /// </summary>
        public KeyedCollection<Guid, CostType> CostTypes
        {
            get => costTypes_;
            // No follow-up work, because CostTypes is neither sorted nor filtered.
            set => SetField(ref costTypes_, value, nameof(CostTypes));
        }

        /// <summary>
        /// Gets or sets the <see cref="FilterTextExtern"/> property value.
        /// </summary>
        public string FilterTextExtern
        {
            get => _filterTextExtern;
            set
            {
                if (SetField(ref _filterTextExtern, value, nameof(FilterTextExtern)))
                {
                    // Every change rebuilds the regex filter, and the view update runs through the
                    // UI dispatcher helper.
                    DispatcherHelper.CheckInvokeOnUI(SetFilterExternToSourceData);
                }
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="FilterTextIntern"/> property value.
        /// </summary>
        public string FilterTextIntern
        {
            get => _filterTextIntern;
            set
            {
                if (SetField(ref _filterTextIntern, value, nameof(FilterTextIntern)))
                {
                    // Text filtering applies to the cost-unit list only; the task view is left
                    // untouched.
                    DispatcherHelper.CheckInvokeOnUI(SetFilterInternToSourceDataCostUnit);
                }
            }
        }


        /// <summary>
        /// Gets or sets the <see cref="ExternProjectNumbers"/> property value.
        /// </summary>
        public IEnumerable<CostUnit> ExternProjectNumbers
        {
            get => _externProjectNumbers;
            set
            {
                // Assigning also sorts the default view of the external list. Because the backing
                // field is static, SetField compares against whatever value any instance stored
                // last.
                if (SetField(ref _externProjectNumbers, value, nameof(ExternProjectNumbers)))
                {
                    SetSortDescription(_externProjectNumbers);
                }
            }
        }

        #endregion


        #region Commands

        #region LoadCostUnitFromClipboard

        /// <summary>
        /// Requires a selected cost unit, because the Guid loader that shares this check writes
        /// into it, plus text or CSV data on the clipboard.
        /// </summary>
        private bool CanRaiseLoadCostUnitFromClipboard()
        {
            return CurrentCostUnit != null && (Clipboard.ContainsData(DataFormats.Text) || Clipboard.ContainsData(DataFormats.CommaSeparatedValue));
        }

        private bool CanRaiseWriteCostUnitToClipboard()
        {
            return CurrentCostUnit != null;
        }

        /// <summary>
        /// Task counterpart: requires a selected task and text or CSV data on the clipboard.
        /// </summary>
        private bool CanRaiseLoadTaskFromClipboard()
        {
            return CurrentTask != null && (Clipboard.ContainsData(DataFormats.Text) || Clipboard.ContainsData(DataFormats.CommaSeparatedValue));
        }
        private bool CanRaiseWriteTaskToClipboard()
        {
            return CurrentTask != null;
        }

        #endregion

        #region Cancel
        public IRelayCommand Cancel { get; }

        /// <summary>
        /// Abbrechen
        /// </summary>
        public void RaiseCancel()
        {
            // The false flag marks the close as cancelled, unlike the true that is sent after a
            // successful save.
            Messenger.TrySend(new ShowViewClose(false));
        }
        #endregion

        #region Save
        public IRelayCommand Save { get; }

        /// <summary>
        /// Speichern
        /// </summary>
        public void RaiseSave()
        {
            // If either Save throws, the exception is shown and the window stays open with every
            // change flag intact.
            try
            {
                // Save CostUnits
                CostUnit.Current.Save();

                // Save CostTypes
                CostType.Current.Save();

                // Alle Änderungsflags zurücksetzen
                foreach (CostUnit costUnit in CostUnit.Current.CostUnits)
                {
                    // Flags are cleared only after both providers have saved. SyncProjects later
                    // treats tasks whose IsChanged is false as untouched.
                    foreach (Task task in costUnit.Tasks)
                    {
                        task.IsChanged = false;
                    }
                    costUnit.IsChanged = false;
                }

                // Fenster schließen
                Messenger.Send(new ShowViewClose(true));
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        #endregion

        #region LoadFromExportSync
        public IRelayCommand LoadFromExportSync { get; }

        private void RaiseLoadFromExportSync()
        {
            try
            {
                // The wait cursor is disposed when the block ends, on an exception as well.
                using (OverrideCursor.ShowWaitCursor())
                {
                    // The result goes into the static ExternProjectNumbers; SyncProjects and
                    // DeactivateNotExistingCostUnit check that it is non-null before they can run.
                    ExternProjectNumbers = ExportSync.Current.ReadProjectNumbers(SelectedDate);
                    // The new list instance has its own default view with no filter yet, so the
                    // filter must be applied again.
                    SetFilterExternToSourceData();
                }
            }
            catch (Exception exc)
            {
                // After a read failure the provider is disconnected. LoadFromExportSync, LoadTasks
                // and LoadCostTypes all check IsConnected in their CanExecute.
                ExcHandler.ShowException(exc);
                ExportSync.Current.Disconnect();
            }
        }
        private bool CanRaiseLoadFromExportSync()
        {
            // A missing current provider counts as not connected.
            return ExportSync.Current?.IsConnected() ?? false;
        }
        #endregion
        #region LoadCostUnitFromClipboard
        public IRelayCommand LoadCostUnitFromClipboard { get; }

        /// <summary>
        /// LoadCostUnitFromClipboard
        /// </summary>
        private void RaiseLoadCostUnitFromClipboard()
        {
            try
            {
                // Each parsed row is one cost unit: two columns give project number and
                // description, and three add a Guid. Rows with other column counts are skipped. A
                // Guid that fails to parse throws and stops the loop, and rows merged before it
                // stay merged.
                foreach (var clipProj in ClipboardHelper.ParseClipboardData())
                {
                    if (clipProj.Length == 2)
                    {
                        // WriteCostUnit returns false for a project number that is already taken;
                        // this command ignores that result, unlike InsertCostUnit.
                        WriteCostUnit(clipProj[0], clipProj[1]);
                    }
                    else if (clipProj.Length == 3)
                    {
                        WriteCostUnit(clipProj[0], clipProj[1], Guid.Parse(clipProj[2]));
                    }
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }


        public IRelayCommand LoadCostUnitGuidFromClipboard { get; }

        /// <summary>
        /// LoadCostUnitGuidFromClipboard
        /// </summary>
        private void RaiseLoadCostUnitGuidFromClipboard()
        {
            try
            {
                // Takes the first row whose third column parses as a Guid. For example, rows [A,
                // B, x] and [C, D, valid Guid] yield the Guid from the second row.
                Guid? newGuid = ClipboardHelper.ParseClipboardData().Where(x=>x.Length>=3).Select(x=>
                {
                    if (!Guid.TryParse(x[2], out Guid guid))
                        return (Guid?)null;
                    return guid;
                }).Where(x=>x.HasValue).FirstOrDefault();
                // If the clipboard holds no usable Guid, the current Guid is kept, but the unit is
                // still reactivated.
                Guid usedGuid = newGuid.HasValue ? newGuid.Value : CurrentCostUnit.Guid;
                CurrentCostUnit.Guid = usedGuid;
                CurrentCostUnit.Inactive = false;
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        public IRelayCommand WriteCostUnitToClipboard { get; }

        /// <summary>
        /// WriteCostUnitToClipboard
        /// </summary>
        private void RaiseWriteCostUnitToClipboard()
        {
            try
            {
                // Writes three tab-separated columns, the layout that the three-column branch of
                // LoadCostUnitFromClipboard reads back.
                var line = new[] { CurrentCostUnit.Projectnumber.ToString(), CurrentCostUnit.Description, CurrentCostUnit.Guid.ToString() };
                ClipboardHelper.WriteClipboardData(new List<string[]> { line }, ClipboardHelper.LineSeparator.Tab);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }


        public IRelayCommand AddNewCostUnit { get; }

        /// <summary>
        /// Adds or updates a unit from a row of the external list. The WriteCostUnit result is
        /// ignored, so a project number that is already taken leaves the list unchanged.
        /// </summary>
        private void RaiseAddNewCostUnit(CostUnit rowView)
        {
            try
            {
                WriteCostUnit(rowView.Projectnumber.ToString(), rowView.Description, rowView.Guid);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        public IRelayCommand InsertCostUnit { get; }

        /// <summary>
        /// InsertCostUnit
        /// </summary>
        private void RaiseInsertCostUnit()
        {
            try
            {
                // Starts empty. InputBox writes the user's entry back through the ref parameter,
                // and a false result ends the command without changes.
                var newCostUnitKey = "";
                if (!InputBox.ShowDialog(ResManager.GetLanguageTextFormat(c_LangGroup, c_LangNewCostUnitTitle), ResManager.GetLanguageTextFormat(c_LangGroup, c_LangNewCostUnitText), ref newCostUnitKey))
                    return;
                // With no Guid and an empty description, WriteCostUnit skips both lookups, so this
                // creates a new key unless the project number is already taken.
                var ret = WriteCostUnit(newCostUnitKey, "");
                // Only an explicit false, the duplicate project number case, shows the message
                // containing the entered number.
                if(ret.HasValue && !ret.Value)
                    MessageBox.Show(ResManager.GetLanguageTextFormat(c_LangGroup, c_ExcProjectnumberExists, newCostUnitKey));
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        #endregion
        #region DeactivateNotExistingCostUnit

        public IRelayCommand DeactivateNotExistingCostUnit { get; }

        /// <summary>
        /// DeactivateNotExistingCostUnit
        /// </summary>
        private void RaiseDeactivateNotExistingCostUnit()
        {
            try
            {
                using (OverrideCursor.ShowWaitCursor())
                {
                    // Guids of the loaded external list; any active unit whose Guid is not in this
                    // set is marked inactive.
                    var guids = new HashSet<Guid>(ExternProjectNumbers.Select(x => x.Guid));

                    // An empty external list would deactivate every unit, so it is rejected with
                    // an error message instead.
                    if (guids.Count == 0)
                        throw new Exception(ResManager.GetLanguageText(c_LangGroup, c_ExcProjectnumbersMustBeLoaded));

                    // Only active units are tested, and nothing is reactivated here. A unit with
                    // an empty Guid is deactivated unless the external list also contains
                    // Guid.Empty.
                    foreach (var costUnit in CostUnits.Where(x => !x.Inactive))
                    {
                        if (!guids.Contains(costUnit.Guid))
                        {
                            costUnit.Inactive = true;
                        }
                    }

                    // The view is refreshed so that its inactive filter and sort take effect on
                    // the changed flags.
                    CollectionViewSource.GetDefaultView(CostUnits).Refresh();
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        private bool CanRaiseDeactivateNotExistingCostUnit()
        {
            return ExternProjectNumbers != null;
        }
        #endregion
        

        #region SyncProjects

        public IRelayCommand SyncProjects { get; }

        /// <summary>
        /// SyncProjects
        /// </summary>
        private void RaiseSyncProjects()
        {
            try
            {
                using (OverrideCursor.ShowWaitCursor())
                {
                    // Missing or empty external data would mark every active unit inactive, hence
                    // this guard.
                    if (ExternProjectNumbers == null || !ExternProjectNumbers.Any())
                        throw new Exception(ResManager.GetLanguageText(c_LangGroup, c_ExcProjectnumbersMustBeLoaded));
                    // ToDictionary throws on a duplicate project number, which ends the command
                    // before anything changes.
                    var externProjects = ExternProjectNumbers.ToDictionary(x => x.Projectnumber, x => x);
                    // Snapshot of the units that are active now; units added during the sync are
                    // not iterated.
                    var costUnitActiveList = CostUnits.Where(x => !x.Inactive).ToList();

                    // The dialog's callback cancels this token and closes the dialog; the worker
                    // checks the token once per unit.
                    var cts = new CancellationTokenSource();
                    // Token used both to open the status dialog and to address the close messages
                    // to it.
                    string identCode = "RaiseSyncProjects";
                    // Progress runs from 0 to the number of active units. The lambda cancels the
                    // token and closes the dialog when it is invoked.
                    var statInfo = new StatusInfoViewModel(0, costUnitActiveList.Count,
                                                           () =>
                                                           {
                                                               cts.Cancel();
                                                               Messenger.TrySend(new ShowViewClose(false),
                                                                                 identCode);
                                                           })
                    { StatusText = "" };

                    // The counter is only incremented inside callbacks that run through the UI
                    // dispatcher helper.
                    int cnt = 0;
                    // The third argument is the work body passed to ShowDialogOwnWindow. Status
                    // text and progress updates go through the dispatcher helper because the
                    // dialog displays them.
                    ShowWindow.ShowDialogOwnWindow(statInfo, identCode,
                                                   () =>
                                                   {
                                                       try
                                                       {
                                                           foreach (var cu in costUnitActiveList)
                                                           {
                                                               var token = cts.Token;
                                                               // Cancellation throws OperationCanceledException out
                                                               // of the loop. The finally block still closes the
                                                               // dialog, and units processed so far keep their
                                                               // changes.
                                                               token.ThrowIfCancellationRequested();
                                                               DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                                                                     {
                                                                                                         statInfo.StatusText = "Work on " + cu.Projectnumber;
                                                                                                     });
                                                               // A unit whose project number is not in the external
                                                               // list is deactivated.
                                                               if (!externProjects.TryGetValue(cu.Projectnumber,
                                                                   out CostUnit externProject))
                                                               {
                                                                   cu.Inactive = true;
                                                               }
                                                               else
                                                               {
                                                                   var newCostUnit = cu;
                                                                   // The same project number with a different,
                                                                   // non-empty Guid is treated as another project. The
                                                                   // old unit is kept but deactivated, and a fresh unit
                                                                   // without zero tasks takes the external data. For
                                                                   // example, local 4711 with Guid A and external 4711
                                                                   // with Guid B give an inactive old unit plus a new
                                                                   // unit with Guid B.
                                                                   if (Guid.Empty != cu.Guid && cu.Guid != externProject.Guid)
                                                                   {
                                                                       newCostUnit.Inactive = true;
                                                                       // The Add runs through CheckInvokeOnUI, so the next
                                                                       // key computed in this loop already sees the unit
                                                                       // added here.
                                                                       newCostUnit = CreateNewCostUnit(GetNewCostUnitKey(CostUnits), false);
                                                                       DispatcherHelper.CheckInvokeOnUI(() => CostUnits.Add(newCostUnit));
                                                                   }
                                                                   newCostUnit.Projectnumber = externProject.Projectnumber;
                                                                   newCostUnit.Description = externProject.Description;
                                                                   newCostUnit.Guid = externProject.Guid;
                                                                   newCostUnit.Inactive = false;
                                                                   
                                                                   // Tasks are requested by the key of the unit being
                                                                   // filled, which for a replacement is the fresh key.
                                                                   var tasks = ExportSync.Current.ReadTasksForCostUnit(newCostUnit.Key);
                                                                   if (tasks != null)
                                                                   {
                                                                       foreach (var task in tasks)
                                                                       {
                                                                           // The -1 key makes WriteTask look up by Guid, then
                                                                           // by description, and otherwise append. Every task
                                                                           // written here is flagged IsChanged.
                                                                           WriteTask(newCostUnit, "-1", task.Description, task.Guid, task.ChildGuid);
                                                                       }
                                                                   }
                                                                   // A task that was not written in this run, or
                                                                   // changed at all since the last save, still has
                                                                   // IsChanged false and is deactivated. Tasks changed
                                                                   // but not yet saved therefore stay active even if
                                                                   // the source no longer lists them.
                                                                   foreach(var inactTask in newCostUnit.Tasks.Where(x=>!x.IsChanged))
                                                                       inactTask.Inactive = true;
                                                               }
                                                               // The pre-increment inside the UI callback keeps the
                                                               // counter and the progress value in step.
                                                               DispatcherHelper.CheckBeginInvokeOnUI(() => statInfo.SetValue(++cnt));
                                                           }
                                                       }
                                                       finally
                                                       {
                                                           // Runs on success, error and cancellation alike: it
                                                           // closes the dialog and refreshes the cost-unit view
                                                           // so that the inactive filter sees the changed
                                                           // flags.
                                                           DispatcherHelper.CheckInvokeOnUI(() =>
                                                           {
                                                               Messenger.TrySend(new ShowViewClose(false), identCode);
                                                               CollectionViewSource.GetDefaultView(CostUnits).Refresh();
                                                           });
                                                       }
                                                   });
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        /// <summary>
        /// Only null is checked here; the command itself rejects an empty list.
        /// </summary>
        private bool CanRaiseSyncProjects()
        {
            return ExternProjectNumbers != null;
        }
        #endregion

        #region LoadTasks

        public IRelayCommand LoadTasks { get; }

        /// <summary>
        /// LoadTasks
        /// </summary>
        private void RaiseLoadTasks()
        {
            try
            {
                // Merges the source tasks into the selected unit by Guid, then by description.
                // Existing tasks missing from the source are left as they are, unlike in
                // SyncProjects.
                var tasks = ExportSync.Current.ReadTasksForCostUnit(CurrentCostUnit.Key);
                if (tasks != null)
                {
                    foreach (var task in tasks)
                    {
                        WriteTask(CurrentCostUnit, "-1", task.Description, task.Guid, task.ChildGuid);
                    }
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
                // Same disconnect-on-failure rule as LoadFromExportSync.
                ExportSync.Current.Disconnect();
            }
        }
        private bool CanRaiseLoadTasks()
        {
            // Unlike the other export checks, this one also requires a selected cost unit.
            return CurrentCostUnit != null && ExportSync.Current != null && ExportSync.Current.IsConnected();
        }
        #endregion

        #region LoadTasksFromClipboard
        public IRelayCommand LoadTasksFromClipboard { get; }

        /// <summary>
        /// LoadTasksFromClipboard
        /// </summary>
        private void RaiseLoadTasksFromClipboard()
        {
            try
            {
                // Columns are task key, description, an optional Guid and an optional child Guid;
                // rows with other counts are skipped. A non-numeric key makes WriteTask show a
                // message and the loop continues, while an invalid Guid throws and stops the loop.
                foreach (var clipProj in ClipboardHelper.ParseClipboardData())
                {
                    if (clipProj.Length == 2)
                    {
                        WriteTask(CurrentCostUnit, clipProj[0], clipProj[1]);
                    }
                    else if (clipProj.Length == 3)
                    {
                        WriteTask(CurrentCostUnit, clipProj[0], clipProj[1], Guid.Parse(clipProj[2]));
                    }
                    else if (clipProj.Length == 4)
                    {
                        WriteTask(CurrentCostUnit, clipProj[0], clipProj[1], Guid.Parse(clipProj[2]), Guid.Parse(clipProj[3]));
                    }
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        public IRelayCommand LoadTasksGuidFromClipboard { get; }

        private void RaiseLoadTasksGuidFromClipboard()
        {
            try
            {
                // Same first-valid-Guid rule as the cost-unit version, applied to the task's Guid
                // column.
                Guid? newGuid = ClipboardHelper.ParseClipboardData().Where(x => x.Length >= 3).Select(x =>
                {
                    if (!Guid.TryParse(x[2], out Guid guid))
                        return (Guid?)null;
                    return guid;
                }).Where(x => x.HasValue).FirstOrDefault();
                Guid usedGuid = newGuid.HasValue ? newGuid.Value : CurrentTask.Guid;
                CurrentTask.Guid = usedGuid;
                CurrentTask.Inactive = false;
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        public IRelayCommand LoadTasksChildGuidFromClipboard { get; }

        private void RaiseLoadTasksChildGuidFromClipboard()
        {
            try
            {
                // Reads the fourth column, which holds the child Guid in the layout written by
                // WriteTaskToClipboard.
                Guid? newGuid = ClipboardHelper.ParseClipboardData().Where(x => x.Length >= 4).Select(x =>
                {
                    if (!Guid.TryParse(x[3], out Guid guid))
                        return (Guid?)null;
                    return guid;
                }).Where(x => x.HasValue).FirstOrDefault();
                // Keeps the current child Guid when the clipboard holds none, and reactivates the
                // task in either case.
                Guid usedGuid = newGuid.HasValue ? newGuid.Value : CurrentTask.ChildGuid;
                CurrentTask.ChildGuid = usedGuid;
                CurrentTask.Inactive = false;
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        public IRelayCommand WriteTaskToClipboard { get; }


        /// <summary>
        /// WriteTaskToClipboard
        /// </summary>
        private void RaiseWriteTaskToClipboard()
        {
            try
            {
                // Writes four tab-separated columns, matching the four-column branch of
                // LoadTasksFromClipboard, so a pasted task lands on the same key in the target
                // unit.
                var line = new[] { CurrentTask.Key.ToString(), CurrentTask.Description, CurrentTask.Guid.ToString(), CurrentTask.ChildGuid.ToString() };
                ClipboardHelper.WriteClipboardData(new List<string[]> { line }, ClipboardHelper.LineSeparator.Tab);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        public IRelayCommand WriteAllTaskToClipboard { get; }

        /// <summary>
        /// WriteAllTaskToClipboard
        /// </summary>
        private void RaiseWriteAllTaskToClipboard()
        {
            try
            {
                // One row per task, in collection order, including inactive tasks that the filter
                // hides.
                ClipboardHelper.WriteClipboardData(CurrentCostUnit.Tasks.Select(x => new[] { x.Key.ToString(), x.Description, x.Guid.ToString(), x.ChildGuid.ToString() }).ToList(), ClipboardHelper.LineSeparator.Tab);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        #endregion


        #region InsertTask

        public IRelayCommand InsertTask { get; }

        /// <summary>
        /// InsertTask
        /// </summary>
        private void RaiseInsertTask()
        {
            try
            {
                // The next key is the maximum plus one, or 0 for an empty list. For example, keys
                // 0, 1 and 5 give 6, and gaps are never refilled.
                int newTaskKey = CurrentCostUnit.Tasks.Count == 0
                    ? 0
                    : CurrentCostUnit.Tasks.Max(t => t.Key) + 1;

                // A non-negative key skips both WriteTask lookups, and since this key is new, the
                // call always adds a blank task.
                WriteTask(CurrentCostUnit, newTaskKey.ToString(), "");
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        private bool CanRaiseInsertTask()
        {
            return CurrentCostUnit != null;
        }
        #endregion


        #region LoadCostTypes

        public IRelayCommand LoadCostTypes { get; }

        /// <summary>
        /// LoadCostTypes
        /// </summary>
        private void RaiseLoadCostTypes()
        {
            try
            {
                var types = ExportSync.Current.ReadCostTypes();
                if (types != null)
                {
                    foreach (var type in types)
                    {
                        // Only types whose Guid is not yet a key in CostTypes are added; existing
                        // entries are not updated.
                        if(!CostTypes.Contains(type.Guid))
                            CostTypes.Add(type);
                    }
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        private bool CanRaiseLoadCostTypes()
        {
            return ExportSync.Current?.IsConnected() ?? false;
        }
        #endregion
        #endregion

        #region FilterMethoden

        /// <summary>
        /// Setzen des Datenfilters
        /// </summary>
        private void SetFilterExternToSourceData()
        {
            try
            {
                // Gar keine Daten?
                if (_externProjectNumbers == null)
                    return;

                // ICollectionView holen
                var view = CollectionViewSource.GetDefaultView(_externProjectNumbers);
                if (view == null)
                    return;
                // Keine Filterbedingungen dann einfach löschen und raus
                if (String.IsNullOrEmpty(_filterTextExtern))
                {
                    view.Filter = null;
                }
                else
                {
                    // The filter text is a case-insensitive regular expression. An invalid pattern
                    // throws here and is shown as an exception, leaving the previous filter on the
                    // view. For example, ^Bau keeps descriptions that start with bau in any case.
                    var filter = new Regex(_filterTextExtern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

                    // Filter erstellen und auf CollectionView anwenden
                    view.Filter = delegate(object obj) {
                        // A null description is matched as empty text, so it passes only patterns
                        // that match the empty string.
                        return filter.IsMatch(((CostUnit)obj).Description ?? "");
                    };
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        private void SetFilterInternToSourceDataCostUnit()
        {
            try
            {
                // Builds the cost-unit filter from two optional parts, the inactive check and the
                // regex on Description. Both present are combined with AND, one present is used
                // alone, and with neither the filter is removed.
                var view = CollectionViewSource.GetDefaultView(CostUnits);
                Predicate<object> viewFilter = null;
                Predicate<object> viewProjNumb = null;
                if (_invisibleInactiveElements)
                    viewFilter = delegate(object obj) {
                                     return !((CostUnit)obj).Inactive;
                                 };
                // Whitespace-only text counts as no filter here, whereas the external filter tests
                // with IsNullOrEmpty and would apply a whitespace pattern.
                if (!String.IsNullOrWhiteSpace(_filterTextIntern))
                {
                    var filter = new Regex(_filterTextIntern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    viewProjNumb = delegate(object obj) {
                                       return filter.IsMatch(((CostUnit)obj).Description ?? "");
                                   };
                }
                if (viewFilter != null)
                {
                    if (viewProjNumb != null)
                        view.Filter = delegate(object obj) {
                                          return viewFilter(obj) && viewProjNumb(obj);
                                      };
                    else
                        view.Filter = viewFilter;
                }
                else if (viewProjNumb != null)
                    view.Filter = viewProjNumb;
                else
                    view.Filter = null;
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }

        private void SetFilterInternToSourceDataTask()
        {
            try
            {
                ICollectionView view = null;
                // Only the selected unit's tasks are filtered, and nothing happens without a
                // selection. Each unit's task collection has its own default view, so the filter
                // is reattached whenever the selection changes.
                if (_currentCostUnit != null)
                {
                    view = CollectionViewSource.GetDefaultView(_currentCostUnit.Tasks);
                    if (_invisibleInactiveElements)
                        view.Filter = delegate(object obj)
                                          {
                                              return !((Task) obj).Inactive;
                                          };
                    else
                        view.Filter = null;
                }
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
        }
        #endregion
        #region Helper
        /// <summary>
        /// Returns the maximum existing key plus one, or 0 for an empty collection; for example,
        /// keys 0, 2 and 3 give 4.
        /// </summary>
        private static int GetNewCostUnitKey(KeyedCollection<int, CostUnit> costUnits)
        {
            return costUnits.Count == 0 ? 0 : costUnits.Max(x => x.Key) + 1;
        }

        /// <summary>
        /// Every new unit starts with an empty project number and IsChanged set. SyncProjects
        /// passes false to skip the zero tasks, because it fills tasks from the source itself.
        /// </summary>
        private static CostUnit CreateNewCostUnit(int newKey, bool createZeroTask = true)
        {
            var newCostUnit = new CostUnit(key: newKey, projectnumber: @"") { IsChanged = true };
            if (createZeroTask)
                newCostUnit.AddZeroTasks();
            return newCostUnit;
        }

        /// <summary>
        /// Lookup order: first a unit with the same Guid, then one with the same description,
        /// otherwise a new key. -1 means no match yet, and only the first match counts. False when a
        /// new unit would take the project number of another unit.
        /// </summary>
        private bool? WriteCostUnit(string costUnitId, string text, Guid? guid = default)
        {
            var ukey = -1;

            if (0 > ukey)
            {
                // The Guid match comes first, so a row with a known Guid updates that unit even
                // when its project number and description both differ.
                if (guid.HasValue)
                {
                    var costUnitsFound = CostUnits.Where(x => x.Guid == guid.Value).ToList();
                    if (costUnitsFound.Count > 0)
                        ukey = costUnitsFound[0].Key;
                }
            }
            if (0 > ukey)
            {
                if (!String.IsNullOrEmpty(text))
                {
                    // The description match requires exact, case-sensitive equality.
                    var costUnitsFound = CostUnits.Where(x => x.Description == text).ToList();
                    if (costUnitsFound.Count > 0)
                        ukey = costUnitsFound[0].Key;
                }
            }

            if (0 > ukey)
            {
                // The duplicate check runs only when neither lookup matched, so a matched unit can
                // take a project number that another unit already has.
                if (CostUnits.Any(x => x.Projectnumber == costUnitId))
                    return false;
                ukey = GetNewCostUnitKey(CostUnits);
            }
            CostUnit newCostUnit = null;
            // After a lookup match the key exists; otherwise it is the fresh key, and a new unit
            // with zero tasks is added.
            if (CostUnits.Contains(ukey))
            {
                newCostUnit = CostUnits[ukey];
            }
            else
            {
                newCostUnit = CreateNewCostUnit(ukey);
                CostUnits.Add(newCostUnit);
            }
            // The description is overwritten even when empty, and the Guid only when one was
            // given.
            newCostUnit.Projectnumber = costUnitId;
            newCostUnit.Description = text;
            if (guid.HasValue)
                newCostUnit.Guid = guid.Value;
            newCostUnit.Inactive = false;
            // Refreshing makes the view re-sort and re-filter after the description and inactive
            // flag changed.
            CollectionViewSource.GetDefaultView(CostUnits).Refresh();
            return true;
        }

        /// <summary>
        /// Task merge helper with the same lookup order as WriteCostUnit, keyed on taskId. A
        /// non-negative number targets that key directly, and any negative value triggers the
        /// lookups. Returns null after showing a message when the id is not numeric, and true
        /// otherwise.
        /// </summary>
        private static bool? WriteTask(CostUnit costUnit, string taskId, string text, Guid? guid = default, Guid? childGuid = default)
        {
            if (!int.TryParse(taskId, out int taskKey))
            {
                MessageBox.Show(ResManager.GetLanguageTextFormat(c_LangGroup, c_ExcInputMustBeNumber, taskId));
                return null;
            }

            // Lookups run only for negative keys, so clipboard rows carrying real keys overwrite
            // whichever task has that key.
            if (taskKey < 0 && guid.HasValue)
            {
                var tasks = costUnit.Tasks.Where(x => x.Guid == guid.Value).ToList();
                if (tasks.Count > 0)
                {
                    var taskWithGuid = tasks[0];
                    taskKey = taskWithGuid.Key;
                }
            }

            if (taskKey < 0 && !String.IsNullOrEmpty(text))
            {
                var tasks = costUnit.Tasks.Where(x => x.Description == text).ToList();
                if (tasks.Count > 0)
                {
                    var taskWithGuid = tasks[0];
                    taskKey = taskWithGuid.Key;
                }
            }

            if (taskKey < 0)
            {
                // For example, tasks with keys 0 and 3 and no match give key 4.
                taskKey = costUnit.Tasks.Count == 0 ? 0 : costUnit.Tasks.Max(t => t.Key) + 1;
            }

            // An existing task keeps its Guids unless new ones are given; it is reactivated and
            // flagged changed, which SyncProjects depends on.
            if (costUnit.Tasks.TryGetValue(taskKey, out Task task))
            {
                task.Description = text;
                if (guid.HasValue)
                    task.Guid = guid.Value;
                if (childGuid.HasValue)
                    task.ChildGuid = childGuid.Value;
                task.Inactive = false;
                task.IsChanged = true;
            }
            else
            {
                // New tasks default any missing Guid to Guid.Empty and start flagged changed.
                costUnit.Tasks.Add(new Task(taskKey, text){Guid = guid ?? Guid.Empty, ChildGuid = childGuid ?? Guid.Empty, IsChanged = true});
            }
            return true;
        }
        #endregion
    }
}
