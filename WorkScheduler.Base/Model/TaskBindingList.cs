/*
 * Observable, sorted, keyed collection of Task items, keyed by each task's Key, with helpers that
 * pick a starting task key.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Model {
    public class TaskBindingList : ObservableSortedKeyedCollection<int, Task> {
        public TaskBindingList()
            : base(Comparer<int>.Default, EqualityComparer<int>.Default) {
        }

        protected override int GetKeyForItem(Task item) {
            return item.Key;
        }

        /// <summary>
        /// The Description sort is added to the default collection view, so it affects views of
        /// this list, not the collection's own key order.
        /// </summary>
        static public TaskBindingList CreateWithSorting() {
            TaskBindingList tasks = new();
            var view = CollectionViewSource.GetDefaultView(tasks);
            view.SortDescriptions.Add(new SortDescription("Description", ListSortDirection.Ascending));
            return tasks;
        }

        /// <summary>
        /// Active tasks come first because false sorts before true, and the lowest Key wins among
        /// them. Throws InvalidOperationException when the list is empty.
        /// </summary>
        public int GetFirstKey() => this.OrderBy(x=>x.Inactive).ThenBy(x => x.Key).First().Key;

        /// <summary>
        /// Returns null when the list is empty or every task is inactive.
        /// </summary>
        public int? GetFirstActiveKey() => this.OrderBy(x => x.Key).FirstOrDefault(x => ! x.Inactive)?.Key;
    } // class
} // Base.Model
