/*
 * Stores dated entries grouped by year and month, connection and option settings, cost types, cost
 * units with their tasks, and favourites, all in one LiteDB file. Every storage interface works
 * through one lazily opened LiteDatabase held in liteDatabase_. GetDBFile either creates the file,
 * or opens it, migrates it step by step to the current user version and moves old months into an
 * archive copy. The Load/Save pairs map between in-memory collections and private document
 * classes, and every Save writes within a transaction. The entry methods ReadElements, ReadINodes,
 * ResetElement and SaveElement never open the file themselves, so ReadDBFile, CreateNewDBFile or a
 * Load must run first.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel;
using WorkScheduler.Base;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using System.Collections.ObjectModel;

namespace WorkScheduler.Data.DataProvider;

/// <summary>
/// One instance answers for seven interfaces, and every storage member among them reads and writes
/// through the same liteDatabase_ handle, so disposing or reopening it in one path affects all the
/// others.
/// </summary>
public class LiteDBDataProvider : IApplicationConfigurationStorage, ICostTypeProvider, IPlugin, ICostUnitProvider, ICostUnitProviderRemainingEffort, IDataProvider, IFavouriteProvider
{
    #region private class

    #region AppConfigData

    /// <summary>
    /// Document for one option setting. Name is the document id, so each option name is stored once
    /// and Save finds it with FindById.
    /// </summary>
    private class AppConfigData
    {
        [BsonId]
        public string Name { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;
    }

    #endregion

    #region AppConnData

    /// <summary>
    /// Document for one connection setting, keyed by Name. The password is stored exactly as Save
    /// receives it, with PasswordEncrypted kept beside it.
    /// </summary>
    private class AppConnData
    {
        [BsonId]
        public string Name { get; set; } = string.Empty;
        public string Server { get; set; } = string.Empty;
        public string Catalog { get; set; } = string.Empty;
        public string User { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public bool PasswordEncrypted { get; set; }
        public int ConnectionTimeout { get; set; }
    }

    #endregion

    #region CostTypeData

    /// <summary>
    /// Document for a cost type, keyed by its Guid. Only the description is stored beside the key.
    /// </summary>
    private class CostTypeData
    {
        [BsonId]
        public Guid CostTypeId { get; set; }
        public string Description { get; set; } = string.Empty;
    }

    #endregion

    #region CostUnitData

    /// <summary>
    /// Document for a cost unit, keyed by the integer CostUnitId. Tasks are embedded in this
    /// document rather than kept in a collection of their own, so saving a unit rewrites its whole
    /// task list.
    /// </summary>
    private class CostUnitData
    {
        [BsonId]
        public int CostUnitId { get; set; }
        public string Description { get; set; } = string.Empty;
        public bool Inactive { get; set; }
        public List<CostUnitTaskData> Tasks { get; set; } = new();
        public string Projectnumber { get; set; } = string.Empty;
        public Guid Guid { get; set; }
    }

    #endregion

    #region CostUnitTaskData

    /// <summary>
    /// Task embedded in a CostUnitData document. It has no database id of its own, so Save matches
    /// it to the in-memory task by TaskDataId within one unit.
    /// </summary>
    private class CostUnitTaskData
    {
        public int TaskDataId { get; set; }
        public string Description { get; set; } = string.Empty;
        public bool Inactive { get; set; }
        public Guid Guid { get; set; }
        public Guid ChildGuid { get; set; }
        public long RemainingEffort { get; set; }
    }

    #endregion

    #region DayEntry

    /// <summary>
    /// Document in the entries collection. DayEntryId follows LiteDB's class-name-plus-Id
    /// convention, so it is the document id, and Insert fills it in when it is still zero.
    /// </summary>
    private class DayEntry
    {
        public DayEntry()
        { }

        /// <summary>
        /// Copies every value from the EntryRef but leaves DayEntryId at zero.
        /// </summary>
        public DayEntry(EntryRef entry)
        {
            Update(entry);
        }
        public int DayEntryId { get; set; }
        public DateTimeOffset From { get; set; }
        public DateTimeOffset Till { get; set; }
        public int Type { get; set; }
        public int CostUnit { get; set; }
        public int Task { get; set; }
        public string Caption { get; set; } = string.Empty;
        public Guid Guid { get; set; }
        public bool HomeOffice { get; set; }

        /// <summary>
        /// Copies all stored values except the id, so SaveElement can replace an entry's content
        /// while the entry keeps its id.
        /// </summary>
        public void Update(EntryRef entry)
        {
            this.From = entry.From;
            this.Till = entry.Till;
            this.Type = entry.Type;
            this.CostUnit = entry.CostUnit;
            this.Task = entry.Task;
            this.Caption = entry.Caption;
            this.Guid = entry.Guid;
            this.HomeOffice = entry.HomeOffice;
        }

        /// <summary>
        /// DayEntryId becomes Idx, which is the value that SaveElement and ResetElement expect as
        /// idx.
        /// </summary>
        public EntryRef ToEntryRef()
        {
            return new EntryRef()
            {
                Idx = this.DayEntryId,
                From = this.From,
                Till = this.Till,
                Type = this.Type,
                CostUnit = this.CostUnit,
                Task = this.Task,
                Caption = this.Caption,
                Guid = this.Guid,
                HomeOffice = this.HomeOffice
            };
        }
    }

    #endregion

    #region YearMonth

    /// <summary>
    /// Document for one month in the yearmonths collection. It holds only references to DayEntry
    /// documents, and YearMonthId is its id by the same naming convention as DayEntry.
    /// </summary>
    private class YearMonth
    {
        public YearMonth()
        {
            this.Entries = new List<DayEntry>();
        }

        /// <summary>
        /// Takes year and month from the node reference and starts with an empty entry list.
        /// </summary>
        public YearMonth(INodeRef nodeRef)
            : this()
        {
            this.Year = nodeRef.Year;
            this.Month = nodeRef.Month;
        }

        public int YearMonthId { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        /// <summary>
        /// Stored as references into the entries collection. Without Include(x =&gt; x.Entries), a
        /// loaded list holds objects with only their ids set. That is enough for the id lookups in
        /// SaveElement and ArchiveFile, while ReadElements and ResetElement use Include to get full
        /// entries.
        /// </summary>
        [BsonRef(c_Entries)]
        public List<DayEntry> Entries { get; set; }

        /// <summary>
        /// Reduces the month to the year/month pair that ReadINodes returns.
        /// </summary>
        public INodeRef ToNodeRef()
        {
            return new INodeRef()
            {
                Year = this.Year,
                Month = this.Month
            };
        }
    }

    #endregion

    #region FavouriteData

    /// <summary>
    /// Document for a favourite. FavoriteId is the favourite's position in the list at the last
    /// Save, not a lasting identity.
    /// </summary>
    private class FavouriteData
    {
        [BsonId]
        public int FavoriteId { get; set; }
        public string CostUnit { get; set; } = string.Empty;
        public int Task { get; set; }
        public string Caption { get; set; } = string.Empty;
    }

    #endregion

    #endregion

    #region private const strings

    /// <summary>
    /// Names of the LiteDB collections. Changing one leaves data in existing files under the old
    /// name.
    /// </summary>
    private const string c_ApplicationConfiguration = "appconfig";
    private const string c_ApplicationConfigurationConnection = "appconfigconn";

    private const string c_CostType = "costtype";
    /// <summary>
    /// Placeholder cost type that ICostTypeProvider.Load adds when the collection is empty.
    /// </summary>
    private static readonly Guid c_ZeroCostType = Guid.Empty;
    private const string c_ZeroCostTypeDesc = "<None>";

    private const string c_CostUnit = "costunit";
    private const string c_CostUnitTask = "costunittask";
    /// <summary>
    /// Id of the placeholder cost unit created when no units are stored. Its project number is this
    /// value padded to six digits, giving "000000".
    /// </summary>
    private const int c_ZeroCostUnit = 0;
    private const string c_ZeroCostUnitDesc = "<None>";

    private const string c_YearMonth = "yearmonths";
    /// <summary>
    /// Also used in the BsonRef attribute on YearMonth.Entries, which keeps the references and the
    /// entries collection in step.
    /// </summary>
    private const string c_Entries = "entries";

    #endregion

    #region ApplicationConfiguration

    /// <summary>
    /// Sets up both settings collections with unique Name indexes, for a newly created file only.
    /// </summary>
    private void CreateCollectionApplicationConfiguration(LiteDatabase liteDB)
    {
        var colAppconfig = liteDB.GetCollection<AppConfigData>(c_ApplicationConfiguration);
        colAppconfig.EnsureIndex(x => x.Name, unique: true);
        var colAppconfigConn = liteDB.GetCollection<AppConnData>(c_ApplicationConfigurationConnection);
        colAppconfigConn.EnsureIndex(x => x.Name, unique: true);
    }

    /// <summary>
    /// Migration step from user version 1. It recreates the indexes and then writes the settings
    /// currently held by the IApplicationConfiguration service into the file. Any other version
    /// does nothing.
    /// </summary>
    private void UpdateCollectionApplicationConfiguration(LiteDatabase liteDB, int version)
    {
        if (version == 1)
        {
            var colAppconfig = liteDB.GetCollection<AppConfigData>(c_ApplicationConfiguration);
            colAppconfig.EnsureIndex(x => x.Name, unique: true);
            var colAppconfigConn = liteDB.GetCollection<AppConnData>(c_ApplicationConfigurationConnection);
            colAppconfigConn.EnsureIndex(x => x.Name, unique: true);

            // Resolved from the container while the file is being opened, so that service must be
            // resolvable whenever a version 1 file is opened.
            var provider = SimpleIoc.Default.GetInstance<IApplicationConfiguration>();

            // Runs inside OpenDBFile before liteDatabase_ is set, which is why it uses the handle
            // it was given rather than GetDBFile.
            Save(liteDB, provider.ConnectionStrings, provider.OptionSettings);
        }
    }

    (ConStringSettingCollection, OptionSettingCollection) IApplicationConfigurationStorage.Load()
    {
        // Reads every stored connection and option into fresh collections. Nothing is cached here,
        // so each call reads the file.
        var conStrings = new ConStringSettingCollection();
        var options = new OptionSettingCollection();
        // GetDBFile opens or creates the file if needed, which may also migrate and archive it.
        var collectionAppconfig = GetDBFile();
        var colAppconfigConn = collectionAppconfig.GetCollection<AppConnData>(c_ApplicationConfigurationConnection);
        var colAppconfig = collectionAppconfig.GetCollection<AppConfigData>(c_ApplicationConfiguration);
        foreach (var conn in colAppconfigConn.FindAll())
        {
            conStrings.Add(new ConStringSetting(conn.Name, conn.Server, conn.Catalog, conn.User, conn.Password, conn.PasswordEncrypted, conn.ConnectionTimeout));
        }
        foreach (var appconfig in colAppconfig.FindAll())
        {
            options.Add(new OptionSetting(appconfig.Name, appconfig.Value));
        }

        return (conStrings, options);
    }

    /// <summary>
    /// The private overload takes the handle so that the version 1 migration can reuse it while the
    /// file is still being opened.
    /// </summary>
    void IApplicationConfigurationStorage.Save(ConStringSettingCollection conStrings, OptionSettingCollection options)
    {
        var collectionAppconfig = GetDBFile();
        Save(collectionAppconfig, conStrings, options);
    }

    /// <summary>
    /// Makes the stored settings match the given collections. Each name is inserted if missing and
    /// its fields are then overwritten; afterwards, any stored name absent from the input is
    /// deleted. An empty input collection therefore removes every stored entry of that kind.
    /// </summary>
    private void Save(LiteDatabase liteDB, ConStringSettingCollection conStrings, OptionSettingCollection options)
    {
        var colAppconfigConn = liteDB.GetCollection<AppConnData>(c_ApplicationConfigurationConnection);
        var colAppconfig = liteDB.GetCollection<AppConfigData>(c_ApplicationConfiguration);

        // BeginTrans returns false when a transaction is already open on this thread; Commit and
        // Rollback are then left to whoever opened it.
        var inTransaction = liteDB.BeginTrans();
        try
        {
            foreach (var conn in conStrings)
            {
                var appconnData = colAppconfigConn.FindById(conn.Name);
                if (appconnData == null)
                {
                    appconnData = new AppConnData { Name = conn.Name };
                    // Inserting a document that holds only the name lets the Update below fill it,
                    // so new and existing names follow the same path.
                    colAppconfigConn.Insert(conn.Name, appconnData);
                }
                appconnData.Server = conn.Servername;
                appconnData.Catalog = conn.Catalogname;
                appconnData.User = conn.Username;
                appconnData.Password = conn.Password;
                appconnData.PasswordEncrypted = conn.PasswordEncrypted;
                appconnData.ConnectionTimeout = conn.ConnectionTimeout;
                colAppconfigConn.Update(appconnData);
            }
            // If two input settings share a name, the later one's values win, because both update
            // the same document.
            var existsConns = new HashSet<string>(conStrings.Select(x => x.Name));
            colAppconfigConn.DeleteMany(x => !existsConns.Contains(x.Name));

            foreach (var option in options)
            {
                var appconfigData = colAppconfig.FindById(option.Name);
                if (appconfigData == null)
                {
                    appconfigData = new AppConfigData { Name = option.Name };
                    colAppconfig.Insert(option.Name, appconfigData);
                }
                appconfigData.Value = option.Value;
                colAppconfig.Update(appconfigData);
            }
            var existsConfigs = new HashSet<string>(options.Select(x => x.Name));
            colAppconfig.DeleteMany(x => !existsConfigs.Contains(x.Name));

            if (inTransaction)
            {
                liteDB.Commit();
            }
        }
        catch
        {
            // A failure undoes every write of this call, and the exception then propagates to the
            // caller.
            if (inTransaction)
            {
                liteDB.Rollback();
            }
            throw;
        }
    }

    #endregion

    #region CostType

    /// <summary>
    /// Index for a new file. The key is also the document id.
    /// </summary>
    private void CreateCollectionCostType(LiteDatabase liteDB)
    {
        var colCostType = liteDB.GetCollection<CostTypeData>(c_CostType);
        colCostType.EnsureIndex(x => x.CostTypeId, unique: false);
    }

    /// <summary>
    /// Migration step from version 1; only the index is recreated.
    /// </summary>
    private void UpdateCollectionCostType(LiteDatabase liteDB, int version)
    {
        if (version == 1)
        {
            var colCostType = liteDB.GetCollection<CostTypeData>(c_CostType);
            colCostType.EnsureIndex(x => x.CostTypeId, unique: false);
        }
    }

    /// <summary>
    /// In-memory cost types keyed by Guid. Load fills the collection and Save writes it out in
    /// full.
    /// </summary>
    private readonly KeyedCollection<Guid, CostType> costTypes_ = new CostTypeBindingList();
    KeyedCollection<Guid, CostType> ICostTypeProvider.CostTypes => costTypes_;

    /// <summary>
    /// Replaces the in-memory list with the stored cost types. When the file has none, the
    /// placeholder is added and saved at once, so afterwards the file holds at least that one.
    /// </summary>
    void ICostTypeProvider.Load()
    {
        costTypes_.Clear();
        bool save = false;
        var collectionCostType = GetDBFile().GetCollection<CostTypeData>(c_CostType);
        foreach (var ct in collectionCostType.FindAll())
        {
            var costType = new CostType(ct.CostTypeId, ct.Description);
            costTypes_.Add(costType);
        }

        if (!costTypes_.Any())
        {
            var costType = new CostType(c_ZeroCostType, c_ZeroCostTypeDesc);
            costTypes_.Add(costType);
            save = true;
        }

        if (save)
        {
            ((ICostTypeProvider)this).Save();
        }
    }

    /// <summary>
    /// Writes every cost type, not only changed ones, and deletes stored types whose Guid is no
    /// longer in the list. Transactions are handled the same way as in the settings Save.
    /// </summary>
    void ICostTypeProvider.Save()
    {
        var liteDB = GetDBFile();
        var colCostType = liteDB.GetCollection<CostTypeData>(c_CostType);

        var inTransaction = liteDB.BeginTrans();
        try
        {
            foreach (var costType in costTypes_)
            {
                var costUnitData = colCostType.FindById(costType.Guid);
                if (costUnitData == null)
                {
                    costUnitData = new CostTypeData { CostTypeId = costType.Guid };
                    colCostType.Insert(costType.Guid, costUnitData);
                }
                costUnitData.Description = costType.Description;
                colCostType.Update(costUnitData);
            }
            var existsCostUnits = new HashSet<Guid>(costTypes_.Select(x => x.Guid));
            colCostType.DeleteMany(x => !existsCostUnits.Contains(x.CostTypeId));

            if (inTransaction)
            {
                liteDB.Commit();
            }
        }
        catch
        {
            if (inTransaction)
            {
                liteDB.Rollback();
            }
            throw;
        }
    }

    #endregion

    #region CostUnit

    private void CreateCollectionCostUnit(LiteDatabase liteDB)
    {
        var colCostUnit = liteDB.GetCollection<CostUnitData>(c_CostUnit);
        colCostUnit.EnsureIndex(x => x.CostUnitId, unique: false);
    }

    /// <summary>
    /// Migration step from version 1; only the index is recreated.
    /// </summary>
    private void UpdateCollectionCostUnit(LiteDatabase liteDB, int version)
    {
        if (version == 1)
        {
            var colCostUnit = liteDB.GetCollection<CostUnitData>(c_CostUnit);
            colCostUnit.EnsureIndex(x => x.CostUnitId, unique: false);
        }
    }

    /// <summary>
    /// In-memory cost units keyed by the integer id. Save uses the IsChanged flags on units and
    /// tasks to decide what to write.
    /// </summary>
    private readonly KeyedCollection<int, CostUnit> costUnits_ = CostUnitBindingList.CreateWithSorting();
    KeyedCollection<int, CostUnit> ICostUnitProvider.CostUnits => costUnits_;

    /// <summary>
    /// Rebuilds the in-memory units and their tasks from the file. Every unit and task is then
    /// marked unchanged unless AddZeroTasks added something, so a later Save writes only units
    /// edited after the load.
    /// </summary>
    void ICostUnitProvider.Load()
    {
        costUnits_.Clear();
        bool save = false;
        var collectionCostUnit = GetDBFile().GetCollection<CostUnitData>(c_CostUnit)
            .Include(x => x.Tasks);
        foreach (var ct in collectionCostUnit.FindAll())
        {
            var costUnit = new CostUnit(ct.CostUnitId, ct.Description) { Inactive = ct.Inactive, Projectnumber = ct.Projectnumber, Guid = ct.Guid };
            foreach (var ctt in ct.Tasks)
            {
                costUnit.Tasks.Add(new global::WorkScheduler.Base.Model.Task(ctt.TaskDataId, ctt.Description) { Inactive = ctt.Inactive, Guid = ctt.Guid, ChildGuid = ctt.ChildGuid, RemainingEffort = ctt.RemainingEffort });
            }

            // AddZeroTasks reports true when it added tasks. In that case the unit stays marked as
            // changed and is written by the Save at the end.
            var added = costUnit.AddZeroTasks();
            if (added)
            {
                save = true;
            }

            costUnit.IsChanged = added;
            // Task flags are cleared even when tasks were added, because Save writes every task of
            // a changed unit anyway.
            foreach (var t in costUnit.Tasks)
            {
                t.IsChanged = false;
            }
            costUnits_.Add(costUnit);
        }

        // When no units are stored, a placeholder unit with id 0 and project number "000000" is
        // created, and a Save is requested.
        if (!costUnits_.Any())
        {
            var costUnit = new CostUnit(c_ZeroCostUnit, c_ZeroCostUnitDesc) { Projectnumber = c_ZeroCostUnit.ToString().PadLeft(6, '0') };
            costUnit.AddZeroTasks();
            costUnits_.Add(costUnit);
            save = true;
        }

        if (save)
        {
            ((ICostUnitProvider)this).Save();
        }
    }

    /// <summary>
    /// Writes only units whose IsChanged is set, but for each such unit all of its tasks are copied
    /// and stored tasks no longer present are dropped. Units missing from the in-memory collection
    /// are deleted whether or not anything changed.
    /// </summary>
    void ICostUnitProvider.Save()
    {
        var liteDB = GetDBFile();
        var colCostUnit = liteDB.GetCollection<CostUnitData>(c_CostUnit)
            .Include(x => x.Tasks);

        var inTransaction = liteDB.BeginTrans();
        try
        {
            foreach (var changedCostUnit in costUnits_.Where(x => x.IsChanged))
            {
                // Lookup is by Key, which is what gets stored as CostUnitId.
                var costUnitData = colCostUnit.FindById(changedCostUnit.Key);
                if (costUnitData == null)
                {
                    costUnitData = new CostUnitData { CostUnitId = changedCostUnit.Key };
                    colCostUnit.Insert(changedCostUnit.Key, costUnitData);
                }
                costUnitData.Description = changedCostUnit.Description;
                costUnitData.Inactive = changedCostUnit.Inactive;
                costUnitData.Projectnumber = changedCostUnit.Projectnumber;
                costUnitData.Guid = changedCostUnit.Guid;

                foreach (var costunitTask in changedCostUnit.Tasks)
                {
                    // A task key not yet stored in this unit is appended to the embedded list.
                    var taskData = costUnitData.Tasks.Find(x => x.TaskDataId == costunitTask.Key);
                    if (taskData == null)
                    {
                        taskData = new CostUnitTaskData { TaskDataId = costunitTask.Key };
                        costUnitData.Tasks.Add(taskData);
                    }
                    taskData.Description = costunitTask.Description;
                    taskData.Inactive = costunitTask.Inactive;
                    taskData.Guid = costunitTask.Guid;
                    taskData.ChildGuid = costunitTask.ChildGuid;
                    taskData.RemainingEffort = costunitTask.RemainingEffort;
                }
                var existsTasks = new HashSet<int>(changedCostUnit.Tasks.Select(x => x.Key));
                // Example: with stored tasks 1, 2 and 3 and in-memory tasks 1 and 3, the document
                // keeps only 1 and 3 after this line.
                costUnitData.Tasks.RemoveAll(x => !existsTasks.Contains(x.TaskDataId));
                colCostUnit.Update(costUnitData);
            }
            var existsCostUnits = new HashSet<int>(costUnits_.Select(x => x.Key));
            colCostUnit.DeleteMany(x => !existsCostUnits.Contains(x.CostUnitId));

            // Flags are cleared only when this call committed successfully or an outer transaction
            // owns the commit. After an exception the flags stay set, so a later Save writes those
            // units again.
            if (!inTransaction || liteDB.Commit())
            {
                foreach (var changedCostUnit in costUnits_.Where(x => x.IsChanged))
                {
                    changedCostUnit.IsChanged = false;
                    foreach (var costunitTask in changedCostUnit.Tasks.Where(x => x.IsChanged))
                    {
                        costunitTask.IsChanged = false;
                    }
                }
            }
        }
        catch
        {
            if (inTransaction)
            {
                liteDB.Rollback();
            }
            throw;
        }
    }

    /// <summary>
    /// Both strings must parse as Guids. If either does not, the call does nothing.
    /// </summary>
    void ICostUnitProviderRemainingEffort.SetRemainingEffort(string costUnit, string task, long? remainingEffort)
    {
        if (Guid.TryParse(costUnit, out Guid c) && Guid.TryParse(task, out Guid t))
        {
            ((ICostUnitProviderRemainingEffort)this).SetRemainingEffort(c, t, remainingEffort);
        }
    }

    /// <summary>
    /// A null effort is stored as 0. Every task with the given Guid, in every unit with the given
    /// Guid, is updated, and Save runs only if at least one value actually differed.
    /// </summary>
    void ICostUnitProviderRemainingEffort.SetRemainingEffort(Guid costUnitId, Guid taskId, long? remainingEffort)
    {
        long value = remainingEffort ?? 0;
        bool save = false;
        foreach (var task in costUnits_.Where(c => c.Guid == costUnitId).SelectMany(c => c.Tasks.Where(t => t.Guid == taskId)))
        {
            // Example: two matching tasks holding 5 and 0, set to 0, give save = true because of
            // the first.
            save |= task.RemainingEffort != value;
            task.RemainingEffort = value;
        }
        if (save)
        {
            ((ICostUnitProvider)this).Save();
        }
    }

    #endregion

    #region CreateFile

    /// <summary>
    /// Folder for the live file and its archive copies.
    /// </summary>
    private readonly string dataLocation_;
    private readonly string filename_;

    [PreferredConstructor]
    public LiteDBDataProvider(IAppInformation appInformation)
    {
        dataLocation_ = appInformation.DataLocation;

        // The live file is named timeitem with the .wsl extension inside DataLocation. ArchiveFile
        // names its copies after the same base name.
        filename_ = Path.Combine(dataLocation_, "timeitem" + That.Extension);
    }

    private string GetFilename()
    {
        return filename_;
    }

    /// <summary>
    /// Creates collections and indexes and stamps the current user version directly, so no
    /// migration step runs for a new file. If a file already exists at the path, LiteDB opens it
    /// instead, and that file is stamped as well.
    /// </summary>
    private LiteDatabase CreateDBFile(string filename)
    {
        var liteDB = new LiteDatabase(filename) { UserVersion = c_CurrentDBVersion };
        this.CreateCollectionData(liteDB);
        this.CreateCollectionApplicationConfiguration(liteDB);
        this.CreateCollectionCostType(liteDB);
        this.CreateCollectionCostUnit(liteDB);
        this.CreateCollectionFavourite(liteDB);

        return liteDB;
    }

    private LiteDatabase OpenDBFile(string filename)
    {
        // Upgrade = true lets LiteDB convert a file written in an older LiteDB format.
        var liteDB = new LiteDatabase(new ConnectionString { Filename = filename, Upgrade = true });
        // The version checks are sequential rather than else-if, so a version 0 file first gets
        // the HomeOffice field and becomes 1. It then passes through the version 1 step in the
        // same open and becomes 2.
        if (liteDB.UserVersion == 0)
        {
            UpdateCollectionData(liteDB, liteDB.UserVersion);
            liteDB.UserVersion = 1;
        }
        if (liteDB.UserVersion == 1)
        {
            UpdateCollectionData(liteDB, liteDB.UserVersion);
            this.UpdateCollectionApplicationConfiguration(liteDB, liteDB.UserVersion);
            this.UpdateCollectionCostType(liteDB, liteDB.UserVersion);
            this.UpdateCollectionCostUnit(liteDB, liteDB.UserVersion);
            this.UpdateCollectionFavourite(liteDB, liteDB.UserVersion);
            liteDB.UserVersion = 2;
        }

        var ver = liteDB.UserVersion;
        // Any version other than c_CurrentDBVersion after the steps above, for example 3, is
        // refused.
        if (liteDB.UserVersion != c_CurrentDBVersion)
        {
            throw new InvalidOperationException($"Database version is {liteDB.UserVersion} and not {c_CurrentDBVersion}");
        }
        // Checkpoint writes the log into the data file after the migration writes.
        liteDB.Checkpoint();
        return liteDB;
    }

    /// <summary>
    /// Moves old months out of the live file. The cut-off is one second before January first of the
    /// year six months back. If six months ago falls in year Y, the cut-off lies in Y-1, and every
    /// month with Year up to Y-1 is removed; the file is first copied whole, so the copy still
    /// holds them.
    /// </summary>
    private void ArchiveFile()
    {
        if (this.liteDatabase_ == null)
        {
            return;
        }
        var oldestDate = DateTime.Now.AddMonths(-6);
        oldestDate = new DateTime(oldestDate.Year, 1, 1);
        oldestDate = oldestDate.AddSeconds(-1);

        var yearMonthCol = liteDatabase_.GetCollection<YearMonth>(c_YearMonth);
        // The months are read before the database is closed, and their ids are reused for the
        // deletes on the reopened handle.
        var oldMonts = yearMonthCol.Find(x => x.Year <= oldestDate.Year).ToList();
        if (oldMonts.Any())
        {
            var loggerProxy = SimpleIoc.Default.GetInstance<IPluginProxy<ILogProvider>>();
            var logger = loggerProxy.Current;
            logger?.Warning($"{oldMonts.Count} Month exists, with dates bevor {oldestDate}, so we archive the current data and remove the old one");
            // The handle is disposed before File.Copy, so the copy is taken from a closed file.
            this.liteDatabase_.Dispose();
            this.liteDatabase_ = null;
            var file = this.GetFilename();
            var dir = this.dataLocation_;
            // The archive is named after Y-1. If that name exists, _1, _2 and so on are appended
            // until an unused name is found.
            var newname = Path.Combine(dir, $"timeitem_{oldestDate.Year}{That.Extension}");
            int i = 0;
            while (File.Exists(newname))
            {
                dir = this.dataLocation_;
                newname = Path.Combine(dir, $"timeitem_{oldestDate.Year}_{++i}{That.Extension}");
            }
            File.Copy(file, newname, true);
            loggerProxy.Current?.Warning("Archiving data to file " + newname);
            // Reopened with OpenDBFile rather than GetDBFile, because GetDBFile would call
            // ArchiveFile again on the null handle.
            this.liteDatabase_ = OpenDBFile(file);
            yearMonthCol = liteDatabase_.GetCollection<YearMonth>(c_YearMonth);
            var dayEntryCol = liteDatabase_.GetCollection<DayEntry>(c_Entries);
            int countEntry = 0;
            foreach (var ym in oldMonts)
            {
                // Each month document and each referenced entry document is deleted by id. The
                // Entries list here carries only ids, because no Include was used.
                yearMonthCol.Delete(ym.YearMonthId);
                countEntry += ym.Entries.Count;
                foreach (var dayEntry in ym.Entries)
                {
                    dayEntryCol.Delete(dayEntry.DayEntryId);
                }
            }
            loggerProxy.Current?.Warning($"{oldMonts.Count} Month with {countEntry} entries removed");
            // Rebuild compacts the file after the deletes, and its result is logged as the number
            // of bytes saved.
            var reducedBytes = liteDatabase_.Rebuild();
            loggerProxy.Current?.Warning($"Database is reduce over {reducedBytes} Bytes");
        }
    }

    /// <summary>
    /// Lazily opens the shared handle: a missing file is created, and an existing one is opened,
    /// migrated and archived. Later calls return the same handle until it is disposed elsewhere.
    /// </summary>
    private LiteDatabase GetDBFile()
    {
        if (this.liteDatabase_ == null)
        {
            var filename = this.GetFilename();
            if (!File.Exists(filename))
            {
                this.liteDatabase_ = CreateDBFile(filename);
            }
            else
            {
                this.liteDatabase_ = OpenDBFile(filename);
                ArchiveFile();
            }
        }

        return this.liteDatabase_;
    }

    #endregion

    #region IDataProvider

    /// <summary>
    /// Gives access to the explicit IDataProvider members, such as Extension and SaveElement, from
    /// inside the class.
    /// </summary>
    protected IDataProvider That => this;
    string IDataProvider.Extension => ".wsl";

    string IPlugin.PluginName => nameof(LiteDBDataProvider);

    /// <summary>
    /// Indexes entries by Guid and months by Year; SaveElement and ArchiveFile query months by
    /// Year.
    /// </summary>
    private void CreateCollectionData(LiteDatabase liteDB)
    {
        var colDataProvider = liteDB.GetCollection<DayEntry>(c_Entries);
        colDataProvider.EnsureIndex(x => x.Guid, unique: false);
        var colDataProviderAll = liteDB.GetCollection<YearMonth>(c_YearMonth);
        colDataProviderAll.EnsureIndex(x => x.Year, unique: false);
    }

    /// <summary>
    /// Only version 0 changes documents: every stored entry gets HomeOffice = false. The untyped
    /// collection is used so that the field can be added to documents written without it.
    /// </summary>
    private void UpdateCollectionData(LiteDatabase liteDB, int version)
    {
        if (version == 0)
        {
            var entries = liteDB.GetCollection(c_Entries);
            foreach (var doc in entries.FindAll())
            {
                doc["HomeOffice"] = false;
                entries.Update(doc);
            }
        }
    }

    /// <summary>
    /// Raised by SaveElement for a new entry after it has been inserted and linked to its month.
    /// </summary>
    public event ElementAddedEventHandler? ElementAdded;
    protected void OnElementAdded(EntryRef entry)
    {
        this.ElementAdded?.Invoke(entry);
    }

    /// <summary>
    /// Raised by SaveElement when an entry is written under an index of 0 or more.
    /// </summary>
    public event ElementChangedEventHandler? ElementChanged;
    protected void OnElementChanged(EntryRef entry)
    {
        this.ElementChanged?.Invoke(entry);
    }

    /// <summary>
    /// Raised by ResetElement with the values of the removed entry.
    /// </summary>
    public event ElementDeletedEventHandler? ElementDeleted;
    protected void OnElementDeleted(EntryRef entry)
    {
        this.ElementDeleted?.Invoke(entry);
    }

    /// <summary>
    /// Drops the current handle and builds the collections on the same path through CreateDBFile,
    /// without migration or archiving. This code does not delete an existing file there.
    /// </summary>
    void IDataProvider.CreateNewDBFile()
    {
        this.liteDatabase_?.Dispose();
        this.liteDatabase_ = null;
        var filename = GetFilename();
        this.liteDatabase_ = CreateDBFile(filename);
    }

    /// <summary>
    /// Opens a separate LiteDB file, the given name plus .wsl, and returns every entry in its
    /// entries collection regardless of month. The shared handle is neither used nor changed, and
    /// the using declaration closes the file on return.
    /// </summary>
    EntryRef[] IDataProvider.ExportAllElements(string filename)
    {
        using var destDB = new LiteDatabase(new ConnectionString { Filename = filename + That.Extension, Upgrade = true });
        var allEntries = destDB.GetCollection<DayEntry>(c_Entries);
        return allEntries.FindAll().Select(x => x.ToEntryRef()).ToArray();
    }

    /// <summary>
    /// Closes and reopens the shared handle through GetDBFile, so migration and archiving run again
    /// for an existing file.
    /// </summary>
    void IDataProvider.ReadDBFile()
    {
        this.liteDatabase_?.Dispose();
        this.liteDatabase_ = null;
        this.liteDatabase_ = GetDBFile();
    }

    EntryRef[] IDataProvider.ReadElements(int year, int month)
    {
        if (this.liteDatabase_ == null)
        {
            throw new InvalidOperationException("Elements can only saved after open the database");
        }
        // Include loads the referenced DayEntry documents in full. A month with no YearMonth
        // document yields an empty array.
        var yearMonthCol = liteDatabase_.GetCollection<YearMonth>(c_YearMonth).Include(x => x.Entries);

        var yearMonth = yearMonthCol.FindOne(x => x.Year == year && x.Month == month);
        if (yearMonth == null)
        {
            return Array.Empty<EntryRef>();
        }
        else
        {
            return yearMonth.Entries.Select(x => x.ToEntryRef()).ToArray();
        }
    }

    INodeRef[] IDataProvider.ReadINodes()
    {
        if (this.liteDatabase_ == null)
        {
            throw new InvalidOperationException("Elements can only saved after open the database");
        }
        // Only Year and Month are read, so no Include is needed; the result holds one node per
        // stored month.
        var yearMonthCol = liteDatabase_.GetCollection<YearMonth>(c_YearMonth);

        return yearMonthCol.FindAll().Select(x => x.ToNodeRef()).ToArray();
    }

    /// <summary>
    /// Removes the entry with the given id from its month's reference list and from the entries
    /// collection, then raises ElementDeleted. An id that is not in that month's list changes
    /// nothing.
    /// </summary>
    void IDataProvider.ResetElement(int year, int month, int idx)
    {
        if (this.liteDatabase_ == null)
        {
            throw new InvalidOperationException("Elements can only saved after open the database");
        }
        var yearMonthCol = liteDatabase_.GetCollection<YearMonth>(c_YearMonth).Include(x => x.Entries);
        var yearMonth = yearMonthCol.FindOne(x => x.Year == year && x.Month == month);
        var entry = yearMonth.Entries.Find(x => x.DayEntryId == idx);
        if (entry != null)
        {
            yearMonth.Entries.Remove(entry);
            yearMonthCol.Update(yearMonth);

            var entryCol = liteDatabase_.GetCollection<DayEntry>(c_Entries);
            entryCol.Delete(entry.DayEntryId);

            OnElementDeleted(entry.ToEntryRef());
        }
    }

    /// <summary>
    /// Convenience overload. HomeOffice is not among its parameters and stays at the EntryRef
    /// default.
    /// </summary>
    int IDataProvider.SaveElement(int year, int month, int idx, DateTimeOffset from, DateTimeOffset till, int type, int costUnit, int task, string caption, Guid guid)
    {
        return That.SaveElement(year, month, idx, new EntryRef() { From = from, Till = till, Type = type, CostUnit = costUnit, Task = task, Caption = caption, Guid = guid });
    }

    /// <summary>
    /// Writes an entry into the given month and returns its id, creating the month document on
    /// demand. A negative idx inserts a new entry with an id assigned by LiteDB. An idx of 0 or
    /// more updates that id, creating the document under it if none exists. Neither path uses a
    /// transaction, and each event is raised after the writes.
    /// </summary>
    int IDataProvider.SaveElement(int year, int month, int idx, EntryRef element)
    {
        if (this.liteDatabase_ == null)
        {
            throw new InvalidOperationException("Elements can only saved after open the database");
        }
        var yearMonthCol = liteDatabase_.GetCollection<YearMonth>(c_YearMonth);
        var yearMonth = yearMonthCol.FindOne(x => x.Year == year && x.Month == month);
        if (yearMonth == null)
        {
            yearMonth = new YearMonth { Year = year, Month = month };
            yearMonthCol.Insert(yearMonth);
        }

        var entryCol = liteDatabase_.GetCollection<DayEntry>(c_Entries);
        DayEntry? entry = null;
        if (idx >= 0)
        {
            entry = entryCol.FindById(idx);
            if (entry == null)
            {
                entry = new DayEntry { DayEntryId = idx };
                entryCol.Insert(idx, entry);
            }

            // The month is compared against the local date still stored, before Update. A newly created
            // entry has a default From value, so it is always linked into the target month here.
            var fromDate = entry.From.LocalDateTime;
            if (fromDate.Year != year || fromDate.Month != month)
            {
                // Example: an entry whose stored From lies in March, saved for April, is removed
                // from March's reference list and added to April's, keeping the same entry id.
                var otherMonth = yearMonthCol.FindOne(x => x.Year == fromDate.Year && x.Month == fromDate.Month);
                if (otherMonth != null)
                {
                    var dayEntry = otherMonth.Entries.Find(x => x.DayEntryId == entry.DayEntryId);
                    if (dayEntry != null)
                    {
                        otherMonth.Entries.Remove(dayEntry);
                        yearMonthCol.Update(otherMonth);
                    }
                }
                // This check keeps an entry from being listed twice in the target month.
                if (yearMonth.Entries.Find(x => x.DayEntryId == entry.DayEntryId) == null)
                {
                    yearMonth.Entries.Add(entry);
                    yearMonthCol.Update(yearMonth);
                }
            }
            // The new values are written only after the month links have been adjusted.
            entry.Update(element);
            entryCol.Update(entry);

            OnElementChanged(entry.ToEntryRef());

            return idx;
        }
        else
        {
            // DayEntryId is 0 here, so Insert assigns the next id, which is then read back into
            // idx.
            entry = new DayEntry();
            entry.Update(element);
            entryCol.Insert(entry);
            idx = entry.DayEntryId;

            // The month stores a reference rather than a copy, so the entry must be inserted
            // before the month is updated.
            yearMonth.Entries.Add(entry);
            yearMonthCol.Update(yearMonth);

            OnElementAdded(entry.ToEntryRef());

            return idx;
        }
    }

    #endregion

    #region LiteDatabase

    /// <summary>
    /// Shared handle for every storage interface. It is null until GetDBFile, ReadDBFile or
    /// CreateNewDBFile sets it, and briefly null again during archiving.
    /// </summary>
    private LiteDatabase? liteDatabase_;

    /// <summary>
    /// Version stamped on new files and required after migration. Raising it needs a matching new
    /// step in OpenDBFile.
    /// </summary>
    private const int c_CurrentDBVersion = 2;
    #endregion

    #region IFavouriteProvider

    private const string c_Favourite = "favourite";

    /// <summary>
    /// Index for a new file. The key is the list position.
    /// </summary>
    private void CreateCollectionFavourite(LiteDatabase liteDB)
    {
        var col = liteDB.GetCollection<FavouriteData>(c_Favourite);
        col.EnsureIndex(x => x.FavoriteId, unique: false);
    }

    private void UpdateCollectionFavourite(LiteDatabase liteDB, int version)
    {
        if (version == 1)
        {
            var col = liteDB.GetCollection<FavouriteData>(c_Favourite);
            col.EnsureIndex(x => x.FavoriteId, unique: false);
        }
    }


    /// <summary>
    /// In-memory favourites. Load replaces the contents with the stored ones in the order FindAll
    /// returns them.
    /// </summary>
    private readonly BindingList<Favourite> favourites_ = new BindingList<Favourite>();
    BindingList<Favourite> IFavouriteProvider.Favourites => favourites_;

    void IFavouriteProvider.Load()
    {
        favourites_.Clear();
        var col = GetDBFile().GetCollection<FavouriteData>(c_Favourite);
        foreach (var ct in col.FindAll())
        {
            favourites_.Add(new Favourite(ct.CostUnit, ct.Task, ct.Caption));
        }
    }

    /// <summary>
    /// Rewrites favourites by position: the nth favourite is upserted under id n, and every id at
    /// or past the count is then deleted. Example: five stored and three in memory leaves ids 0 to
    /// 2 rewritten and ids 3 and 4 removed. An empty list deletes them all.
    /// </summary>
    void IFavouriteProvider.Save()
    {
        var liteDB = GetDBFile();
        var colFavourite = liteDB.GetCollection<FavouriteData>(c_Favourite);

        var inTransaction = liteDB.BeginTrans();
        try
        {
            int idx = 0;
            foreach (var fav in this.favourites_)
            {
                colFavourite.Upsert(idx, new FavouriteData() { FavoriteId = idx, CostUnit = fav.CostUnit, Task = fav.Task, Caption = fav.Caption });
                ++idx;
            }

            _ = colFavourite.DeleteMany(x => x.FavoriteId >= idx);

            if (inTransaction)
            {
                liteDB.Commit();
            }
        }
        catch
        {
            if (inTransaction)
            {
                liteDB.Rollback();
            }
            throw;
        }
    }

    #endregion
}
