/*
 * Exercises the EffortRecorder online and overview plug-ins against a service process started on a
 * local port for each test. The first test connects the online provider, reads projects, tasks,
 * cost types and extra information, and exports one day twice with a later end. It then reads the
 * day back through the overview provider, sees an unknown cost unit refused, and sees a change
 * refused once the day is finalized. The second test exports a week through the overview provider
 * and checks the per-day comparison and its commands. Each test touches ProgramFixture.DataFolder
 * first and points the connection string at the service's port before connecting.
 */
using Newtonsoft.Json.Linq;
using WorkScheduler.Base.Interface;
using WorkScheduler.EffortRecorder.Common;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.EffortRecorder.Export;
using WorkScheduler.EffortRecorder.Model;
using WorkScheduler.Model;
using WorkScheduler.Tests.Program;

namespace WorkScheduler.Tests.EffortRecorder
{
    public class EffortRecorderTests
    {
        /// <summary>
        /// Looks up the one registered plug-in of type T with this name; Single throws if no
        /// plug-in or more than one carries the name.
        /// </summary>
        private static T Provider<T>(string name) where T : class, IPlugin
            => SimpleIoc.Default.GetInstance<IPluginProxy<T>>().Elements.Single(x => x.PluginName == name);

        [Fact]
        public void ADayIsExportedUpdatedReadBackAndClosedAtTheService()
        {
            // Reading the property starts the program's services once, so SimpleIoc and the
            // configuration exist before any lookup.
            _ = ProgramFixture.DataFolder;
            using var service = new ServiceProcess();
            // The connection string has to be set before Connect, because the service's port
            // changes with every run.
            ProgramFixture.Configuration.SetConnectionString("EffortRecorderOnline", service.ConnectionString);
            var online = Provider<IExportSynchronizationProvider>("EffortRecorderOnline");
            Assert.Equal("False", ProgramFixture.Configuration.GetOptionAsString(EffortRecorderOnline.SettingIgnoreCertificateError));
            Assert.True(online.Connect());

            var project = online.ReadProjectNumbers(DateTime.Today).First();
            Assert.Equal("000123", project.Projectnumber);
            var costUnits = SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>().Current.CostUnits;
            var unit = new CostUnit(123, project.Description) { Projectnumber = project.Projectnumber, Guid = project.Guid };
            // Replaces any unit under key 123 with one carrying the server project's number and
            // Guid.
            costUnits.Remove(123);
            costUnits.Add(unit);
            var tasks = online.ReadTasksForCostUnit(123).ToList();
            Assert.Equal(new[] { "0010 - Development", "0020 - Review" }, tasks.Select(x => x.Description));
            // Local task 1 takes the Guid and ChildGuid of the first server task; the work item
            // below refers to it through CostUnit 123 and Task 1.
            unit.Tasks.Add(new WorkScheduler.Base.Model.Task(1, tasks[0].Description) { Guid = tasks[0].Guid, ChildGuid = tasks[0].ChildGuid });
            Assert.Equal(new[] { "<none>", "Standard" }, online.ReadCostTypes().Select(x => x.Description));
            // Names are separated by '|'; as the expected strings show, a semicolon inside a name
            // such as "Holiday; d." stays part of that name.
            ProgramFixture.Configuration.SetOption(EffortRecorderOnline.SettingExtraInformationNames, "Flextime|Holiday; d.|Overtime");
            Assert.Equal(new[] { "Flextime: 12:30", "Holiday; d.: 17", "Overtime: 3.5" }, ((IExportSynchronizationProviderExtraInformation)online).ReadInformation());

            var day = new DateTime(2026, 3, 4);
            var times = new EffortRecorderWorkingTime(day, TimeSpan.FromHours(8), TimeSpan.FromHours(16.5), null);
            // The part of datEnterTime from index 6 up to two characters before the end must be
            // the enter time in Unix milliseconds at offset +01:00, followed by "+0100".
            Assert.Equal(DateTimeOffset.Parse(times.strEnterTime + "+01:00").ToUnixTimeMilliseconds() + "+0100", times.datEnterTime[6..^2]);
            var value = JObject.Parse("{\"a\":\"Flextime: 12:30\"}");
            // The step "<:" yields the text before the colon; "<|" finds no '|' in the value and
            // yields the whole text.
            Assert.Equal(("Flextime", "Flextime: 12:30"), (value.GetJObjectValue(new[] { "a", "<:" }), value.GetJObjectValue(new[] { "a", "<|" })));
            var work = new TimeItem(day.AddHours(8), day.AddHours(12), TimeItemTypes.Work, "coding") { CostUnit = 123, Task = 1 };
            online.ExportDate(4, 3, 2026, new List<TimeItem> { work });
            // Exporting the same day again with Till moved from 12:00 to 13:00 updates the
            // booking; the read-back below sees 13:00.
            work.Till = day.AddHours(13);
            online.ExportDate(4, 3, 2026, new List<TimeItem> { work });

            IExportDownloadProvider overview = Provider<IExportProvider>("EffortRecorderOverview") as IExportDownloadProvider;
            ((IExportProvider)overview).Connect();
            var exported = overview.GetExportedItems(day).ToList();
            Assert.Equal((day.AddHours(8), day.AddHours(13), 1), (exported.First().From.DateTime, exported.Last().Till.DateTime, exported.Last().Type));
            // 300 matches the five hours from 8:00 to 13:00 counted in minutes.
            Assert.Equal(6000 - 300, unit.Tasks[1].RemainingEffort);

            var unknown = new TimeItem(day.AddHours(14), day.AddHours(15), TimeItemTypes.Work) { CostUnit = 999, Task = 1 };
            // Cost unit 999 has no local unit, so the whole export throws even though the first
            // item is valid.
            Assert.ThrowsAny<Exception>(() => online.ExportDate(4, 3, 2026, new List<TimeItem> { work, unknown }));

            ((EffortRecorderOnline)online).FinializeData(day);
            work.Till = day.AddHours(16);
            // Once FinializeData has closed the day, a new end of 16:00 for the same day is
            // refused.
            Assert.ThrowsAny<Exception>(() => online.ExportDate(4, 3, 2026, new List<TimeItem> { work }));
            online.Disconnect();
        }

        [Fact]
        public void TheOverviewComparesLocalAndServerDays()
        {
            _ = ProgramFixture.DataFolder;
            using var service = new ServiceProcess();
            ProgramFixture.Configuration.SetConnectionString("EffortRecorderOnline", service.ConnectionString);
            var overview = (EffortRecorderOverview)Provider<IExportProvider>("EffortRecorderOverview");
            Assert.True(overview.Connect());
            var monday = new DateTime(2026, 3, 2);
            // Only Monday has local work (two hours), so the comparison's first day differs by two
            // hours and the second day matches.
            overview.ExportWeek(monday, new List<TimeItem> { new(monday.AddHours(8), monday.AddHours(10), TimeItemTypes.Work, "local") });

            Assert.Equal(7, overview.CompareDays.Count);
            var first = overview.CompareDays[0];
            Assert.True(first.IsNotCorrect);
            Assert.Equal(TimeSpan.FromHours(2), first.WorkingTimes.Single().Difference);
            Assert.False(overview.CompareDays[1].IsNotCorrect);
            // With a day that differs, uploading one day, uploading all days and closing the week
            // are all enabled.
            Assert.True(overview.UploadDayCommand.CanExecute(first) && overview.UploadAllDayCommand.CanExecute(null) && overview.CloseWeekCommand.CanExecute(null));
        }
    }
}
