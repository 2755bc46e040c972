/*
 * Tests for recording working time. They cover the tracker that opens and stretches a running
 * item, and how TimeItem rounds, clamps, converts and serializes. They also check the time step
 * read from the stored options at start, the diagnostic and overview view models over an XML
 * store, XML import, and German holiday dates. Most tests first read ProgramFixture.DataFolder
 * only for the work its getter does, before taking services from SimpleIoc.Default. Options
 * changed on the shared ProgramFixture.Configuration are set back so later tests see the usual
 * values.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Loader;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WorkScheduler.Base.Common.Holidays;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Data.DataProvider;
using WorkScheduler.Model;
using WorkScheduler.Util;
using WorkScheduler.ViewModel;

namespace WorkScheduler.Tests.Program
{
    public class TimeRecordingTests
    {
        /// <summary>
        /// Builds an UndefinedTimeItems from the log proxy in SimpleIoc and gathers every item it
        /// creates through OnAddNewItem into the returned list, so a test can count and inspect
        /// them. maxHourForNewDay sets the day switch hour, 4 unless given.
        /// </summary>
        private static (UndefinedTimeItems Tracker, List<TimeItem> Added) CreateTracker(int maxHourForNewDay = 4)
        {
            // The value is thrown away; the getter is run before SimpleIoc is asked for the log
            // proxy.
            _ = ProgramFixture.DataFolder;
            var added = new List<TimeItem>();
            var tracker = new UndefinedTimeItems(SimpleIoc.Default.GetInstance<LogProviderProxy>(), null)
                .OnAddNewItem(added.Add)
                .SetMaxHourForSwitchingNewDay(maxHourForNewDay);
            return (tracker, added);
        }

        [Fact]
        public void TheRunningItemStartsAtTheStartAndIsExtendedUntilALock()
        {
            var (tracker, added) = CreateTracker();
            // With no last item yet, the first SetTill is expected to add exactly one item and
            // mark it as the last one in both the item and the tracker.
            tracker.SetTill();
            var running = Assert.Single(added);
            Assert.True(running.IsLastTimeItem && tracker.IsLastTimeItem(running));

            // Moving the tracker's clock one hour ahead and calling SetTill again stretches the
            // same item rather than adding one; 45 minutes leaves room for rounding to the time
            // step.
            tracker.SetTimeOffset(TimeSpan.FromHours(1));
            tracker.SetTill();
            Assert.Single(added);
            Assert.True(running.Till >= DateTime.Now.AddMinutes(45));

            // Once locked, later SetTill calls must leave Till alone, even with the clock two
            // hours further on.
            tracker.Lock();
            Assert.True(tracker.CurrentlyLocked);
            var lockedTill = running.Till;
            tracker.SetTimeOffset(TimeSpan.FromHours(2));
            tracker.SetTill();
            Assert.Equal(lockedTill, running.Till);

            // The new item takes cost unit 3, task 1 and the caption, and the item running before
            // loses its last-item mark.
            tracker.SetNewLastTimeItem(3, 1, "Meeting");
            var next = added.Last();
            Assert.Equal((3, 1, "Meeting"), (next.CostUnit, next.Task, next.Caption));
            Assert.False(running.IsLastTimeItem);
        }

        [Fact]
        public void AnItemOfAnEarlierDayEndsAtTheDaySwitchHour()
        {
            // 20:00 yesterday; the item ends at 21:00.
            var yesterday = DateTime.Today.AddDays(-1).AddHours(20);
            // With the switch hour at 0, yesterday's item keeps its 21:00 end and a new item is
            // added for today, copying the caption "late".
            var (tracker, added) = CreateTracker(maxHourForNewDay: 0);
            var old = new TimeItem(yesterday, yesterday.AddHours(1), TimeItemTypes.Work) { CostUnit = 0, Caption = "late" };
            tracker.SetLastTimeItem(old);
            tracker.SetTill();
            Assert.Equal(yesterday.AddHours(1), old.Till);
            Assert.Equal(DateTime.Today, added.Last().From.Date);
            Assert.Equal("late", added.Last().Caption);

            // With the switch hour at 24, the test expects yesterday's item itself to be stretched
            // into today instead.
            var (overnight, _) = CreateTracker(maxHourForNewDay: 24);
            var late = new TimeItem(yesterday, yesterday.AddHours(1), TimeItemTypes.Work);
            overnight.SetLastTimeItem(late);
            overnight.SetTill();
            Assert.True(late.Till.Date == DateTime.Today);
        }

        [Fact]
        public void TimeItemsKeepTheStepAndRoundTripThroughEntries()
        {
            _ = ProgramFixture.DataFolder;
            var day = new DateTime(2026, 3, 4);
            // With the 15-minute step, 8:07 rounds down to 8:00 and 12:08 up to 12:15, so the
            // duration is 4 h 15 min, that is 4.25 hours.
            var item = new TimeItem(day.AddHours(8).AddMinutes(7), day.AddHours(12).AddMinutes(8), TimeItemTypes.Work, "Work") { HomeOffice = true };
            Assert.Equal(day.AddHours(8), item.From);
            Assert.Equal(day.AddHours(12).AddMinutes(15), item.Till);
            Assert.Equal(TimeSpan.FromHours(4.25), item.Duration);

            // A Till set before From is expected to be clamped to From.
            item.Till = day.AddHours(7);
            Assert.Equal(item.Till, item.From);

            // ToEntryRef and the constructor from an entry carry index, times, caption, home
            // office flag and Guid; the entry stores the type as its int value.
            var entry = new TimeItem(day.AddHours(9), day.AddHours(10), TimeItemTypes.Work, "Again") { HomeOffice = true, Index = 5 }.ToEntryRef();
            var back = new TimeItem(entry);
            Assert.Equal((5, day.AddHours(9), day.AddHours(10), "Again", true, (int)TimeItemTypes.Work), (back.Index, back.From, back.Till, back.Caption, back.HomeOffice, entry.Type));
            Assert.Equal(entry.Guid, back.Guid);
            // SerializationInfo needs a converter. Filling it with GetObjectData and passing it to
            // the serialization constructor must give back the same From and Till.
            var info = new SerializationInfo(typeof(TimeItem), new FormatterConverter());
            new TimeItem(day.AddHours(9), day.AddHours(11), TimeItemTypes.Holiday) { From = day.AddHours(9), Till = day.AddHours(11) }.GetObjectData(info, default);
            var copy = new TimeItem(info, default);
            Assert.Equal((day.AddHours(9), day.AddHours(11)), (copy.From, copy.Till));

            // Changing a work item to a holiday after creation is expected to reset From to 8:00
            // and make the duration 8 hours, whatever the 13:00 to 14:00 times were.
            var holiday = new TimeItem(day.AddHours(13), day.AddHours(14), TimeItemTypes.Work);
            holiday.Type = TimeItemTypes.Holiday;
            Assert.Equal(day.AddHours(8), holiday.From);
            Assert.Equal(TimeSpan.FromHours(8), holiday.Duration);
        }

        [Fact]
        public void TheStoredTimeStepIsTakenAtStart()
        {
            // GranularityTimeItem is set to 30 on the shared configuration, and the finally block
            // puts back 15, the step the other tests assume.
            var configuration = ProgramFixture.Configuration;
            var name = nameof(Settings.GranularityTimeItem);
            configuration.SetOption(name, "30");
            try
            {
                // The program's assembly loaded anew stands for a restart: its TimeItem reads the stored options once.
                var program = new AssemblyLoadContext("restart", true).LoadFromAssemblyPath(typeof(TimeItem).Assembly.Location);
                // Types from the reloaded assembly differ from the compile-time ones, so the
                // generic parameterless Register<T> is found by reflection and closed over that
                // assembly's WorkingTimeProvider. The static GranularityMin is then read from its
                // TimeItem and must be 30.
                typeof(SimpleIoc).GetMethods().Single(m => m.Name == nameof(SimpleIoc.Register) && m.GetParameters().Length == 0 && m.GetGenericArguments().Length == 1)
                    .MakeGenericMethod(program.GetType(typeof(WorkingTimeProvider).FullName)).Invoke(SimpleIoc.Default, null);
                Assert.Equal(30, program.GetType(typeof(TimeItem).FullName).GetProperty(nameof(TimeItem.GranularityMin)).GetValue(null));
            }
            finally
            {
                configuration.SetOption(name, "15");
            }
        }

        [Fact]
        public void ANewWorkItemCarriesTheProjectNumberOfItsCostUnit()
        {
            _ = ProgramFixture.DataFolder;
            var day = new DateTime(2026, 3, 4);
            // With no cost unit given, the project number is expected to be six zeros.
            Assert.Equal("000000", new TimeItem(day.AddHours(8), day.AddHours(9), TimeItemTypes.Work).ProjectNumber);
        }

        [Fact]
        public void DiagnosticsShowTheStoredTasksAndTimes()
        {
            _ = ProgramFixture.DataFolder;
            // The store file "diag" goes into a temporary folder that is deleted when env is
            // disposed.
            using var env = new TestEnvironment();
            var store = new XMLDataProvider(env.Log, env.PathOf("diag"));
            // The file is read before anything is saved into it.
            store.ReadDBFile();
            var day = new DateTime(2026, 3, 4);
            // A holiday from 8:00 to 12:00 and an hour of work on task 2 on Wednesday 4 March
            // 2026.
            store.SaveElement(2026, 3, -1, day.AddHours(8), day.AddHours(12), (int)TimeItemTypes.Holiday, 0, 0, null, Guid.NewGuid());
            store.SaveElement(2026, 3, -1, day.AddHours(13), day.AddHours(14), (int)TimeItemTypes.Work, 0, 2, "Work", Guid.NewGuid());

            // The stored holiday keeps its 12:00 end as saved, and the work item keeps task 2.
            var items = new DiagDataViewModel(SimpleIoc.Default.GetInstance<IMessenger>(), store).Items;
            Assert.Equal(day.AddHours(12), items.Single(x => x.Type == TimeItemTypes.Holiday).Till);
            Assert.Equal(2, items.Single(x => x.Type == TimeItemTypes.Work).Task);

            // Five days on is Monday 9 March. The test expects the week list to grow from ISO week
            // 10 to weeks 10 and 11, written as year/week.
            store.SaveElement(2026, 3, -1, day.AddDays(5).AddHours(8), day.AddDays(5).AddHours(9), (int)TimeItemTypes.Work, 0, 2, "Monday", Guid.NewGuid());
            Assert.Equal(new[] { "2026/10", "2026/11" }, new DiagWeekOverviewViewModel(SimpleIoc.Default.GetInstance<IMessenger>(), store).YearWeeks.Select(x => x.ToString()));

            // Sunday 1 March, still in the same month. The chart values sum the hours: 4 of
            // holiday plus 1 each of the three work items give 7.
            store.SaveElement(2026, 3, -1, new DateTime(2026, 3, 1, 8, 0, 0), new DateTime(2026, 3, 1, 9, 0, 0), (int)TimeItemTypes.Work, 0, 2, "First", Guid.NewGuid());
            var overview = new ProjectOverviewViewModel(SimpleIoc.Default.GetInstance<IMessenger>(), ProgramFixture.Configuration, SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>(), store, env.PathOf("diag.wsx"), SimpleIoc.Default.GetInstance<WorkingTimeProvider>());
            Assert.Equal(7, overview.Charts.Sum(x => x.Value));
        }

        [Fact]
        public void AnXmlFileOfTimeItemsImports()
        {
            _ = ProgramFixture.DataFolder;
            var day = new DateTime(2026, 3, 4);
            // The serializer writes one item into a string and reads it back, as an imported file
            // would be; times and caption must survive.
            var serializer = new XmlSerializer(typeof(ObservableCollection<TimeItem>));
            var file = new StringWriter();
            serializer.Serialize(file, new ObservableCollection<TimeItem> { new(day.AddHours(8), day.AddHours(10), TimeItemTypes.Work, "Imported") });

            var read = Assert.Single((ObservableCollection<TimeItem>)serializer.Deserialize(new StringReader(file.ToString())));
            Assert.Equal((day.AddHours(8), day.AddHours(10), "Imported"), (read.From, read.Till, read.Caption));
        }

        [Fact]
        public void GermanHolidaysOfAYearFollowEasterAndTheStates()
        {
            // ToDictionary throws on a repeated name, so each local holiday name must occur once
            // in 2024. With Easter on 31 March 2024, Good Friday falls on 29 March, Ascension on 9
            // May and Corpus Christi on 30 May. Repentance Day is the Wednesday before 23
            // November.
            var holidays = GermanLogic.Instance.Get(2024).ToDictionary(x => x.LocalName);
            Assert.Equal(new DateTime(2024, 3, 29), holidays["Karfreitag"].Date);
            Assert.Equal(new DateTime(2024, 5, 9), holidays["Christi Himmelfahrt"].Date);
            Assert.Equal(new DateTime(2024, 5, 30), holidays["Fronleichnam"].Date);
            Assert.Equal(new DateTime(2024, 11, 20), holidays["Buß- und Bettag"].Date);
            // A null county list marks a holiday kept in all states; Corpus Christi lists Bavaria,
            // whose code maps to "Bayern".
            Assert.Null(holidays["Tag der Deutschen Einheit"].Counties);
            Assert.Contains("DE-BY", holidays["Fronleichnam"].Counties);
            Assert.Equal("Bayern", GermanLogic.Instance.GetCounties()["DE-BY"]);
            // In 2017 Reformation Day was kept nationwide, so its county list is expected to be
            // null.
            Assert.Null(GermanLogic.Instance.Get(2017).Single(x => x.LocalName == "Reformationstag").Counties);
        }
    }
}
