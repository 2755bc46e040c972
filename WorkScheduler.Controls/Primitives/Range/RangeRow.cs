/*
 * RangeRow groups overlapping RangeNodes under one From–Till span and spreads them across columns,
 * each column being a RangeList keyed by node start. AddNode places a node in the first column
 * that accepts it and opens a new column otherwise; RemoveNode drops a column once it is empty.
 * Maximise and Minimise keep the row's bounds in step with its nodes. Measure and Arrange give
 * each node a share of the row's height equal to its share of the row's duration, and split the
 * width evenly between columns. GetRowsSplitter collects the boundaries between consecutive nodes
 * of a column that no other column crosses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace WorkScheduler.Controls.Primitives.Range {
    /// <summary>
    /// Row
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [DebuggerDisplay("{From}/{Till}: {Count}")]
    class RangeRow<T> : RangeNode<T>, IEnumerable<RangeList<T, RangeNode<T>>> where T : IRangeValue {

        /// <summary>
        /// Columns
        /// </summary>
        IList<RangeList<T, RangeNode<T>>> _columns = new List<RangeList<T, RangeNode<T>>>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="from"></param>
        /// <param name="till"></param>
        public RangeRow(T from, T till) : base(from, till, null) {
        }

        /// <summary>
        /// Columns count
        /// </summary>
        public int Count => _columns.Count;

        /// <summary>
        /// Get position column
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        RangeList<T, RangeNode<T>> GetColumnForValue(RangeNode<T> value) {
            // Linear scan that returns the first column whose ContainsValue is true, or null when
            // no column holds the value; Contains turns that null into false.
            foreach(var p in _columns) {
                if(p.ContainsValue(value))
                    return p;
            }
            return null;
        }


        /// <summary>
        /// Add Node
        /// </summary>
        /// <param name="value"></param>
        public void AddNode(RangeNode<T> value) {
            // Columns are tried in the order they were created, so a node goes to the leftmost
            // column whose Add returns true.
            foreach(var p in _columns) {
                if(p.Add(value.From, value))
                    return;
            }
            // No column accepted the node, so a new column holding only this node is appended.
            var col = new RangeList<T, RangeNode<T>>();
            col.Add(value.From, value);
            _columns.Add(col);
        }

        /// <summary>
        /// Remove node
        /// </summary>
        /// <param name="value"></param>
        public void RemoveNode(RangeNode<T> value) {
            // The node must be present; otherwise col is null and the Remove call throws.
            var col = GetColumnForValue(value);
            col.Remove(value.From);
            // Empty columns are dropped, so Count, and the column width in Measure and Arrange,
            // count only columns that hold nodes.
            if(col.Count == 0) {
                _columns.Remove(col);
            }
        }

        /// <summary>
        /// Check value exist
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Contains(RangeNode<T> value) {
            var p = GetColumnForValue(value);
            return p != null;
        }

        /// <summary>
        /// Maximise
        /// </summary>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public bool Maximise(RangeNode<T> rhs) {
            var res = false;
            // Only ever widens the row. Example: a row 9–11 with rhs 10–12 keeps From 9, takes
            // Till 12, and returns true.
            if(From.CompareTo(rhs.From) > 0) {
                From = rhs.From;
                res = true;
            }
            if(Till.CompareTo(rhs.Till) < 0) {
                Till = rhs.Till;
                res = true;
            }
            return res;
        }

        /// <summary>
        /// Изменить диапазон на соответсвующий дочерним значениям
        /// </summary>
        /// <returns></returns>
        public bool Minimise() {
            // Despite the names, till tracks the earliest child start (seeded with Till) and from
            // tracks the latest child end (seeded with From). Example: a row 8–14 with children
            // 9–10 and 11–12 becomes 9–12.
            var till = Till;
            var from = From;
            foreach(var col in _columns) {
                foreach(var child in col) {
                    if(till.CompareTo(child.Value.From) > 0) {
                        till = child.Value.From;
                    }
                    if(from.CompareTo(child.Value.Till) < 0) {
                        from = child.Value.Till;
                    }
                }
            }
            // Returns true only when at least one bound actually changed.
            if(!From.Equals(till) || !Till.Equals(from)) {
                From = till;
                Till = from;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Получает линии разделителей 
        /// </summary>
        /// <param name="delFrom"></param>
        /// <param name="delTill"></param>
        /// <returns></returns>
        public List<T> GetRowsSplitter(T delFrom, T delTill) {
            var res = new List<T>();

            RangeNode<T> prev = null;

            // Only a column with at least two nodes has a gap between consecutive nodes.
            foreach(var col in _columns.Where(x => x.Count > 1)) {
                var other = _columns.Where(x => x != col).ToList();
                prev = col.First().Value;
                foreach(var cur in col.Skip(1)) {
                    // The pair is used only when prev ends before delTill and cur starts after
                    // delFrom, so only gaps that touch the requested window count.
                    if(prev.Till.CompareTo(delTill) < 0) {
                        if(cur.Key.CompareTo(delFrom) > 0) { // разделитель непосредственно к предыдущему element'у
                            var left = true;
                            var right = true;
                            foreach(var node in other) {
                                // A column crossing prev.Till blocks that end as a splitter, and a
                                // column crossing cur.Key blocks that start; the scan stops once
                                // both are blocked.
                                if(node.Intersect(prev.Till)) {
                                    left = false;
                                }
                                if(node.Intersect(cur.Key)) {
                                    right = false;
                                }
                                if(!left && !right) break;
                            }
                            // cur.Key is preferred; prev.Till is used only when the start is
                            // crossed by another column and the end is not.
                            if(right) {
                                res.Add(cur.Key);
                            } else if(left) {
                                res.Add(prev.Till);
                            }
                        }
                    }
                    prev = cur.Value;
                }
            }
            // Several columns can report the same boundary, so duplicates are removed and the
            // result is sorted.
            return res.Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Measure
        /// </summary>
        /// <param name="availableSize"></param>
        /// <param name="minHeight"></param>
        public void Measure(Size availableSize, double minHeight) {
            // Every column gets an equal width; only the height differs from node to node.
            var size = new Size(availableSize.Width / _columns.Count, availableSize.Height);
            var duration = Till.Subtract(From);
            foreach(var col in _columns) {
                foreach(var node in col) {
                    var durationChild = node.Value.Till.Subtract(node.Value.From);
                    // Height is the node's share of the row's duration. Example: a row spanning 4
                    // units, a node spanning 1, and 400 available give 100.
                    size.Height = durationChild.Divide(duration) * availableSize.Height;
                    // A NaN ratio or a height below minHeight falls back to minHeight.
                    if(double.IsNaN(size.Height) || size.Height < minHeight) {
                        size.Height = minHeight;
                    }
                    node.Value.Data.Measure(size);
                }
            }
        }

        /// <summary>
        /// Arrange
        /// </summary>
        /// <param name="FinalRect"></param>
        /// <param name="minHeight"></param>
        public void Arrange(Rect FinalRect, double minHeight) {
            var finalItem = new Rect(FinalRect.X, FinalRect.Y, FinalRect.Width / _columns.Count, FinalRect.Height);
            var duration = Till.Subtract(From);
            int i = 0;
            foreach(var col in _columns) {
                // The column index times the column width places the columns left to right.
                finalItem.X = i * finalItem.Width;
                foreach(var node in col) {
                    var start = node.Value.From.Subtract(From);
                    // Offset in proportion to the node's start within the row. Example: a row from
                    // 8 spanning 4 units, a node starting at 9 and a height of 400 give
                    // FinalRect.Y + 100.
                    finalItem.Y = FinalRect.Y + start.Divide(duration) * FinalRect.Height;
                    if(double.IsNaN(finalItem.Y)) {
                        finalItem.Y = FinalRect.Y;
                    }
                    var span = node.Value.Till.Subtract(node.Value.From);
                    finalItem.Height = span.Divide(duration) * FinalRect.Height;
                    if(double.IsNaN(finalItem.Height) || finalItem.Height < minHeight ) { // если не установится то будет нулевой размер и соусвешнно его не будет видно
                        finalItem.Height = minHeight;
                    }
                    node.Value.Data.Arrange(finalItem);
                }
                i++;
            }
        }


        #region IEnumerable<RangeList<DateTime,RangeNode<DateTime>>> methods

        public IEnumerator<RangeList<T, RangeNode<T>>> GetEnumerator() {
            return _columns.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _columns.GetEnumerator();
        }
        #endregion
    }
}
