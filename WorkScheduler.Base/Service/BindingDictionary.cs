/*
 * Exposes a sorted key/value dictionary to list-style data binding by implementing IBindingList
 * and IBindingListView on top of ObservableSortedDictionary. Each change that the base reports as
 * a NotifyCollectionChangedAction is mapped to a ListChangedEventArgs and raised as ListChanged,
 * after the base has told its own listeners. Items pass through the IList members as boxed
 * KeyValuePair<TKey, TValue> values. Lookups, removals and containment tests all go by the pair's
 * key. AddNew stores entries under a generated integral key, and the constructor checks whether
 * such a key can be produced for TKey.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WorkScheduler.Base.Service
{
    // Assumes that key type is an int
    // Would also work with other integral key types
    // When data bound entities are added directly the keys will be > 0
    // When a list is loaded from expando the keys will be 0, 1, 2 ,3
    // If new entities are added to the end of the "0 based" list then 
    // the keys will clash.
    // Find the max key. For new entries return this+1 to ensure
    // that they are unique

    // Methods:  AddIndex, AddNew, ApplySort, Find, RemoveIndex, RemoveSort
    // Properties:  AllowNew, AllowEdit, AllowRemove, IsSorted, 
    //     SortDirection, SortProperty, SupportsChangeNotification, SupportsSearching, 
    //     SupportsSorting

    //Events: ListChanged

    [DebuggerDisplay("Count = {Count}")]
    public class BindingDictionary<TKey, TValue> : ObservableSortedDictionary<TKey, TValue>, IBindingList, IBindingListView
        where TKey : struct
        where TValue : new()
    {
        /// <summary>
        /// Cleared by the constructor when TKey cannot be incremented through dynamic. That turns
        /// off both AllowNew and CanAddNew.
        /// </summary>
        private bool _allowNew = true;
        /// <summary>
        /// Last string assigned through the Filter setter; null when no filter is set.
        /// </summary>
        private string filter_;

        /// <summary>
        /// The comparer orders pairs in the base. The probe below adds one to default(TKey) through
        /// dynamic. For int, 0 becomes 1 and new keys stay allowed. A type with no ++ operator
        /// throws at run time, and a result equal to the default is treated the same way; both end
        /// in the catch.
        /// </summary>
        public BindingDictionary(IComparer<KeyValuePair<TKey, TValue>> comparer)
            : base(comparer)
        {
            // make sure the key type can be incremented to create new keys
            try
            {
                dynamic key = default(TKey);
                key++;
                if (key == default(TKey))
                    throw new Exception();
            }
            catch
            {
                _allowNew = false;
            }
        }

        protected virtual void OnListChanged(ListChangedEventArgs args)
        {
            if (ListChanged != null)
                ListChanged(this, args);
        }

        /// <summary>
        /// Reset carries -1 because no single position applies, and Move passes the new position
        /// before the old one. The base call runs first, so CollectionChanged handlers learn of the
        /// change before ListChanged handlers.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            ListChangedEventArgs e = null;
            int newIndex = args.NewStartingIndex;
            int oldIndex = args.OldStartingIndex;
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    e = new ListChangedEventArgs(ListChangedType.ItemAdded, newIndex);
                    break;
                case NotifyCollectionChangedAction.Move:
                    e = new ListChangedEventArgs(ListChangedType.ItemMoved, newIndex, oldIndex);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    e = new ListChangedEventArgs(ListChangedType.ItemDeleted, oldIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    e = new ListChangedEventArgs(ListChangedType.ItemChanged, newIndex);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    e = new ListChangedEventArgs(ListChangedType.Reset, -1);
                    break;
            }

            base.OnCollectionChanged(args);

            OnListChanged(e);
        }

        protected override void OnPropertyChanged( string name )
        {
            base.OnPropertyChanged( name );
        }

        public override bool CanAddNew
        {
            get { return _allowNew; }
        }

        public void AddIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Uses one above the largest existing key, or one above default(TKey) when the dictionary
        /// is empty. For int keys, an empty dictionary gets key 1, and a list loaded as keys 0, 1,
        /// 2 gets key 3. A default-constructed TValue is stored under that key, then the stored
        /// pair is read back and returned boxed.
        /// </summary>
        public override object AddNew()
        {
            // Create the key (one above the current maximum, so it is unique)
            dynamic key = _keyedEntryCollection.Count == 0 ? default(TKey) : _keyedEntryCollection.Max(x => x.Key);
            key++;

            // Create and add an entry
            TKey k = (TKey)key;
            Add(k, new TValue());

            // Return the newly created added item
            KeyValuePair<TKey, TValue> entry;
            TKey nAdd = (TKey)key;
            GetIndexAndEntryForKey(nAdd, out entry);
            return entry;
        }

        public bool AllowEdit
        {
            get { return true; }
        }

        public bool AllowNew
        {
            get { return _allowNew; }
        }

        public bool AllowRemove
        {
            get { return true; }
        }

        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotImplementedException();
        }

        public int Find(PropertyDescriptor property, object key)
        {
            throw new NotImplementedException();
        }

        public bool IsSorted
        {
            get { throw new NotImplementedException(); }
        }

        public event ListChangedEventHandler ListChanged;

        public void RemoveIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        public void RemoveSort()
        {
            throw new NotImplementedException();
        }

        public ListSortDirection SortDirection
        {
            get { throw new NotImplementedException(); }
        }

        public PropertyDescriptor SortProperty
        {
            get { throw new NotImplementedException(); }
        }

        public bool SupportsChangeNotification
        {
            get { return true; }
        }

        public bool SupportsSearching
        {
            get { return false; }
        }

        public bool SupportsSorting
        {
            get { return false; }
        }

        /// <summary>
        /// Casts the boxed pair, so any other type throws InvalidCastException. The pair is stored
        /// through AddEntry, and the method returns the position that GetIndexAndEntryForKey
        /// reports for its key.
        /// </summary>
        public int Add(object value)
        {
            var entry = (KeyValuePair<TKey, TValue>)value;
            AddEntry(entry.Key,entry.Value);
            KeyValuePair<TKey, TValue> pair;
            return GetIndexAndEntryForKey(entry.Key, out pair);
        }

        /// <summary>
        /// Only the key is compared, so a pair with an existing key but a different value still
        /// counts as contained.
        /// </summary>
        bool IList.Contains(object value)
        {
            var entry = (KeyValuePair<TKey, TValue>) value;
            return _keyedEntryCollection.Contains(entry.Key);
        }

        /// <summary>
        /// Null gives -1. Any other value is located by its pair's key, so the value part plays no
        /// role.
        /// </summary>
        public int IndexOf(object value)
        {
            if (value == null)
                return -1;

            KeyValuePair<TKey, TValue> pair;
            return GetIndexAndEntryForKey(((KeyValuePair<TKey, TValue>) value).Key, out pair);
        }

        public void Insert(int index, object value)
        {
            throw new NotImplementedException();
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        void IList.Remove(object value)
        {
            var entry = (KeyValuePair<TKey, TValue>) value;
            Remove(entry.Key);
        }

        object IList.this[int index]
        {
            // An index outside 0..Count-1 returns null instead of throwing. Otherwise the key at
            // that position is used to fetch the stored pair.
            get
            {
                // just return copy as value
                if (0 > index || index >= _keyedEntryCollection.Count)
                    return null;

                KeyValuePair<TKey, TValue> entry;
                GetIndexAndEntryForKey(_keyedEntryCollection[index].Key, out entry);
                return entry;
            }
            // An out-of-range index adds the pair under its own key. An in-range index keeps the
            // key already at that position and replaces only its value, ignoring the supplied
            // pair's key.
            set
            {
                var entry = (KeyValuePair<TKey, TValue>)value;
                if (0 > index || index >= _keyedEntryCollection.Count)
                    Add(entry.Key, entry.Value);
                else
                    SetEntry(_keyedEntryCollection[index].Key, entry.Value);
            }
        }
        
        public string Filter
        {
            get
            {
                return filter_;
            }

            set
            {
                // Assigning an unchanged value does nothing. A new non-empty string is stored and
                // then must hold exactly one name = value clause, with optional brackets round the
                // name and quotes round the value.
                if (value != filter_)
                {
                    filter_ = value;
                    if (!string.IsNullOrEmpty(filter_))
                    {
                        // Example: "[Status] = 'Open'" gives one match and is accepted. "A = 'x'
                        // AND B = 'y'" gives two matches and throws the multi-column error, and
                        // text with no '=' gives none and throws the format error.
                        var statements = Regex.Matches( filter_, @"\[?([\w ]+)\]? ?[=] ?'?([\w|/: ]+)'?", RegexOptions.Singleline );
                        if ( statements.Count == 0 )
                            throw new ArgumentException( "Filter is not in the format: propName = 'value'." );
                        else if (statements.Count > 1 )
                            throw new ArgumentException("Multi-column filtering is not implemented.");
                    }
                }
            }
        }

        public ListSortDescriptionCollection SortDescriptions
        {
            get;
        }

        public bool SupportsAdvancedSorting
        {
            get { return false; }
        }

        public bool SupportsFiltering
        {
            get
            {
                return true;
            }
        }

        public void ApplySort(ListSortDescriptionCollection sorts)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Assigning null goes through the Filter setter, which stores it without running the
        /// format check.
        /// </summary>
        public void RemoveFilter()
        {
            if (Filter != null)
                Filter = null;
        }

    }
}
