/*
 * Keeps key-value pairs in a keyed collection that both looks entries up by key and holds them in
 * the order the comparer gives, so enumeration, positions and change events all follow that sorted
 * order. Every add, replace, remove and clear goes through AddEntry, SetEntry, RemoveEntry or
 * Clear. Each of these updates the collection first and then calls RaiseChanged, so listeners see
 * the new state. Subclasses can override the entry methods and the On... raisers to change how
 * entries are stored or reported.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// Dictionary whose entries stay in the order of the given comparer and which reports every
    /// change as a collection change.
    /// </summary>
    public class ObservableSortedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ICollection, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Its key lookup serves ContainsKey, the indexer and TryGetValue, while its list position
        /// is the index reported in change events.
        /// </summary>
        protected KeyedDictionaryEntryCollection _keyedEntryCollection = new();
        private readonly IComparer<KeyValuePair<TKey, TValue>> comparer_;

        public ObservableSortedDictionary(IComparer<KeyValuePair<TKey, TValue>> comparer)
        {
            comparer_ = comparer ?? throw new ArgumentNullException(nameof(comparer));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public virtual bool CanAddNew => false;

        public virtual object AddNew() => throw new NotSupportedException();

        /// <summary>
        /// Returns the position of the key, or -1 with a default entry when it is not present.
        /// </summary>
        protected int GetIndexAndEntryForKey(TKey key, out KeyValuePair<TKey, TValue> entry)
        {
            // IndexOf searches the list for the whole pair, so finding the position is a linear
            // scan after the keyed lookup.
            entry = default;
            if (!_keyedEntryCollection.Contains(key))
                return -1;
            entry = _keyedEntryCollection[key];
            return _keyedEntryCollection.IndexOf(entry);
        }

        protected virtual bool AddEntry(TKey key, TValue value)
        {
            var entry = new KeyValuePair<TKey, TValue>(key, value);
            // Walks past every entry that sorts before or equal to the new one. With entries keyed
            // 1, 3 and 5 and a comparer on keys, adding 4 stops at 5 and inserts at index 2, and
            // an entry comparing equal to 3 lands after it.
            int index = 0;
            while (index < _keyedEntryCollection.Count && comparer_.Compare(_keyedEntryCollection[index], entry) <= 0)
                index++;
            _keyedEntryCollection.Insert(index, entry);
            RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, entry, index));
            return true;
        }

        protected virtual bool SetEntry(TKey key, TValue value)
        {
            int index = GetIndexAndEntryForKey(key, out var old);
            if (index < 0)
                return AddEntry(key, value);
            // The new value takes the old entry's position without consulting the comparer again,
            // so the Replace event reports the old index.
            var entry = new KeyValuePair<TKey, TValue>(key, value);
            _keyedEntryCollection.SetItem(index, entry);
            RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, entry, old, index));
            return true;
        }

        protected virtual bool RemoveEntry(TKey key)
        {
            int index = GetIndexAndEntryForKey(key, out var old);
            if (index < 0)
                return false;
            _keyedEntryCollection.RemoveAt(index);
            RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, old, index));
            return true;
        }

        private void RaiseChanged(NotifyCollectionChangedEventArgs args)
        {
            OnCollectionChanged(args);
            // Count and the indexer change with every edit; "Item[]" is the name that bindings
            // watch for indexer changes.
            OnPropertyChanged(nameof(Count));
            OnPropertyChanged("Item[]");
        }

        public TValue this[TKey key]
        {
            // A missing key throws from the keyed collection, while the setter adds the key when
            // it is absent.
            get => _keyedEntryCollection[key].Value;
            set => SetEntry(key, value);
        }

        /// <summary>
        /// Both are copied lists in sorted order, so editing them leaves the dictionary unchanged.
        /// </summary>
        public ICollection<TKey> Keys => _keyedEntryCollection.Select(x => x.Key).ToList();
        public ICollection<TValue> Values => _keyedEntryCollection.Select(x => x.Value).ToList();
        public int Count => _keyedEntryCollection.Count;
        public bool IsReadOnly => false;
        public bool IsSynchronized => false;
        public object SyncRoot => this;

        public void Add(TKey key, TValue value)
        {
            if (_keyedEntryCollection.Contains(key))
                throw new ArgumentException("An entry with the same key already exists.", nameof(key));
            AddEntry(key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public bool ContainsKey(TKey key) => _keyedEntryCollection.Contains(key);
        /// <summary>
        /// Compares the whole pair, key and value, so Remove with a pair removes nothing when only
        /// the key matches.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item) => _keyedEntryCollection.Contains(item);
        public bool Remove(TKey key) => RemoveEntry(key);
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && RemoveEntry(item.Key);

        public void RemoveAt(int index) => RemoveEntry(_keyedEntryCollection[index].Key);

        public bool TryGetValue(TKey key, out TValue value)
        {
            bool found = GetIndexAndEntryForKey(key, out var entry) >= 0;
            // On a miss the entry is default, so value comes out as default(TValue).
            value = entry.Value;
            return found;
        }

        public void Clear()
        {
            _keyedEntryCollection.Clear();
            RaiseChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => _keyedEntryCollection.CopyTo(array, arrayIndex);
        public void CopyTo(Array array, int index) => ((ICollection)_keyedEntryCollection).CopyTo(array, index);
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _keyedEntryCollection.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected class KeyedDictionaryEntryCollection : KeyedCollection<TKey, KeyValuePair<TKey, TValue>>
        {
            protected override TKey GetKeyForItem(KeyValuePair<TKey, TValue> item) => item.Key;

            /// <summary>
            /// Exposes the protected SetItem so SetEntry can replace an entry in place while the
            /// base class keeps its key lookup in step.
            /// </summary>
            public new void SetItem(int index, KeyValuePair<TKey, TValue> item) => base.SetItem(index, item);
        }
    }
}
