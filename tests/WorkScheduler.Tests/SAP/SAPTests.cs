/*
 * Tests for the SAP side. The separate command program answers JSON requests over a named pipe,
 * and the SAPGUI client writes a week of project lines, reads them back and starts its helper
 * again after it dies. The SAP export turns a week of time items into time-sheet and working-time
 * lines, and the project number catalogue gives cost types, projects and tasks. The tests share
 * SimpleIoc.Default and ProgramFixture.Configuration and change cost units and options in place.
 * Some of those options are set back afterwards.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using WorkScheduler.Base.Common.InterprocessCommunication;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Model;
using WorkScheduler.SAP.Common;
using WorkScheduler.SAP.Export;
using WorkScheduler.SAP.Model;
using WorkScheduler.Tests.Program;

namespace WorkScheduler.Tests.SAP
{
    public class SAPTests
    {
        /// <summary>
        /// Monday 2 March 2026, the first day of ISO week 10.
        /// </summary>
        private static readonly DateTime monday_ = new(2026, 3, 2);

        /// <summary>
        /// Picks the plugin of the given name from the proxy's elements; Single throws if none or
        /// more than one match.
        /// </summary>
        private static T Provider<T>(string name) where T : class, IPlugin
            => SimpleIoc.Default.GetInstance<IPluginProxy<T>>().Elements.Single(x => x.PluginName == name);

        [Fact]
        public void TheCommandProgramRepliesWithErrorsOverItsPipe()
        {
            using var env = new TestEnvironment();
            // A fresh GUID as pipe name keeps parallel or repeated runs apart.
            var pipeName = Guid.NewGuid().ToString();
            // The helper lies in the sap.cmd subfolder of the test output and carries the .exe
            // suffix only on Windows.
            var cmd = Path.Combine(AppContext.BaseDirectory, "sap.cmd", "WorkScheduler.SAP.cmd" + (OperatingSystem.IsWindows() ? ".exe" : ""));
            // Standard input is redirected so the test can send "exit"; output is redirected and
            // read asynchronously so the child never blocks on a full output buffer.
            using var process = Process.Start(new ProcessStartInfo(cmd, $"/pipename={pipeName} /logfolder={env.DataLocation}") { RedirectStandardInput = true, RedirectStandardOutput = true });
            process.BeginOutputReadLine();
            try
            {
                using var pipe = new NamedPipeClient(pipeName, 10000);
                // Before a connect request, command 2 fails with Result 1 and an error entry.
                // After connecting with an empty connection string it gets past that, and fails
                // instead on the empty personnel number, hence the two spaces. An unknown command
                // number and a command given as text also come back as failures.
                Assert.Equal("""{"Result":1,"Data":[{"$type":"error","ErrorMessage":"Not connected to SAP GUI"}]}""", pipe.SendRequest("""{"Cmd":2,"InputDate":"2026-03-04T00:00:00","Data":[]}"""));
                Assert.Equal("""{"Result":0,"Data":[]}""", pipe.SendRequest("""{"Cmd":1,"Data":[{"$type":"connect","ConnectionString":""}]}"""));
                Assert.Contains("Personnel number  does not exist", pipe.SendRequest("""{"Cmd":2,"InputDate":"2026-03-04T00:00:00","Data":[]}"""));
                Assert.Contains("not valid", pipe.SendRequest("""{"Cmd":9,"Data":[]}"""));
                Assert.Contains("\"Result\":1", pipe.SendRequest("""{"Cmd":"read"}"""));
            }
            finally
            {
                // Sent in finally so the helper is told to stop even when an assertion fails; it
                // must then exit within 10 seconds with code 0.
                process.StandardInput.WriteLine("exit");
                Assert.True(process.WaitForExit(10000));
            }
            Assert.Equal(0, process.ExitCode);
        }

        [Fact]
        public void TheWeekIsWrittenIntoSAPAndReadBackAndAHelperThatFailsIsStartedAgain()
        {
            var config = ProgramFixture.Configuration;
            // The executed location points into the test output folder instead of the default path
            // inside the temporary folder.
            using var env = new TestEnvironment { ExecutedLocation = new FileInfo(Path.Combine(AppContext.BaseDirectory, "WorkScheduler.dll")) };
            config.SetOption(SAPGUI.SettingSAPPersonalNumber, "4711");
            config.SetOption(SAPGUI.SettingSaveAfterWrite, false.ToString());
            config.SetOption(SAPGUI.SettingTrimComment, true.ToString());
            using var sapGui = new SAPGUI(config, env, env.Log);
            Assert.True(sapGui.Connect());

            // One normal and one overtime line for network N1 and activity 0010; the normal line
            // spreads 10.5 hours over Monday and Tuesday.
            var lines = new[]
            {
                new ProjectLine { Network = "N1", Activity = "0010", AttendanceAbsence = "0800", Total = 10.5, Monday = 8, Tuesday = 2.5 },
                new ProjectLine(ProjectLineTypes.Overtime) { Network = "N1", Activity = "0010", AttendanceAbsence = "0800", Total = 2, Monday = 2 },
            };
            // The date given is the Saturday of that week. With saving after write switched off,
            // reading the week back finds nothing.
            sapGui.Write(monday_.AddDays(5), lines);
            Assert.Empty(sapGui.Read(monday_));

            // With saving on, reading with the Wednesday date returns both lines of the week, so
            // any day selects its week. The overtime line has no Tuesday value, and the following
            // Monday's week is empty.
            config.SetOption(SAPGUI.SettingSaveAfterWrite, true.ToString());
            sapGui.Write(monday_.AddDays(5), lines);
            var read = sapGui.Read(monday_.AddDays(2));
            Assert.Equal(new[] { (ProjectLineTypes.Normal, 10.5, (double?)2.5), (ProjectLineTypes.Overtime, 2, null) }, read.Select(x => (x.Type, x.Total, x.Tuesday)));
            Assert.Empty(sapGui.Read(monday_.AddDays(7)));

            // Writing only the changed normal line updates its Monday to 7, while the overtime
            // line written before keeps its 2.
            lines[0].Monday = 7;
            sapGui.Write(monday_, lines.Take(1));
            Assert.Equal(new double?[] { 7, 2 }, sapGui.Read(monday_).Select(x => x.Monday));

            // Ended by its process id, the helper is started again and configured over the new pipe, and what it writes reaches the log.
            ((Process)typeof(SAPGUI).GetField("sapCmd_", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sapGui)).Kill();
            // Splitting the log on the configure marker gives one part more than there are
            // matches. Three parts mean two configure requests: one at the first start and one
            // after the restart. The log is polled for up to 10 seconds.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                // FileShare.ReadWrite lets the file be opened while the logger still holds it for
                // writing.
                using var log = new StreamReader(new FileStream(env.PathOf("test.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                return log.ReadToEnd().Split("\"$type\":\"configure\"").Length == 3;
            }, 10000));
        }

        [Fact]
        public void ExportWeekBuildsTheTimeSheetLines()
        {
            _ = ProgramFixture.DataFolder;
            // The current cost unit and cost type collections are changed in place, and the export
            // looks them up there.
            var costUnits = SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>().Current.CostUnits;
            var costTypes = SimpleIoc.Default.GetInstance<IPluginProxy<ICostTypeProvider>>().Current.CostTypes;
            // Tasks point to a cost type through ChildGuid. The number in front of the cost type's
            // name is expected as attendance type, and the number in front of the task's name as
            // activity.
            var labour = new CostType(Guid.NewGuid(), "0800 / Labour hours");
            var vacation = new CostType(Guid.NewGuid(), "0100 / Vacation");
            costTypes.Add(labour);
            costTypes.Add(vacation);
            var project = new CostUnit(501, "Project", "DPI0001");
            project.Tasks.Add(new WorkScheduler.Base.Model.Task(1, "0010 - Team leading") { ChildGuid = labour.Guid });
            var other = new CostUnit(504, "Other", "DPI0002");
            other.Tasks.Add(new WorkScheduler.Base.Model.Task(1, "0020 - Design") { ChildGuid = labour.Guid });
            var absence = new CostUnit(502, "Vacation", "AA0100");
            absence.Tasks.Add(new WorkScheduler.Base.Model.Task(1, "0100 - Vacation") { ChildGuid = vacation.Guid });
            // Existing cost units with these numbers are removed first so each number is present
            // once.
            costUnits.Remove(501);
            costUnits.Remove(502);
            costUnits.Remove(504);
            costUnits.Add(other);
            costUnits.Add(project);
            costUnits.Add(absence);

            // The holiday cost unit option is AA0100 only while the holiday item is built, so the
            // item takes that cost unit at construction; the earlier value is put back right
            // after.
            var holidayCostUnit = ProgramFixture.Configuration.GetOptionAsString(Settings.CostUnitHoliday);
            ProgramFixture.Configuration.SetOption(Settings.CostUnitHoliday, "AA0100");
            var away = new TimeItem(monday_.AddHours(8), monday_.AddHours(16), TimeItemTypes.Holiday, "away");
            ProgramFixture.Configuration.SetOption(Settings.CostUnitHoliday, holidayCostUnit);

            var export = (SAPExport)Provider<IExportProvider>("SAPExport");
            Assert.True(export.Connect());
            // An 8-hour day from Monday to Friday and none at the weekend is the norm that
            // overtime is measured against.
            export.SetWorkingTimes(new Dictionary<DayOfWeek, double> { { DayOfWeek.Monday, 8 }, { DayOfWeek.Tuesday, 8 }, { DayOfWeek.Wednesday, 8 }, { DayOfWeek.Thursday, 8 }, { DayOfWeek.Friday, 8 }, { DayOfWeek.Saturday, 0 }, { DayOfWeek.Sunday, 0 } });
            var tuesday = monday_.AddDays(1);
            var wednesday = monday_.AddDays(2);
            // Monday is 8 hours of holiday. Tuesday has 4 + 6.5 = 10.5 hours on 501, and Wednesday
            // 4 + 6 = 10 hours on 504.
            export.ExportWeek(monday_, new List<TimeItem>
            {
                away,
                new(tuesday.AddHours(8), tuesday.AddHours(12), TimeItemTypes.Work, "a") { CostUnit = 501, Task = 1 },
                new(tuesday.AddHours(12.5), tuesday.AddHours(19), TimeItemTypes.Work, "b") { CostUnit = 501, Task = 1 },
                new(wednesday.AddHours(8), wednesday.AddHours(12), TimeItemTypes.Work, "c") { CostUnit = 504, Task = 1 },
                new(wednesday.AddHours(12.5), wednesday.AddHours(18.5), TimeItemTypes.Work, "c") { CostUnit = 504, Task = 1 },
            });

            // The caption names ISO week 10 of 2026.
            Assert.Equal("#10 2026", export.Caption);
            // The total line sums 8 + 10.5 + 10 = 28.5. Each work day splits against the 8-hour
            // norm: Tuesday into 8 normal and 2.5 overtime, Wednesday into 8 and 2. The holiday
            // line has no network or activity, only attendance 0100 from the vacation cost type.
            Assert.Equal(new[]
            {
                (ProjectLineTypes.Total, "", "", "", 28.5, (double?)8, (double?)10.5, (double?)10),
                (ProjectLineTypes.Normal, "", "", "0100", 8, 8, null, null),
                (ProjectLineTypes.Normal, "DPI0001", "0010", "0800", 8, null, 8, null),
                (ProjectLineTypes.Normal, "DPI0002", "0020", "0800", 8, null, null, 8),
                (ProjectLineTypes.Overtime, "DPI0001", "0010", "0800", 2.5, null, 2.5, null),
                (ProjectLineTypes.Overtime, "DPI0002", "0020", "0800", 2, null, null, 2),
            }, export.ProjectLines.Select(x => (x.Type, x.Network, x.Activity, x.AttendanceAbsence, x.Total, x.Monday, x.Tuesday, x.Wednesday)));
            // Only the four work items become working-time lines, holding their times of day; the
            // holiday gives none.
            Assert.Equal(new[] { (new TimeSpan(8, 0, 0), new TimeSpan(12, 0, 0)), (new TimeSpan(12, 30, 0), new TimeSpan(19, 0, 0)), (new TimeSpan(8, 0, 0), new TimeSpan(12, 0, 0)), (new TimeSpan(12, 30, 0), new TimeSpan(18, 30, 0)) }, export.WorkingTimeLines.Select(x => (x.From.Value, x.Till.Value)));
            // Tuesday's surplus of 10.5 − 8 = 2.5 hours is expected on the second line, the one
            // that ends Tuesday.
            Assert.Equal(TimeSpan.FromHours(2.5), export.WorkingTimeLines[1].Saldo);
            // The test expects "<|" to return the whole text here and ">:" the part after the
            // colon without its leading space.
            Assert.Equal(("Flextime: 12:30", "12:30"), ("Flextime: 12:30".GetValue("<|"), "Flextime: 12:30".GetValue(">:")));
            // The configured number format must be one of the keys the plugin knows.
            Assert.Contains(ProgramFixture.Configuration.GetOptionAsString(SAPGUI.SettingNumberFormat), WorkScheduler.SAP.BasePlugin.numberFormats.Keys);
            // The holiday's caption becomes the Monday comment; Tuesday's two captions are joined
            // with a comma.
            Assert.Equal(("away", "a,b"), (export.ProjectLines[1].MondayComment, export.ProjectLines[2].TuesdayComment));
        }

        [Fact]
        public void TheProjectNumberCatalogueGivesCostTypesProjectsAndTasks()
        {
            _ = ProgramFixture.DataFolder;
            var catalogue = Provider<IExportProjectProvider>("SAPProjectNumber");
            Assert.Contains("0100 / Vacation", catalogue.ReadCostTypes().Select(x => x.Description));
            var projects = catalogue.ReadProjectNumbers().ToList();
            // Attendance entries are expected with the "AA" prefix, such as AA0110 for sick leave,
            // while AA0800 must not be listed.
            Assert.Contains(projects, x => x.Projectnumber == "AA0110" && x.Description == "AA0110 / Sick");
            Assert.DoesNotContain(projects, x => x.Projectnumber == "AA0800");

            var costUnits = SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>().Current.CostUnits;
            // Cost unit 503 is rebuilt from the catalogue entry with the same Guid, and its tasks
            // are then read by cost unit number. A number with no cost unit gives null rather than
            // an empty list.
            var sla = projects.Single(x => x.Projectnumber == "DPF____2514");
            costUnits.Remove(503);
            costUnits.Add(new CostUnit(503, sla.Description, sla.Projectnumber) { Guid = sla.Guid });
            Assert.Equal(new[] { "0010 - Support general", "0020 - Support tickets" }, catalogue.ReadTasksForCostUnit(503).Select(x => x.Description));
            Assert.Null(catalogue.ReadTasksForCostUnit(99999));
            var engineering = projects.Single(x => x.Projectnumber == "DPY____111");
            costUnits.Remove(505);
            costUnits.Add(new CostUnit(505, engineering.Description, engineering.Projectnumber) { Guid = engineering.Guid });
            Assert.Contains("1190 - Engineering rework", catalogue.ReadTasksForCostUnit(505).Select(x => x.Description));

            // With the prefix option set to "XY" the sick-leave entry becomes XY0110; finally sets
            // "AA" back for later tests.
            ProgramFixture.Configuration.SetOption(SAPProjectNumber.SettingAttendanceAbsencePostfix, "XY");
            try
            {
                Assert.Contains(catalogue.ReadProjectNumbers(), x => x.Projectnumber == "XY0110");
            }
            finally
            {
                ProgramFixture.Configuration.SetOption(SAPProjectNumber.SettingAttendanceAbsencePostfix, "AA");
            }
        }
    }
}
