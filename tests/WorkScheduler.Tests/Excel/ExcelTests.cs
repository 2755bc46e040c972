/*
 * Tests the Excel plug-ins on real .xlsx files in a temporary folder. ExcelOpenXML writes a month
 * sheet of times, hours per cost unit and absence codes, and keeps columns and XML order when it
 * exports into a workbook saved in between. ExcelTimesheetReport fills week sheets copied from a
 * template and refuses more blocks than a day has rows. Each test sets the workbook by reflection
 * on the private field that Connect fills, runs the export, and calls Disconnect to write the
 * file. The cells are then read back with the OpenXML SDK.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Spreadsheet;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;
using WorkScheduler.Excel.Common;
using WorkScheduler.Excel.Export;
using WorkScheduler.Model;
using WorkScheduler.Tests.Program;

namespace WorkScheduler.Tests.Excel
{
    public class ExcelTests
    {
        private static T Provider<T>(string name) where T : class, IPlugin
            => SimpleIoc.Default.GetInstance<IPluginProxy<T>>().Elements.Single(x => x.PluginName == name);

        /// <summary>
        /// Returns the stored text of the cell at an A1 reference on the named sheet, or null when
        /// the cell or its value is absent; a shared-string cell gives its index, not its text.
        /// </summary>
        private static string Cell(string file, string sheet, string reference)
        {
            using var doc = SpreadsheetDocument.Open(file, false);
            // Single throws when no sheet has this name.
            var id = doc.WorkbookPart.Workbook.Descendants<Sheet>().Single(x => x.Name == sheet).Id.Value;
            var part = (WorksheetPart)doc.WorkbookPart.GetPartById(id);
            return part.Worksheet.Descendants<Cell>().FirstOrDefault(x => x.CellReference == reference)?.CellValue?.Text;
        }

        private static void AddCostUnit(int key, string projectnumber)
        {
            var costUnits = SimpleIoc.Default.GetInstance<IPluginProxy<ICostUnitProvider>>().Current.CostUnits;
            if (!costUnits.Contains(key))
                costUnits.Add(new CostUnit(key, projectnumber + " / Excel") { Projectnumber = projectnumber });
        }

        /// <summary>
        /// What a spreadsheet program does when it saves the file: text cells become entries of the shared-string table.
        /// </summary>
        private static void ShareStrings(string file)
        {
            using var doc = SpreadsheetDocument.Open(file, true);
            var table = doc.WorkbookPart.AddNewPart<SharedStringTablePart>().SharedStringTable = new SharedStringTable();
            // Only cells typed as inline strings are moved; numbers and other types stay as they
            // are.
            foreach (var cell in doc.WorkbookPart.WorksheetParts.SelectMany(x => x.Worksheet.Descendants<Cell>()).Where(x => x.DataType?.Value == CellValues.String))
            {
                table.AppendChild(new SharedStringItem(new Text(cell.CellValue.Text)));
                // Each cell gets the index of the item just appended: the first text cell 0, the
                // second 1, and so on.
                cell.CellValue = new CellValue(table.Count() - 1);
                cell.DataType = CellValues.SharedString;
            }
        }

        /// <summary>
        /// What Connect does after its file dialog.
        /// </summary>
        private static void Open(object export, string file, string workbookField)
        {
            // The field is searched on the concrete type first and then on AExport, because
            // GetField with NonPublic does not return private fields declared in a base class.
            var field = export.GetType().GetField(workbookField, BindingFlags.Instance | BindingFlags.NonPublic)
                ?? typeof(AExport).GetField(workbookField, BindingFlags.Instance | BindingFlags.NonPublic);
            // For "_filePath" the path itself is stored; any other field gets an OpenXmlWorkbook
            // opened on the file.
            field.SetValue(export, workbookField == "_filePath" ? file : new OpenXmlWorkbook(file));
        }

        [Fact]
        public void AMonthGivesTimesBreaksHoursAndAbsenceCodes()
        {
            _ = ProgramFixture.DataFolder;
            AddCostUnit(77, "000077");
            using var env = new TestEnvironment();
            var file = env.PathOf("month.xlsx");
            var excel = (ExcelOpenXML)Provider<IExportProvider>("ExcelOpenXML");
            // A file that holds plain text instead of a workbook makes OnConnectionStringChanged
            // return false.
            File.WriteAllText(env.PathOf("text.xlsx"), "no workbook");
            Open(excel, env.PathOf("text.xlsx"), "_filePath");
            Assert.False(excel.OnConnectionStringChanged());
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // A path where no file exists yet is accepted, and the export creates the workbook
            // there.
            Open(excel, file, "_filePath");
            Assert.True(excel.OnConnectionStringChanged());

            var day = new DateTime(2026, 3, 4);
            // The item is built as Work and then switched to Holiday, so only the type differs
            // from a work item.
            var holiday = new TimeItem(day.AddDays(1).AddHours(8), day.AddDays(1).AddHours(9), TimeItemTypes.Work) { Type = TimeItemTypes.Holiday };
            var ill = new TimeItem(day.AddDays(2).AddHours(8), day.AddDays(2).AddHours(9), TimeItemTypes.Work) { Type = TimeItemTypes.Ill };
            excel.ExportMonth(3, 2026, new List<TimeItem>
            {
                new(day.AddHours(8), day.AddHours(12), TimeItemTypes.Work) { CostUnit = 77 },
                new(day.AddHours(12), day.AddHours(12.5), TimeItemTypes.Break),
                new(day.AddHours(12.5), day.AddHours(17), TimeItemTypes.Work) { CostUnit = 77 },
                holiday, ill,
            });
            excel.Disconnect();

            // The sheet is named after the abbreviated month in the current culture, so the name
            // depends on the culture the tests run in.
            var sheet = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(3);
            // Day 4 lands on row 12 (day plus 8): the first block 08:00 to 12:00 goes in H and I,
            // the second block 12:30 to 17:00 in K and L, and the break is the gap between them.
            Assert.Equal(("08:00", "12:00", "12:30", "17:00"), (Cell(file, sheet, "H12"), Cell(file, sheet, "I12"), Cell(file, sheet, "K12"), Cell(file, sheet, "L12")));
            // Row 3 holds project numbers, with the general unit in N and unit 77 in O; O12 holds
            // 4 + 4.5 = 8.5 hours.
            Assert.Equal(("000000", "000077", "8.5"), (Cell(file, sheet, "N3"), Cell(file, sheet, "O3"), Cell(file, sheet, "O12")));
            // Day 5 (row 13) and day 6 (row 14) get their absence codes in A and 8 hours in N,
            // though each item spans only one hour.
            Assert.Equal(("tu", "8", "k", "8"), (Cell(file, sheet, "A13"), Cell(file, sheet, "N13"), Cell(file, sheet, "A14"), Cell(file, sheet, "N14")));
        }

        [Fact]
        public void ASecondExportIntoASavedWorkbookKeepsEachUnitInItsColumnAndRowsAndCellsInOrder()
        {
            _ = ProgramFixture.DataFolder;
            AddCostUnit(77, "000077");
            AddCostUnit(78, "000078");
            using var env = new TestEnvironment();
            var file = env.PathOf("twice.xlsx");
            var excel = (ExcelOpenXML)Provider<IExportProvider>("ExcelOpenXML");
            var month = new List<TimeItem>
            {
                new(new DateTime(2026, 3, 10, 8, 0, 0), new DateTime(2026, 3, 10, 12, 0, 0), TimeItemTypes.Work) { CostUnit = 78 },
                new(new DateTime(2026, 3, 11, 8, 0, 0), new DateTime(2026, 3, 11, 12, 0, 0), TimeItemTypes.Work) { CostUnit = 77 },
            };
            // The first run writes units 78 and 77, and the file's strings are then shared; the
            // second run adds a day for 77 and eleven new units and exports into that saved
            // workbook.
            for (int run = 0; run < 2; run++)
            {
                Open(excel, file, "_filePath");
                Assert.True(excel.OnConnectionStringChanged());
                excel.ExportMonth(3, 2026, month);
                excel.Disconnect();
                // The second run ends here so no further items are added.
                if (run > 0)
                    break;
                ShareStrings(file);
                month.Insert(0, new(new DateTime(2026, 3, 2, 8, 0, 0), new DateTime(2026, 3, 2, 12, 0, 0), TimeItemTypes.Work) { CostUnit = 77 });
                // Eleven more units make thirteen, so the last one goes past column Z.
                for (int key = 79; key < 90; key++)
                {
                    AddCostUnit(key, "0000" + key);
                    // key - 63 puts unit 79 on day 16 and unit 89 on day 26, one hour each.
                    month.Add(new(new DateTime(2026, 3, key - 63, 8, 0, 0), new DateTime(2026, 3, key - 63, 9, 0, 0), TimeItemTypes.Work) { CostUnit = key });
                }
            }

            var sheet = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(3);
            // Unit 78 keeps column O and 77 keeps P from the first run, although 77 now comes
            // first in the list.
            Assert.Equal(("000078", "000077"), (Cell(file, sheet, "O3"), Cell(file, sheet, "P3")));
            // Rows follow day plus 8: day 10 (row 18) has four hours for 78 and nothing for 77,
            // day 11 (row 19) and the added day 2 (row 10) have four hours for 77.
            Assert.Equal(("4", null, "4", "4"), (Cell(file, sheet, "O18"), Cell(file, sheet, "P18"), Cell(file, sheet, "P19"), Cell(file, sheet, "P10")));
            // Thirteen units fill the columns from O (15) to 27, which is AA; unit 89 is on day
            // 26, row 34, with one hour.
            Assert.Equal(("000089", "1"), (Cell(file, sheet, "AA3"), Cell(file, sheet, "AA34")));
            using var doc = SpreadsheetDocument.Open(file, false);
            var rows = doc.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().ToList();
            // In the sheet's XML, rows have to stay in ascending RowIndex order, and below, so do
            // the cells within each row.
            Assert.Equal(rows.Select(x => x.RowIndex.Value).Order(), rows.Select(x => x.RowIndex.Value));
            foreach (var row in rows)
            {
                // Reads the column letters in base 26 with A as 1: "Z" gives 26 and "AA" gives 1 ×
                // 26 + 1 = 27.
                var columns = row.Elements<Cell>().Select(x => x.CellReference.Value.TakeWhile(char.IsLetter).Aggregate(0, (n, c) => n * 26 + c - 'A' + 1)).ToList();
                Assert.Equal(columns.Order(), columns);
            }

            using var blank = new OpenXmlWorkbook(env.PathOf("blank.xlsx"));
            var cells = blank.GetOrAddWorksheet("Blank");
            cells.SetValue(1, 1, "x");
            // Setting a cell to null clears it, so reading it gives null again.
            cells.SetValue(1, 1, null);
            Assert.Null(cells.GetValue(1, 1));
        }

        [Fact]
        public void AReportOfTwoWeeksPutsEachDayIntoItsWeekAndWeekdayOnValidCopiesOfTheTemplate()
        {
            _ = ProgramFixture.DataFolder;
            AddCostUnit(77, "000077");
            ProgramFixture.Configuration.SetOption("ExcelTimesheetReport.UserCol", "0");
            using var env = new TestEnvironment();
            var file = env.PathOf("template.xlsx");
            // Builds a one-sheet template named "KW xxx" whose worksheet refers to a
            // printer-settings part (rId1) from PageSetup and to an external hyperlink (rId3) from
            // A1, so each copy has to carry these relations over.
            using (var template = SpreadsheetDocument.Create(file, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var sheet = template.AddWorkbookPart().AddNewPart<WorksheetPart>();
                sheet.AddNewPart<SpreadsheetPrinterSettingsPart>("rId1").FeedData(new MemoryStream(new byte[] { 1, 2, 3 }));
                sheet.AddHyperlinkRelationship(new Uri("https://example.com"), true, "rId3");
                sheet.Worksheet = new Worksheet(new SheetData(), new Hyperlinks(new Hyperlink { Reference = "A1", Id = "rId3" }), new PageSetup { Id = "rId1" });
                template.WorkbookPart.Workbook = new Workbook(new Sheets(new Sheet { Id = template.WorkbookPart.GetIdOfPart(sheet), SheetId = 1, Name = "KW xxx" }));
            }
            var report = (ExcelTimesheetReport)Provider<IExportReportProvider>("ExcelTimesheetReport");
            Open(report, file, "owb_");
            // March 2 and 6, 2026, fall in week 10; March 9, 12 and 13 fall in week 11.
            var days = new[] { 2, 6, 9, 12, 13 }.Select(d => new DateTime(2026, 3, d).AddHours(8));
            report.ExportTask(new DateTime(2026, 3, 2), days.Select(d => new TimeItem(d, d.AddHours(2), TimeItemTypes.Work) { CostUnit = 77 }).ToList());
            report.Disconnect();

            // Each weekday has three rows starting at 18: Monday 18, Tuesday 21, Wednesday 24,
            // Thursday 27, Friday 30.
            Assert.StartsWith("2026-03-02T08:00", Cell(file, "KW 2026-10", "D18"));
            Assert.StartsWith("2026-03-06T08:00", Cell(file, "KW 2026-10", "D30"));
            Assert.StartsWith("2026-03-09T08:00", Cell(file, "KW 2026-11", "D18"));
            Assert.StartsWith("2026-03-12T08:00", Cell(file, "KW 2026-11", "D27"));
            Assert.StartsWith("2026-03-13T08:00", Cell(file, "KW 2026-11", "D30"));
            using var doc = SpreadsheetDocument.Open(file, false);
            var clone = (WorksheetPart)doc.WorkbookPart.GetPartById(doc.WorkbookPart.Workbook.Descendants<Sheet>().Single(x => x.Name == "KW 2026-11").Id);
            // The copied sheet's PageSetup Id must still resolve to a printer-settings part inside
            // the copy.
            Assert.IsType<SpreadsheetPrinterSettingsPart>(clone.GetPartById(clone.Worksheet.GetFirstChild<PageSetup>().Id));
            // The whole written file must pass the OpenXML validator without a single error.
            Assert.Empty(new OpenXmlValidator().Validate(doc).Select(x => x.Description));
        }

        [Fact]
        public void TheTimesheetReportWritesAWeekSheetAndRefusesTooManyBlocks()
        {
            _ = ProgramFixture.DataFolder;
            AddCostUnit(77, "000077");
            ProgramFixture.Configuration.SetOption("ExcelTimesheetReport.UserCol", "0");
            using var env = new TestEnvironment();
            var file = env.PathOf("report.xlsx");
            var report = (ExcelTimesheetReport)Provider<IExportReportProvider>("ExcelTimesheetReport");
            Open(report, file, "owb_");

            var monday = new DateTime(2026, 3, 2);
            report.ExportTask(monday, new List<TimeItem>
            {
                new(monday.AddHours(8), monday.AddHours(10), TimeItemTypes.Work, "a") { CostUnit = 77 },
                new(monday.AddHours(10), monday.AddHours(12), TimeItemTypes.Work, "b") { CostUnit = 77 },
                new(monday.AddHours(13), monday.AddHours(15), TimeItemTypes.Work, "c") { CostUnit = 77 },
                new(monday.AddDays(1).AddHours(9), monday.AddDays(1).AddHours(11), TimeItemTypes.Work, "d") { CostUnit = 77 },
            });
            report.Disconnect();

            Assert.Equal("000077", Cell(file, "KW xxx", "Q4"));
            Assert.StartsWith("2026-03-02T08:00", Cell(file, "KW 2026-10", "D18"));
            // Blocks a (8:00 to 10:00) and b (10:00 to 12:00) touch, so they form one block on row
            // 18 that ends at 12:00; c begins the next row, 19.
            Assert.StartsWith("2026-03-02T12:00", Cell(file, "KW 2026-10", "E18"));
            Assert.StartsWith("2026-03-02T13:00", Cell(file, "KW 2026-10", "D19"));
            Assert.Contains("c", Cell(file, "KW 2026-10", "H18"));
            // Tuesday's first block lands on row 21, three rows after Monday's first.
            Assert.StartsWith("2026-03-03T09:00", Cell(file, "KW 2026-10", "D21"));

            Open(report, env.PathOf("full.xlsx"), "owb_");
            // Four one-hour blocks with gaps between them need more than the three rows Monday
            // has, so the export throws.
            var blocks = Enumerable.Range(0, 4).Select(i => new TimeItem(monday.AddHours(8 + 2 * i), monday.AddHours(9 + 2 * i), TimeItemTypes.Work) { CostUnit = 77 }).ToList();
            Assert.ThrowsAny<Exception>(() => report.ExportTask(monday, blocks));
            report.Disconnect();
        }
    }
}
