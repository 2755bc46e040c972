/*
 * RangeTree keeps the elements of a From–Till window as rows of overlapping ranges, held in a
 * RangeList keyed by row start. AddNode merges every existing row that intersects the new range
 * into one new row, so ranges chained by overlap end up in one row whose columns place them side
 * by side. Measure and Arrange give each row a vertical slice proportional to its span within the
 * window, and the row then sizes its own nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WorkScheduler.Controls.Primitives.Range {
    /// <summary>
    /// Хранилище диапазонов
    /// </summary>
    class RangeTree<T> : IRangeStrategy<T> where T : IRangeValue {

        #region Properties
        /// <summary>
        /// The window bounds, set once by the constructor; their difference is the denominator for
        /// every row's height and offset.
        /// </summary>
        T _from;
        T _till;
        /// <summary>
        /// Список строк
        /// </summary>
        RangeList<T, RangeRow<T>> _rows = new RangeList<T, RangeRow<T>>();

        /// <summary>
        /// Index
        /// </summary>
        IDictionary<UIElement, RangeNode<T>> _dataIndex = new Dictionary<UIElement, RangeNode<T>>();
        #endregion


        #region Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="from"></param>
        /// <param name="till"></param>
        public RangeTree(T from, T till) {
            _from = from;
            _till = till;
        }

        /// <summary>
        /// Adds the element for [from, till). The rows it overlaps are merged into one row, in
        /// which overlapping ranges stand side by side in columns.
        /// </summary>
        public void AddNode(T from, T till, UIElement data) {
            var node = new RangeNode<T>(from, till, data);
            // The indexer replaces any earlier entry for the same element.
            _dataIndex[data] = node;
            var row = new RangeRow<T>(from, till);
            // ToList takes a snapshot, because the loop removes rows from _rows while it runs.
            // Example: rows 8–10 and 11–13 that both intersect a new range 9–12 become a single
            // row 8–13.
            foreach(var old in _rows.Select(x => x.Value).Where(x => x.Intersect(node)).ToList()) {
                _rows.Remove(old.From);
                row.Maximise(old);
                foreach(var col in old)
                    foreach(var child in col)
                        row.AddNode(child.Value);
            }
            row.AddNode(node);
            // The merged row is stored under its widened From, which was set by Maximise above.
            _rows.Add(row.From, row);
        }

        public void Measure(Size availableSize, double minHeight) {
            var res = new Size(availableSize.Width, 0);
            var duration = _till.Subtract(_from);
            foreach(var line in _rows) {
                var durationChild = line.Value.Till.Subtract(line.Value.From);
                // Each row's available height is its share of the window. Example: a window of 10
                // units, a row spanning 2 and a height of 500 give 100.
                res.Height = availableSize.Height * durationChild.Divide(duration);
                line.Value.Measure(res, minHeight);
            }
        }

        public void Arrange(Size finalRect, double minHeight) {
            var res = new Rect(0, 0, finalRect.Width, 0);
            var duration = _till.Subtract(_from);
            foreach(var item in _rows) {
                var odCurr = item.Value.From.Subtract(_from);
                // The row's top is its start offset within the window, scaled to the final height;
                // every row spans the full width.
                res.Y = odCurr.Divide(duration) * finalRect.Height;
                var span = item.Value.Till.Subtract(item.Value.From);
                res.Height = finalRect.Height * span.Divide(duration);
                item.Value.Arrange(res, minHeight);
            }
        }
        #endregion

    }
}
