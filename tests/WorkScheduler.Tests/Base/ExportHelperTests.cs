/*
 * Checks the export helpers on small in-memory items. PartitionListByDate splits items into one
 * list per calendar day and hands each list to a callback. The CheckTimesForLaw overloads add or
 * lengthen breaks, and split work so that no block runs past six hours.
 */
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Util;

namespace WorkScheduler.Tests.Base
{
    public class ExportHelperTests
    {
        /// <summary>
        /// Minimal export item in which only the times, caption and cost unit caption vary.
        /// CloneWithoutComment returns a copy with an empty Caption, which is how the assertions
        /// tell a cloned item apart.
        /// </summary>
        private sealed record Item(DateTime From, DateTime Till, string Caption = "c", string CostUnitCaption = "000001 / P") : IExportItem
        {
            public TimeItemTypes Type => TimeItemTypes.Work;
            public TimeSpan Duration => Till - From;
            public int CostUnit => 1;
            public int Task => 0;
            public string TaskCaption => "t";
            public bool HomeOffice => false;
            public IExportItem CloneWithoutComment() => this with { Caption = "" };
        }

        [Fact]
        public void PartitionGivesOneListPerDayAndClonesFilteredProjectsWithoutComment()
        {
            var day = new DateTime(2024, 3, 4, 8, 0, 0);
            var items = new List<IExportItem> { new Item(day, day.AddHours(2)), new Item(day.AddHours(3), day.AddHours(4), "x", "999999 / Hidden"), new Item(day.AddDays(1), day.AddDays(1).AddHours(1)) };
            var days = new List<(DateTime, List<IExportItem>)>();

            // The second item's cost unit caption starts with 9, so it matches the regex. The
            // first day's assertion expects its caption emptied, while the unmatched item keeps
            // "c".
            items.PartitionListByDate((d, l) => days.Add((d, l)), () => false, new System.Text.RegularExpressions.Regex("^9"));

            Assert.Equal(new[] { day.Date, day.Date.AddDays(1) }, days.Select(x => x.Item1));
            Assert.Equal(new[] { "c", "" }, days[0].Item2.Select(x => x.Caption));
            // A list whose items are not IExportItem is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => new List<string> { "no item" }.PartitionListByDate((d, l) => { }, () => false));
        }

        [Fact]
        public void LegalBreakIsAddedOrLengthenedAndKeepsSixHourBlocks()
        {
            var start = new DateTime(2024, 3, 4, 7, 0, 0);
            var end = start.AddHours(10);
            DateTime? breakFrom = null, breakTill = null;
            // A 7:00 to 17:00 day without a break gets a 45-minute break, and the end moves 45
            // minutes later to 17:45, leaving each side of the break at most six hours.
            ExportHelper.CheckTimesForLaw(true, ref start, ref breakFrom, ref breakTill, ref end);
            Assert.Equal(45, (breakTill.Value - breakFrom.Value).TotalMinutes);
            Assert.Equal(start.AddHours(10.75), end);
            Assert.True((breakFrom.Value - start).TotalHours <= 6 && (end - breakTill.Value).TotalHours <= 6);

            end = start.AddHours(7);
            breakFrom = start.AddHours(3);
            breakTill = breakFrom.Value.AddMinutes(10);
            // A 10-minute break in a 7-hour day is lengthened to 30 minutes.
            ExportHelper.CheckTimesForLaw(true, ref start, ref breakFrom, ref breakTill, ref end);
            Assert.Equal(30, (breakTill.Value - breakFrom.Value).TotalMinutes);

            end = start.AddHours(8);
            double work = 0, breaks = 0;
            var before = TimeSpan.Zero;
            // For an 8-hour span without a break, six hours count as work, the remaining two hours
            // come back in next, and the returned shift is zero.
            var move = ExportHelper.CheckTimesForLaw(true, ref start, ref end, null, ref work, ref breaks, out var next, ref before);
            Assert.Equal(TimeSpan.FromHours(2), next);
            Assert.Equal(6.0, work);
            Assert.Equal(TimeSpan.Zero, move);
        }
    }
}
