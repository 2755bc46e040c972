/*
 * Runs the same save, read, change, delete and export steps against both data providers, LiteDB
 * and XML. It then checks LiteDB alone for its cost units, cost types, favourites and
 * configuration, and for the upgrade of an old file. SimpleIoc.Default makes each provider from
 * the services that Create registers for a fresh TestEnvironment, so the provider's constructor
 * reads its folder and log from there.
 */
using System.IO;
using LiteDB;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Provider;
using WorkScheduler.Base.Service;
using WorkScheduler.Data.DataProvider;

namespace WorkScheduler.Tests.Data
{
    /// <summary>
    /// Registers its own services in SimpleIoc.Default for each test and puts the program's back
    /// afterwards, so the tests of the program find its services whatever the order.
    /// </summary>
    public class DataProviderTests : IDisposable
    {
        /// <summary>
        /// The program's four services as found before the test runs. Dispose registers each of
        /// them again, undoing what Create and the upgrade test register.
        /// </summary>
        private readonly (IAppInformation, ILogProvider, IApplicationConfiguration, IPluginProxy<ILogProvider>) program_;

        public DataProviderTests()
        {
            // Reads DataFolder only for its side effect, so the program fixture has set up its
            // services before they are fetched below.
            _ = Program.ProgramFixture.DataFolder;
            var ioc = SimpleIoc.Default;
            program_ = (ioc.GetInstance<IAppInformation>(), ioc.GetInstance<ILogProvider>(), ioc.GetInstance<IApplicationConfiguration>(), ioc.GetInstance<IPluginProxy<ILogProvider>>());
        }

        public void Dispose()
        {
            SimpleIoc.Default.Register(program_.Item1);
            SimpleIoc.Default.Register(program_.Item2);
            SimpleIoc.Default.Register(program_.Item3);
            SimpleIoc.Default.Register(program_.Item4);
        }

        /// <summary>
        /// Registers the environment and its log as the services the providers take, then lets
        /// SimpleIoc build the provider. Any kind other than "LiteDB" gives the XML provider.
        /// </summary>
        private static IDataProvider Create(string kind, TestEnvironment env)
        {
            SimpleIoc.Default.Register<IAppInformation>(env);
            SimpleIoc.Default.Register<ILogProvider>(env.Log);
            return kind == "LiteDB" ? SimpleIoc.Default.CreateInstance<LiteDBDataProvider>() : SimpleIoc.Default.CreateInstance<XMLDataProvider>();
        }

        /// <summary>
        /// A work entry booked on cost unit 1, task 2, with a fresh Guid so it can be found after a
        /// save.
        /// </summary>
        private static EntryRef Entry(DateTime from, double hours, string caption) => new()
        {
            From = from, Till = from.AddHours(hours), Type = (int)TimeItemTypes.Work, CostUnit = 1, Task = 2, Caption = caption, Guid = Guid.NewGuid()
        };

        [Theory]
        [InlineData("LiteDB")]
        [InlineData("XML")]
        public void EntriesAreSavedReadChangedDeletedAndExported(string kind)
        {
            using var env = new TestEnvironment();
            var provider = Create(kind, env);
            provider.ReadDBFile();
            var from = new DateTime(2026, 3, 4, 8, 0, 0);
            var events = new List<string>();
            // Reads back the stored Till hour of the entry, so each event records what the store
            // holds at the moment the event fires. The handlers below are attached through
            // dynamic, which binds them at run time on the provider object.
            string Stored(EntryRef e) => provider.ReadElements(e.From.Year, e.From.Month).Single(x => x.Guid == e.Guid).Till.LocalDateTime.ToString("HH");
            ((dynamic)provider).ElementAdded += (ElementAddedEventHandler)(e => events.Add(Stored(e)));
            ((dynamic)provider).ElementChanged += (ElementChangedEventHandler)(e => events.Add(Stored(e)));
            ((dynamic)provider).ElementDeleted += (ElementDeletedEventHandler)(e => events.Add(e.Caption));

            var entry = Entry(from, 2, "Work");
            // Index -1 stores a new entry and returns its index. Saving again with that index
            // changes the same entry and returns the same index.
            int idx = provider.SaveElement(2026, 3, -1, entry);
            var read = Assert.Single(provider.ReadElements(2026, 3));
            Assert.Equal((idx, from, "Work", 1, 2), (read.Idx, read.From.LocalDateTime, read.Caption, read.CostUnit, read.Task));

            entry.Till = from.AddHours(5);
            Assert.Equal(idx, provider.SaveElement(2026, 3, idx, entry));
            Assert.Equal(from.AddHours(5), Assert.Single(provider.ReadElements(2026, 3)).Till.LocalDateTime);
            provider.SaveElement(2026, 3, -1, Entry(from.AddDays(1), 1, "Second"));
            Assert.Contains(provider.ReadINodes(), n => n.Year == 2026 && n.Month == 3);

            provider.ResetElement(2026, 3, idx);
            Assert.Equal("Second", Assert.Single(provider.ReadElements(2026, 3)).Caption);
            // The event trace: first entry added 8:00 to 10:00, then changed to end at 13:00, then
            // the second entry added 8:00 to 9:00 on the next day, then the first entry deleted
            // and reported by its caption.
            Assert.Equal(new[] { "10", "13", "09", "Work" }, events);

            using var other = new TestEnvironment();
            var otherProvider = Create(kind, other);
            otherProvider.ReadDBFile();
            otherProvider.SaveElement(2026, 5, -1, Entry(new DateTime(2026, 5, 1, 9, 0, 0), 1, "Imported"));
            // Exporting from the other environment's file, named without extension, returns only
            // that file's entry.
            var exported = provider.ExportAllElements(Path.Combine(other.DataLocation, "timeitem"));
            Assert.Equal("Imported", Assert.Single(exported).Caption);

            if (provider is XMLDataProvider xml)
            {
                // Switches the provider to the other file. The directory made next takes the name
                // timeitem.wsx.new, so the following save throws. The event count staying at 4
                // shows that no event fired for that save.
                xml.ReadDBFile(Path.Combine(other.DataLocation, "timeitem"));
                Assert.Equal("Imported", Assert.Single(xml.ReadElements(2026, 5)).Caption);
                Directory.CreateDirectory(other.PathOf("timeitem.wsx.new"));
                Assert.ThrowsAny<Exception>(() => xml.SaveElement(2026, 5, -1, Entry(new DateTime(2026, 5, 2, 9, 0, 0), 1, "Lost")));
                Assert.Equal(4, events.Count);
            }
        }

        [Theory]
        [InlineData("LiteDB")]
        [InlineData("XML")]
        public void AnEntryMovedToThePreviousMonthLeavesNoCopyAndKeepsTheOtherEntriesAheadOfUtc(string kind)
        {
            var zone = Environment.GetEnvironmentVariable("TZ");
            // Sets TZ and clears the cached zone data so that local time is Berlin time, one hour
            // ahead of UTC in winter. The finally block puts the old zone back.
            Environment.SetEnvironmentVariable("TZ", "Europe/Berlin");
            TimeZoneInfo.ClearCachedData();
            try
            {
                using var env = new TestEnvironment();
                var provider = Create(kind, env);
                provider.ReadDBFile();
                provider.SaveElement(2026, 12, -1, Entry(new DateTime(2026, 12, 3, 9, 0, 0), 1, "Keep"));
                // 00:30 on day 1 of month 12 in local time is 23:30 of the previous day, in month
                // 11, in UTC. So this entry sits in month 12 locally but in month 11 in UTC.
                var moved = Entry(new DateTime(2026, 12, 1, 0, 30, 0), 1, "Moved");
                int idx = provider.SaveElement(2026, 12, -1, moved);
                provider.SaveElement(2026, 11, -1, Entry(new DateTime(2026, 11, 2, 9, 0, 0), 1, "Nov0"));
                provider.SaveElement(2026, 11, -1, Entry(new DateTime(2026, 11, 3, 9, 0, 0), 1, "Nov1"));

                moved.From = new DateTime(2026, 11, 29, 0, 30, 0);
                moved.Till = moved.From.AddHours(1);
                // Moving the entry to month 11 with its old index must leave no copy in month 12
                // and keep both month-11 entries. The returned index then lets ResetElement remove
                // only the moved entry.
                idx = provider.SaveElement(2026, 11, idx, moved);

                // Order sorts the captions, so the check does not depend on the order in which the
                // provider returns entries.
                Assert.Equal(new[] { "Moved", "Nov0", "Nov1" }, provider.ReadElements(2026, 11).Select(x => x.Caption).Order());
                Assert.Equal("Keep", Assert.Single(provider.ReadElements(2026, 12)).Caption);
                provider.ResetElement(2026, 11, idx);
                Assert.Equal(new[] { "Nov0", "Nov1" }, provider.ReadElements(2026, 11).Select(x => x.Caption).Order());
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void LiteDBKeepsCostUnitsCostTypesFavouritesAndConfigurationWithSeeds()
        {
            using var env = new TestEnvironment();
            var provider = (LiteDBDataProvider)Create("LiteDB", env);
            ICostUnitProvider costUnits = provider;
            ICostTypeProvider costTypes = provider;
            IFavouriteProvider favourites = provider;
            IApplicationConfigurationStorage storage = provider;

            // On an empty database, Load seeds one cost unit numbered 000000 and one cost type
            // with an empty Guid.
            costUnits.Load();
            costTypes.Load();
            Assert.Equal("000000", Assert.Single(costUnits.CostUnits).Projectnumber);
            Assert.Equal(Guid.Empty, Assert.Single(costTypes.CostTypes).Guid);

            var typeGuid = Guid.NewGuid();
            costTypes.CostTypes.Add(new CostType(typeGuid, "Travel"));
            costTypes.Save();
            var unit = new CostUnit(5, "Five") { Projectnumber = "000005", Guid = Guid.NewGuid() };
            var taskGuid = Guid.NewGuid();
            unit.Tasks.Add(new WorkScheduler.Base.Model.Task(1, "Build") { Guid = taskGuid, ChildGuid = typeGuid });
            costUnits.CostUnits.Add(unit);
            costUnits.Save();
            ((ICostUnitProviderRemainingEffort)provider).SetRemainingEffort(unit.Guid.ToString(), taskGuid.ToString(), 40);
            favourites.Favourites.Add(new Favourite("000005", 1, "Build it"));
            favourites.Save();
            var options = new OptionSettingCollection { new OptionSetting("DataProvider", "LiteDBDataProvider") };
            var conStrings = new ConStringSettingCollection { new ConStringSetting("Db", "srv", "cat", "me", "pw", true, 30) };
            storage.Save(conStrings, options);

            // A second provider on the same folder reads everything back from the saved database.
            var reread = (LiteDBDataProvider)Create("LiteDB", env);
            ((ICostUnitProvider)reread).Load();
            ((ICostTypeProvider)reread).Load();
            ((IFavouriteProvider)reread).Load();
            var task = ((ICostUnitProvider)reread).CostUnits[5].Tasks[1];
            Assert.Equal((typeGuid, 40L), (task.ChildGuid, task.RemainingEffort));
            Assert.Equal("Travel", ((ICostTypeProvider)reread).CostTypes[typeGuid].Description);
            Assert.Equal("Build it", Assert.Single(((IFavouriteProvider)reread).Favourites).Caption);
            var (readConStrings, readOptions) = ((IApplicationConfigurationStorage)reread).Load();
            Assert.Equal(("srv", 30, true), (readConStrings["Db"].Servername, readConStrings["Db"].ConnectionTimeout, readConStrings["Db"].PasswordEncrypted));
            Assert.Equal("LiteDBDataProvider", readOptions["DataProvider"].Value);
            // Opens the database file directly. The stored tasks of unit 5 include one with
            // TaskDataId 0 alongside the added task 1.
            using var raw = new LiteDatabase(env.PathOf("timeitem.wsl"));
            Assert.Contains(raw.GetCollection("costunit").FindById(5)["Tasks"].AsArray, x => x["TaskDataId"] == 0);
        }

        [Fact]
        public void AnOldFileIsUpgradedWithTheConfigurationAndOldYearsAreArchived()
        {
            using var env = new TestEnvironment();
            // Registers a configuration holding ExportType, and a log proxy. The assertions below
            // expect to find ExportType in the provider's own storage after the upgrade.
            var configuration = new ApplicationConfiguration(new XMLApplicationConfigurationStorage(env.Log, env));
            configuration.SetOption("ExportType", "EffortRecorder");
            SimpleIoc.Default.Register<IApplicationConfiguration>(configuration);
            var logs = new BasePluginProxy<ILogProvider>();
            logs.Register(env.Log);
            SimpleIoc.Default.Register<IPluginProxy<ILogProvider>>(logs);

            // One year before the year of the date six months back: if that date falls in year Y,
            // the entry is put in year Y-1.
            var oldYear = DateTime.Now.AddMonths(-6).Year - 1;
            // Writes an old-layout file by hand: one entry in February of that year, a yearmonths
            // record pointing to it, and UserVersion 0.
            using (var db = new LiteDatabase(env.PathOf("timeitem.wsl")))
            {
                var entry = new BsonDocument { ["_id"] = 1, ["From"] = new DateTime(oldYear, 2, 1, 8, 0, 0), ["Till"] = new DateTime(oldYear, 2, 1, 9, 0, 0), ["Type"] = 1, ["CostUnit"] = 0, ["Task"] = 0, ["Guid"] = Guid.NewGuid() };
                db.GetCollection("entries").Insert(entry);
                db.GetCollection("yearmonths").Insert(new BsonDocument { ["_id"] = 1, ["Year"] = oldYear, ["Month"] = 2, ["Entries"] = new BsonArray { new BsonDocument { ["$id"] = 1, ["$ref"] = "entries" } } });
                db.UserVersion = 0;
            }

            var provider = Create("LiteDB", env);
            // Reading the file upgrades it. The month holding the old entry no longer appears and
            // the option is copied over. The entry moves to an archive file named with its year,
            // where its HomeOffice reads false.
            provider.ReadDBFile();

            Assert.Empty(provider.ReadINodes());
            var (_, options) = ((IApplicationConfigurationStorage)provider).Load();
            Assert.Equal("EffortRecorder", options["ExportType"].Value);
            var archive = env.PathOf($"timeitem_{oldYear}.wsl");
            Assert.True(File.Exists(archive));
            Assert.False(Assert.Single(provider.ExportAllElements(Path.ChangeExtension(archive, null))).HomeOffice);
        }
    }
}
