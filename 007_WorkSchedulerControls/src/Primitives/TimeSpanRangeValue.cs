using System;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// A span between two range values; dividing two spans gives their ratio.
    /// </summary>
    internal class TimeSpanRangeValue : IRangeValue
    {
        private readonly TimeSpan _value;

        public TimeSpanRangeValue(TimeSpan value)
        {
            _value = value;
        }

        public object Value => _value;

        public IRangeValue Subtract(IRangeValue other) => new TimeSpanRangeValue(_value - (TimeSpan)other.Value);

        public double Divide(IRangeValue other) => _value.Ticks / (double)((TimeSpan)other.Value).Ticks;

        public int CompareTo(IRangeValue other) => other != null ? _value.CompareTo((TimeSpan)other.Value) : -1;

        public override string ToString() => _value.ToString();

        public override int GetHashCode() => _value.GetHashCode();

        public override bool Equals(object obj) => obj is TimeSpanRangeValue other && other._value == _value;
    }
}
