/*
 * Adapts an ObservableKeyedCollection of items to IBindingList so that list-binding controls can
 * show and edit it. Each change the base reports is converted from a NotifyCollectionChangedAction
 * to a ListChangedEventArgs and raised as ListChanged after CollectionChanged. The object-typed
 * IList members cast their argument to TValue and route through the Collection<TValue> members. As
 * a result every insert, set and removal still passes through the base overrides that raise the
 * events. Subclasses decide what a new row is by implementing GetNewItem.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;

namespace WorkScheduler.Base.Service
{
    // Methods:  AddIndex, AddNew, ApplySort, Find, RemoveIndex, RemoveSort
    // Properties:  AllowNew, AllowEdit, AllowRemove, IsSorted, 
    //     SortDirection, SortProperty, SupportsChangeNotification, SupportsSearching, 
    //     SupportsSorting

    //Events: ListChanged

    [DebuggerDisplay( "Count = {Count}" )]
    public abstract class BindingKeyedCollection<TKey, TValue> : ObservableKeyedCollection<TKey, TValue>, IBindingList
        where TKey : struct
        where TValue : new()
    {
        /// <summary>
        /// Only initialised here, so AllowNew always reports true for this class.
        /// </summary>
        private bool _allowNew = true;

        public BindingKeyedCollection(IEqualityComparer<TKey> comparer)
            : base(comparer)
        {
        }

        /// <summary>
        /// Reset carries index -1 because no single position applies, and Move passes the new
        /// position first. Calling the base first means CollectionChanged listeners are told before
        /// ListChanged listeners.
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

            OnListChanged(e);
        }

        protected virtual void OnListChanged(ListChangedEventArgs args)
        {
            if (ListChanged != null)
                ListChanged(this, args);
        }

        /// <summary>
        /// Supplies the item that AddNew inserts. Its key, taken through GetKeyForItem, must not
        /// already be present, or KeyedCollection throws ArgumentException.
        /// </summary>
        protected abstract TValue GetNewItem();

        public void AddIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adding goes through InsertItem, so the new row raises ItemAdded before the item is
        /// handed back to the binding source.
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
        /// Returns the item's position as found afterwards by IndexOf, which compares items rather
        /// than keys.
        /// </summary>
        public int Add(object value)
        {
            var item = (TValue)value;
            base.Add(item);
            return base.IndexOf(item);
        }

        /// <summary>
        /// Tests by key, so any item whose key is already present counts as contained, even a
        /// different instance.
        /// </summary>
        bool IList.Contains(object value)
        {
            var key = GetKeyForItem( (TValue)value );
            return Contains( key );
        }

        public int IndexOf(object value)
        {
            if (value == null)
                return -1;

            return base.IndexOf((TValue)value);
        }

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
        /// The cast selects Collection&lt;TValue&gt;.Remove(TValue) rather than
        /// KeyedCollection.Remove(TKey). The item is therefore found by equality and removed
        /// through RemoveItem.
        /// </summary>
        void IList.Remove(object value)
        {
            var item = (TValue)value;
            ((Collection<TValue>)this).Remove(item);
        }

        /// <summary>
        /// Casting to Collection&lt;TValue&gt; forces the positional indexer. Without the cast,
        /// when TKey is int, this[index] would resolve to KeyedCollection's lookup by key. Setting
        /// goes through SetItem and therefore raises ItemChanged.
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
