/*
 * Checks program start and the configuration. Through ProgramFixture, the first test sees the
 * providers chosen by the options and the value 42 taken over from the old configuration file. It
 * also sees the cost-unit provider switch when its option changes, raising CurrentChanged each
 * time. The second test builds a configuration on XML storage in a temporary folder. It shows how
 * stored values, defaults added before and after Load, change events and saving combine.
 */
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Provider;
using WorkScheduler.Base.Service;
using WorkScheduler.Data.DataProvider;
using WorkScheduler.Util;

namespace WorkScheduler.Tests.Program
{
    public class StartTests
    {
        [Fact]
        public void FactoryOpensTheProvidersTheOptionsNameAndFollowsTheirChange()
        {
            _ = ProgramFixture.DataFolder;
            var ioc = SimpleIoc.Default;
            var configuration = ProgramFixture.Configuration;
            var costUnits = ioc.GetInstance<IPluginProxy<ICostUnitProvider>>();

            Assert.IsType<LiteDBDataProvider>(ioc.GetInstance<IPluginProxy<IDataProvider>>().Current);
            Assert.IsType<LiteDBDataProvider>(costUnits.Current);
            Assert.Contains(costUnits.Current.CostUnits, x => x.Projectnumber == "000000");
            Assert.Equal("15", configuration.GetOptionAsString(nameof(Settings.GranularityTimeItem)));
            // "42" comes from the old .config file that ProgramFixture writes before the program
            // starts.
            Assert.Equal("42", configuration.GetOptionAsString(nameof(Settings.CostUnitGeneral)));
            Assert.Equal("List", configuration.OptionSettings[nameof(Settings.SchedulerWeekday)].Type.TypeName);

            var changes = 0;
            costUnits.CurrentChanged += (s, e) => changes++;
            configuration.SetOption(nameof(Settings.CostUnit), nameof(XMLCostUnitProvider));
            Assert.IsType<XMLCostUnitProvider>(costUnits.Current);
            // The XML provider starts out with exactly one cost unit.
            Assert.Single(costUnits.Current.CostUnits);
            configuration.SetOption(nameof(Settings.CostUnit), nameof(LiteDBDataProvider));
            Assert.IsType<LiteDBDataProvider>(costUnits.Current);
            // Two switches raise one CurrentChanged each.
            Assert.Equal(2, changes);
        }

        [Fact]
        public void ConfigurationMergesDefaultsWithStoredValuesSavesAndReportsChanges()
        {
            using var env = new TestEnvironment();
            var storage = new XMLApplicationConfigurationStorage(env.Log, env);
            storage.Save(new ConStringSettingCollection(), new OptionSettingCollection { new OptionSetting("Stored", "1"), new OptionSetting("Plugin.Option", "stored") });
            var configuration = new ApplicationConfiguration(storage);
            // Before Load, the working week starts on Monday.
            Assert.Equal(DayOfWeek.Monday, new WorkingTimeProvider(configuration).StartWorkWeek);
            // A default added before Load lends its description to the stored value, while the
            // stored value 1 is kept.
            configuration.DefaultOptionSettings.Add(new OptionSetting("Stored", "0") { Description = "from the default" });
            configuration.Load();
            // Defaults added after Load still merge: Plugin.Option keeps its stored value but
            // takes the default's Boolean type, and Plugin.New, which was never stored, takes its
            // default.
            configuration.DefaultOptionSettings.Add(new OptionSetting("Plugin.Option", "default", OptionSettingType.Boolean()));
            configuration.DefaultOptionSettings.Add(new OptionSetting("Plugin.New", "fresh"));

            Assert.Equal(1, configuration.GetOptionAsInt("Stored"));
            Assert.Equal("from the default", configuration.OptionSettings["Stored"].Description);
            Assert.Equal("stored", configuration.GetOptionAsString("Plugin.Option"));
            Assert.Equal("Boolean", configuration.OptionSettings["Plugin.Option"].Type.TypeName);
            Assert.Equal("fresh", configuration.GetOptionAsString("Plugin.New"));
            // An unknown name returns false instead of throwing.
            Assert.False(configuration.GetOptionAsString("Unknown", out _));

            var events = new List<SettingEventArgs>();
            configuration.SettingChanged += (s, e) => events.Add(e);
            configuration.SetOption("Stored", 2);
            // Setting "2" after 2 raises no second event, because the value is unchanged; a
            // connection-string event is named "ConnectionString_" followed by the name.
            configuration.SetOption("Stored", "2");
            configuration.SetConnectionString("Db", "Data Source=srv;User ID=me;Password=pw");
            Assert.Equal(new[] { "Stored", "ConnectionString_Db" }, events.Select(e => e.SettingName));
            configuration.Save();

            var reread = new ApplicationConfiguration(storage);
            reread.Load();
            Assert.Equal("2", reread.GetOptionAsString("Stored"));
            // The stored connection string gives no provider, and after rereading its ProviderName
            // is System.Data.SqlClient.
            Assert.Equal(("srv", "System.Data.SqlClient"), (reread.ConnectionStrings["Db"].Servername, reread.ConnectionStrings["Db"].ProviderName));
        }
    }
}
