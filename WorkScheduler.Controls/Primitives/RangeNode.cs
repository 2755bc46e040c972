using System.Windows;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// A range [From, Till) and the element shown for it.
    /// </summary>
    internal class RangeNode<T> where T : IRangeValue
    {
        public RangeNode(T from, T till, UIElement data)
        {
            From = from;
            Till = till;
            Data = data;
        }

        public T From { get; set; }

        public T Till { get; set; }

        public UIElement Data { get; }

        /// <summary>
        /// True when the point lies in [From, Till).
        /// </summary>
        public bool Intersect(T point) => From.CompareTo(point) <= 0 && Till.CompareTo(point) > 0;

        /// <summary>
        /// True when the two ranges overlap.
        /// </summary>
        public bool Intersect(RangeNode<T> other) => From.CompareTo(other.Till) < 0 && other.From.CompareTo(Till) < 0;
    }
}
