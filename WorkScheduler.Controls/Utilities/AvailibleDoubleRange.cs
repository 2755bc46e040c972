/*
 * Tracks which parts of a numeric span are still free. It starts as one piece covering the whole
 * span, and each SubtractRange call cuts pieces out and replaces AvailibleRange with a new array.
 * Start and End keep the outer bounds and are not changed by subtraction. Clone copies the bounds
 * and the current pieces, so later subtraction on the copy leaves the source alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WorkScheduler.Controls.Utilities
{
    public class AvailibleDoubleRange
    {
        private double _start;
        private double _end;

        public AvailibleDoubleRange(double start, double end
            )
        {
            this._start = start;
            this._end = end;

            AvailibleRange = new[] { new DoubleRange(start, end) };
        }

        public double Start
        {
            get
            {
                return _start;
            }
            internal set
            {
                _start = value;
            }
        }

        public double End
        {
            get
            {
                return _end;
            }
            internal set
            {
                _end = value;
            }

        }

        public DoubleRange[] AvailibleRange { get; private set; }

        public void SubtractRange(double start, double end)
        {
            var localSet = new List<DoubleRange>(this.AvailibleRange);
            // Walks backwards so RemoveAt never shifts an unvisited entry; pieces appended by a
            // split land past the index and are not checked again.
            for (int i = localSet.Count - 1; i >= 0; i--)
            {
                // A cut covering the whole piece, edges included, removes it.
                if (start <= localSet[i].Start
                    && end >= localSet[i].End)
                {
                    localSet.RemoveAt(i);
                    continue;
                }

                // Same start: only the part after end is kept, e.g. [0,10] minus [0,4] leaves
                // [4,10].
                if (start == localSet[i].Start)
                {
                    localSet[i] = new DoubleRange(end, localSet[i].End);
                    continue;
                }

                // Same end: only the part before start is kept, e.g. [0,10] minus [6,10] leaves
                // [0,6].
                if (end == localSet[i].End)
                {
                    localSet[i] = new DoubleRange(localSet[i].Start, start);
                    continue;
                }

                // A cut strictly inside splits the piece, e.g. [0,10] minus [3,5] leaves [0,3] and
                // [5,10]. A cut matching none of these cases leaves the piece unchanged.
                if (start > localSet[i].Start
                    && end < localSet[i].End)
                {
                    var leftRange = new DoubleRange(localSet[i].Start, start);
                    var rightRange = new DoubleRange(end, localSet[i].End);
                    localSet.RemoveAt(i);
                    localSet.Add(leftRange);
                    localSet.Add(rightRange);
                    continue;
                }
            }

            this.AvailibleRange = localSet.ToArray();
        }

        public void AddRange(double start, double end)
        {
            throw new NotSupportedException();
        }

        internal AvailibleDoubleRange Clone()
        {
            // The array copy holds DoubleRange structs by value, so the clone's pieces are
            // independent of this instance.
            return new AvailibleDoubleRange(this.Start, this.End)
            {
                AvailibleRange = (DoubleRange[])this.AvailibleRange.Clone()
            };
        }
    }

    public struct DoubleRange
    {
        private double _start;
        private double _end;

        public DoubleRange(double start, double end)
        {
            this._start = start;
            this._end = end;
        }

        public double Start
        {
            get
            {
                return _start;
            }
            internal set
            {
                _start = value;
            }
        }

        public double End
        {
            get
            {
                return _end;
            }
            internal set
            {
                _end = value;
            }
        }
    }
}
