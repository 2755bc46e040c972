/*
 * Keeps items ordered by key. InsertItem ignores the index it is given and inserts wherever a
 * binary search with comparer_ places the item's key. GetInsertionIndexForKey is virtual so a
 * subclass can choose another position.
 */
using System.Collections.Generic;

namespace WorkScheduler.Base.Service
{
    [System.Diagnostics.DebuggerDisplay( "Count = {Count}" )]
    public abstract class ObservableSortedKeyedCollection<TKey, TItem> : ObservableKeyedCollection<TKey, TItem>
    {
        IComparer<TKey> comparer_;
        public ObservableSortedKeyedCollection(IComparer<TKey> comparer)
        {
            comparer_ = comparer;
        }

        public ObservableSortedKeyedCollection(IComparer<TKey> comparer, IEqualityComparer<TKey> equalityComparer)
            : base( equalityComparer )
        {
            comparer_ = comparer;
        }

        public ObservableSortedKeyedCollection(IComparer<TKey> comparer, IEqualityComparer<TKey> equalityComparer, int dictionaryCreationThreshold)
            : base( equalityComparer, dictionaryCreationThreshold )
        {
            comparer_ = comparer;
        }

        protected override void InsertItem(int index, TItem item)
        {
            // Ignore index and find position using binary search
            var key = GetKeyForItem(item);
            var i = GetInsertionIndexForKey(key);
            base.InsertItem(i, item);
        }

        protected virtual int GetInsertionIndexForKey(TKey key)
        {
            // Count - 1 is the last valid index. On an empty collection the range 0..-1 is empty,
            // so the item goes at 0.
            return BinaryFindInsertionIndex(0, Count - 1, key);
        }

        /// <summary>
        /// Searches the inclusive range first..last and returns first once the range is empty, or
        /// the index of an equal key. Example with keys 10, 20, 30 and new key 25: middle 1 holds
        /// 20 &lt; 25, so search 2..2. Middle 2 holds 30 &gt; 25, so search 2..1, which is empty,
        /// and 25 goes at index 2.
        /// </summary>
        private int BinaryFindInsertionIndex(int first, int last, TKey key)
        {
            if (last < first)
                return first;
            int middle = first + (last - first) / 2;
            var compared = comparer_.Compare(GetKeyForItem( Items[middle] ), key);
            if (compared == 0)
                return middle;
            if (compared < 0)
                return BinaryFindInsertionIndex(middle + 1, last, key);
            return BinaryFindInsertionIndex(first, middle - 1, key);
        }
    }
}
