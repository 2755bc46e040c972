using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// Ranges that do not overlap, ordered by their start (the key).
    /// </summary>
    internal class RangeList<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
        where TKey : IRangeValue
        where TValue : RangeNode<TKey>
    {
        private readonly List<KeyValuePair<TKey, TValue>> _items = new();

        public int Count => _items.Count;

        /// <summary>
        /// Adds the range in order of its start; false, and nothing added, when it overlaps one
        /// already in the list.
        /// </summary>
        public bool Add(TKey key, TValue value)
        {
            if (_items.Any(x => x.Value.Intersect(value)))
                return false;
            int index = _items.FindIndex(x => x.Key.CompareTo(key) > 0);
            _items.Insert(index < 0 ? _items.Count : index, new KeyValuePair<TKey, TValue>(key, value));
            return true;
        }

        public bool Remove(TKey key) => _items.RemoveAll(x => x.Key.CompareTo(key) == 0) > 0;

        public bool ContainsValue(TValue value) => _items.Any(x => ReferenceEquals(x.Value, value));

        /// <summary>
        /// True when a range of the list holds the point.
        /// </summary>
        public bool Intersect(TKey point) => _items.Any(x => x.Value.Intersect(point));

        /// <summary>
        /// The first range that overlaps the node, or null.
        /// </summary>
        public TValue IntersectNode(RangeNode<TKey> node) => _items.Select(x => x.Value).FirstOrDefault(x => x.Intersect(node));

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
