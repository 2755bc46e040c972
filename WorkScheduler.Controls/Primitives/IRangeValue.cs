using System;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// A point of a range (a time), which can be compared, subtracted (giving a span) and divided
    /// by another value of the same kind.
    /// </summary>
    internal interface IRangeValue : IComparable<IRangeValue>
    {
        object Value { get; }

        IRangeValue Subtract(IRangeValue other);

        double Divide(IRangeValue other);
    }
}
