/*
 * Checks the XML providers for cost units, favourites and application configuration against files
 * in a TestEnvironment folder. Saving and reloading must give back the same data. Files in an
 * older layout are read, their project numbers are padded to six digits, and the file is rewritten
 * with a higher version attribute.
 */
using System.IO;
using System.Xml.Linq;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Provider;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Tests.Base
{
    public class XmlProviderTests
    {
        [Fact]
        public void CostUnitsAreSavedLoadedAndUpgradedFromVersionOne()
        {
            using var env = new TestEnvironment();
            ICostUnitProvider provider = new XMLCostUnitProvider(new LogProviderProxy(env.Log), env);
            // With no file present, Load yields a single cost unit numbered 000000.
            provider.Load();
            Assert.Equal("000000", Assert.Single(provider.CostUnits).Projectnumber);

            var unit = new CostUnit(7, "Project") { Projectnumber = "000123" };
            unit.Tasks.Add(new WorkScheduler.Base.Model.Task(3, "Design") { Inactive = true });
            provider.CostUnits.Add(unit);
            provider.Save();

            // A second provider reading the saved file gets the number and the inactive flag back.
            // It also finds task 0 added to the unit and reports the unit as unchanged.
            ICostUnitProvider reread = new XMLCostUnitProvider(new LogProviderProxy(env.Log), env);
            reread.Load();
            var loaded = reread.CostUnits[7];
            Assert.Equal("000123", loaded.Projectnumber);
            Assert.True(loaded.Tasks[3].Inactive);
            Assert.True(loaded.Tasks.Contains(0));
            Assert.False(loaded.IsChanged);

            // A file without a version attribute: number 42 becomes 000042 and the description
            // gains the prefix "000042 / ". The unit numbered x is left out, and Load rewrites the
            // file with version 2.
            File.WriteAllText(env.PathOf("costunits.xml"), "<CostUnits><CostUnit number=\"42\" description=\"Old project\"><task number=\"1\" description=\"T\" /></CostUnit><CostUnit number=\"x\" /></CostUnits>");
            reread.Load();
            var upgraded = Assert.Single(reread.CostUnits);
            Assert.Equal("000042", upgraded.Projectnumber);
            Assert.Equal("000042 / Old project", upgraded.Description);
            Assert.Equal("2", XDocument.Load(env.PathOf("costunits.xml")).Root.Attribute("version").Value);
        }

        [Fact]
        public void FavouritesAreSavedAndOldProjectNumbersPadded()
        {
            using var env = new TestEnvironment();
            // costUnitNo 42 is padded to 000042, and the favourite without a costUnitNo is not
            // loaded.
            File.WriteAllText(env.PathOf("favourites.xml"), "<Favourites><Favourite costUnitNo=\"42\" taskNo=\"2\" caption=\"Daily\" /><Favourite taskNo=\"1\" /></Favourites>");
            IFavouriteProvider provider = new XMLFavouriteProivder(new LogProviderProxy(env.Log), env);
            provider.Load();
            var favourite = Assert.Single(provider.Favourites);
            Assert.Equal(("000042", 2, "Daily"), (favourite.CostUnit, favourite.Task, favourite.Caption));

            provider.Favourites.Add(new Favourite("000007", 1, null));
            // Save followed by Load keeps the favourites in the order they were added.
            provider.Save();
            provider.Load();
            Assert.Equal(new[] { "000042", "000007" }, provider.Favourites.Select(x => x.CostUnit));
        }

        [Fact]
        public void ApplicationConfigurationStorageReadsOldConnectionStringsAndWritesTheCurrentFormat()
        {
            using var env = new TestEnvironment();
            // A version 1 file stores the connection as a single connectionString attribute. Load
            // splits it into server, catalog, user and password, pads the option value 42 to
            // 000042, and rewrites the file as version 3 with a separate servername attribute.
            File.WriteAllText(env.PathOf("applicationconfiguration.xml"),
                "<ApplicationConfigurations version=\"1\"><ConnectionStrings><ConnectionString name=\"Db\" connectionString=\"Data Source=srv;Initial Catalog=cat;User ID=me;Password=pw\" passwordEncrypted=\"true\" /></ConnectionStrings>" +
                "<Configurations><Configuration name=\"CostUnitGeneral\" value=\"42\" /><Configuration value=\"lost\" /></Configurations></ApplicationConfigurations>");
            IApplicationConfigurationStorage storage = new XMLApplicationConfigurationStorage(env.Log, env);

            var (conStrings, options) = storage.Load();

            var db = conStrings["Db"];
            Assert.Equal(("srv", "cat", "me", "pw", true), (db.Servername, db.Catalogname, db.Username, db.Password, db.PasswordEncrypted));
            Assert.Equal("000042", options["CostUnitGeneral"].Value);
            var root = XDocument.Load(env.PathOf("applicationconfiguration.xml")).Root;
            Assert.Equal("3", root.Attribute("version").Value);
            Assert.Equal("srv", root.Element("ConnectionStrings").Element("ConnectionString").Attribute("servername").Value);

            // Loading the rewritten file again gives the same catalog.
            var (reread, _) = storage.Load();
            Assert.Equal("cat", reread["Db"].Catalogname);
        }
    }
}
