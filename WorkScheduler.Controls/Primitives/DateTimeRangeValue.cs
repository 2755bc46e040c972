/*
 * Wraps a DateTime as an IRangeValue so range code can subtract, divide and compare date points.
 * Subtracting yields a TimeSpanRangeValue, and equality and hashing both follow the wrapped
 * DateTime, so two wrappers of the same instant are equal and hash alike.
 */
using System;

namespace WorkScheduler.Controls.Primitives
{
    internal class DateTimeRangeValue : IRangeValue, IComparable<IRangeValue>
    {
        public static readonly DateTimeRangeValue MinValue = new DateTimeRangeValue(DateTime.MinValue);
        public static readonly DateTimeRangeValue MaxValue = new DateTimeRangeValue(DateTime.MaxValue);
        private DateTime _value;

        public DateTimeRangeValue(DateTime value)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }

        public IRangeValue Subtract(IRangeValue other)
        {
            // The other value must wrap a DateTime or the cast throws; the difference is returned
            // as a TimeSpan range value.
            return new TimeSpanRangeValue(_value - (DateTime)other.Value);
        }

        public double Divide(IRangeValue other)
        {
            // Divides raw tick counts, which are measured from DateTime.MinValue; a divisor at
            // MinValue has zero ticks, giving infinity or NaN.
            return _value.Ticks / (double)((DateTime)other.Value).Ticks;
        }

        #region IComparable<IRangeValue> Members

        public int CompareTo(IRangeValue other)
        {
            if (other != null)
                return _value.CompareTo((DateTime)other.Value);
            // A null other counts as larger, so non-null values sort before it.
            return -1;
        }

        #endregion

        #region hash code / equals

        public override string ToString()
        {
            return _value.ToString();
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as DateTimeRangeValue;
            // Only another DateTimeRangeValue can be equal, and only when both DateTimes match to
            // the tick.
            return other != null && CompareTo(other) == 0;
        }

        #endregion
    }
}
