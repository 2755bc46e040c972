/*
 * Wraps a TimeSpan as a range value. Subtract, Divide and CompareTo cast the other value's Value
 * to TimeSpan, so mixing this with a value of another kind throws InvalidCastException.
 */
using System;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// A span between two range values; dividing two spans gives their ratio.
    /// </summary>
    internal class TimeSpanRangeValue : IRangeValue, IComparable<IRangeValue>
    {
        private readonly TimeSpan _value;

        public TimeSpanRangeValue(TimeSpan value)
        {
            _value = value;
        }

        public object Value
        {
            get { return _value; }
        }

        public IRangeValue Subtract(IRangeValue other)
        {
            return new TimeSpanRangeValue(_value - (TimeSpan)other.Value);
        }

        public double Divide(IRangeValue other)
        {
            // The ratio is taken in ticks: 6 hours over 24 hours gives 0.25. A zero divisor gives
            // infinity or NaN, as double division does, rather than an exception.
            return _value.Ticks / (double)((TimeSpan)other.Value).Ticks;
        }

        #region IComparable<IRangeValue> Members

        public int CompareTo(IRangeValue other)
        {
            // A null other returns -1, so null sorts after this value.
            if (other != null)
                return _value.CompareTo((TimeSpan)other.Value);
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
            // Equality goes through CompareTo, so it agrees with the hash code of the wrapped
            // span.
            var other = obj as TimeSpanRangeValue;
            return other != null && CompareTo(other) == 0;
        }

        #endregion
    }
}
