/*
 * Extends KeyedCollection so that each insert, replace, removal and clear raises CollectionChanged
 * after the base has applied it, letting handlers read the updated contents. Replace and Remove
 * events carry the item that was there before, captured ahead of the base call. PropertyChanged is
 * raised only when a subclass calls OnPropertyChanged, which nothing in this class does.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;

/*
The ObservableKeyedCollection class support INotifyCollectionChanged and
INotifyPropertyChanged.

ObservableSortedKeyedCollection also:
    - sorts on insert (using binary search)
 */
namespace WorkScheduler.Base.Service
{
    [DebuggerDisplay("Count = {Count}")]
    public abstract class ObservableKeyedCollection<TKey, TItem> :
        KeyedCollection<TKey, TItem>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        protected ObservableKeyedCollection()
            : base()
        {
        }

        protected ObservableKeyedCollection( IEqualityComparer<TKey> comparer )
            : base( comparer )
        {
        }

        protected ObservableKeyedCollection( IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold )
            : base( comparer, dictionaryCreationThreshold )
        {
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // Reset carries no items or index, since the whole contents are gone.
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Add, item, index ) );
        }

        protected override void SetItem(int index, TItem item)
        {
            // Captured before the base call overwrites it, so the event can report both the new
            // and the old item.
            TItem oldItem = this[index];
            base.SetItem( index, item );
            // A set is reported as Replace. The binding subclasses therefore forward it as
            // ItemChanged.
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Replace, item, oldItem, index ) );
        }

        protected override void RemoveItem(int index)
        {
            // Read before removal, because afterwards that index holds the next item or is out of
            // range.
            TItem item = this[index];
            base.RemoveItem(index);
            OnCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Remove, item, index ) );
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// Virtual so the binding subclasses can also turn each change into a ListChanged event.
        /// </summary>
        protected virtual void OnCollectionChanged( NotifyCollectionChangedEventArgs args )
        {
            CollectionChanged?.Invoke( this, args );
        }
        protected virtual void OnPropertyChanged( string name )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( name ) );
        }

    } // ObservableKeyedCollection<TKey, TItem>
}
