/*
 * Checks that date-time range values subtract to time spans, and that those spans divide into a
 * ratio and compare in order.
 */
using WorkScheduler.Controls.Primitives;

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
            // 4 hours over 12 hours is one third, compared to 10 decimal places.
            Assert.Equal(1.0 / 3.0, morning.Divide(day), 10);
            Assert.True(morning.CompareTo(day) < 0);
            Assert.True(from.CompareTo(till) < 0 && till.CompareTo(from) > 0);
            // Compared with null, the value returns -1.
            Assert.Equal(-1, from.CompareTo(null));
            // Two values built from the same time are equal.
            Assert.Equal(new DateTimeRangeValue(new DateTime(2026, 3, 4, 8, 0, 0)), from);
        }
    }
}
