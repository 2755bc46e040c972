/*
 * Holds ReadOnlyBinding items and, when built with a target object, connects each newly added
 * binding to that target by calling SetupTargetBinding from a collection-changed handler.
 */
using System.Collections.Specialized;
using System.Windows;

namespace WorkScheduler.Base.Common
{
    public sealed class ReadOnlyBindingCollection : FreezableCollection<ReadOnlyBinding>
    {
        /// <summary>
        /// No handler is subscribed here, so this collection sets up no added bindings and
        /// TargetObject stays null.
        /// </summary>
        public ReadOnlyBindingCollection()
        {
        }

        public ReadOnlyBindingCollection(DependencyObject targetObject)
        {
            TargetObject = targetObject;
            ((INotifyCollectionChanged)this).CollectionChanged += CollectionChanged;
        }

        public DependencyObject TargetObject { get; private set; }

		private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add actions are handled; other actions, such as Replace or Reset, trigger no
            // setup.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (var binding in e.NewItems)
                {
	                ((ReadOnlyBinding)binding).SetupTargetBinding(TargetObject);
                }
            }
        }
    }
}
