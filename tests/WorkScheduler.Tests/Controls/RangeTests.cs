using WorkScheduler.Controls.Primitives;
using WorkScheduler.Controls.Utilities;

namespace WorkScheduler.Tests.Controls
{
    public class RangeTests
    {
        [Fact]
        public void DateTimeValuesSubtractToSpansThatDivideAndCompare()
        {
            var from = new DateTimeRangeValue(new DateTime(2026, 3, 4, 8, 0, 0));
            var till = new DateTimeRangeValue(new DateTime(2026, 3, 4, 20, 0, 0));
            var noon = new DateTimeRangeValue(new DateTime(2026, 3, 4, 12, 0, 0));

            var day = till.Subtract(from);
            var morning = noon.Subtract(from);
            Assert.Equal(TimeSpan.FromHours(12), day.Value);
            Assert.Equal(1.0 / 3.0, morning.Divide(day), 10);
            Assert.True(morning.CompareTo(day) < 0);
            Assert.True(from.CompareTo(till) < 0 && till.CompareTo(from) > 0);
            Assert.Equal(-1, from.CompareTo(null));
            Assert.Equal(new DateTimeRangeValue(new DateTime(2026, 3, 4, 8, 0, 0)), from);
        }

        [Fact]
        public void SubtractingRangesCutsTrimsAndDropsPieces()
        {
            var range = new AvailibleDoubleRange(0, 10);
            range.SubtractRange(3, 5);
            Assert.Equal(new[] { (0.0, 3.0), (5.0, 10.0) }, range.AvailibleRange.Select(x => (x.Start, x.End)));

            range.SubtractRange(0, 1);
            range.SubtractRange(8, 10);
            Assert.Equal(new[] { (1.0, 3.0), (5.0, 8.0) }, range.AvailibleRange.OrderBy(x => x.Start).Select(x => (x.Start, x.End)));

            range.SubtractRange(4, 9);
            Assert.Equal(new[] { (1.0, 3.0) }, range.AvailibleRange.Select(x => (x.Start, x.End)));
        }
    }
}
