/*
 * Adapts an ObservableSortedKeyedCollection to IBindingList, so a list-binding control sees items
 * kept in key order. Changes reported by the base are converted from NotifyCollectionChangedAction
 * to ListChangedEventArgs and raised as ListChanged after CollectionChanged. The object-typed
 * IList members cast to TValue and route through Collection<TValue>. Inserts therefore still reach
 * the sorted InsertItem override and land at the key's position, not the requested one. Subclasses
 * define new rows through GetNewItem.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;

namespace WorkScheduler.Base.Service
{
    // Methods:  AddIndex, AddNew, ApplySort, Find, RemoveIndex, RemoveSort
    // Properties:  AllowNew, AllowEdit, AllowRemove, IsSorted, 
    //     SortDirection, SortProperty, SupportsChangeNotification, SupportsSearching, 
    //     SupportsSorting

    //Events: ListChanged

    [System.Diagnostics.DebuggerDisplay( "Count = {Count}" )]
    public abstract class BindingSortedKeyedCollection<TKey, TValue> : ObservableSortedKeyedCollection<TKey, TValue>, IBindingList
        where TKey : struct
        where TValue : new()
    {
        /// <summary>
        /// Only initialised here, so AllowNew always reports true for this class.
        /// </summary>
        private bool _allowNew = true;

        /// <summary>
        /// The first comparer orders keys for sorted insertion; the equality comparer is passed on
        /// for key lookup.
        /// </summary>
        public BindingSortedKeyedCollection(IComparer<TKey> comparer, IEqualityComparer<TKey> equalityComparer)
            : base( comparer, equalityComparer )
        {
        }

        /// <summary>
        /// The base runs first so CollectionChanged precedes ListChanged. Reset reports index -1,
        /// and Move passes new then old position.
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

            base.OnCollectionChanged( args );

            this.OnListChanged(e);
        }

        protected virtual void OnListChanged(ListChangedEventArgs args)
        {
            if (ListChanged != null)
                ListChanged(this, args);
        }

        protected abstract TValue GetNewItem();

        public void AddIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The new item lands where its key sorts, raising ItemAdded with that position before the
        /// item is returned.
        /// </summary>
        public object AddNew()
        {
            TValue item = GetNewItem();
            base.Add(item);
            return item;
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

        #region IList implementation

        /// <summary>
        /// The position is read back with IndexOf after insertion because the sorted insert can
        /// place the item anywhere, not only at the end.
        /// </summary>
        public int Add(object value)
        {
            var item = (TValue)value;
            base.Add(item);
            return base.IndexOf(item);
        }

        /// <summary>
        /// Looks the item's key up in the key dictionary, so containment is by key, not by
        /// instance.
        /// </summary>
        bool IList.Contains(object value)
        {
            var key = GetKeyForItem( (TValue)value );
            return Dictionary.ContainsKey( key );
        }

        public int IndexOf(object value)
        {
            if (value == null)
                return -1;

            return base.IndexOf((TValue)value);
        }

        /// <summary>
        /// The index reaches InsertItem but is discarded there, and the item goes to its sorted
        /// position. Example: with keys 10 and 30, Insert(0, item keyed 20) places it at index 1.
        /// </summary>
        public void Insert(int index, object value)
        {
            base.Insert(index, (TValue)value);
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// The cast selects Collection&lt;TValue&gt;.Remove(TValue) over
        /// KeyedCollection.Remove(TKey), so removal is by item equality.
        /// </summary>
        void IList.Remove(object value)
        {
            var item = (TValue)value;
            ((Collection<TValue>)this).Remove(item);
        }

        /// <summary>
        /// The cast forces the positional indexer instead of KeyedCollection's key lookup, which an
        /// int TKey would otherwise select. Setting raises ItemChanged through SetItem.
        /// </summary>
        object IList.this[int index]
        {
            get
            {
                // just return copy as value
                return ((Collection<TValue>)this)[index];
            }
            set
            {
                ((Collection<TValue>)this)[index] = (TValue)value;
            }
        }

        #endregion
    }
}
