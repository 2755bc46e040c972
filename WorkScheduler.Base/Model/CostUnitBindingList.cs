using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// The cost units kept sorted by their Key; the default view is sorted by Description.
    /// </summary>
    public class CostUnitBindingList : ObservableSortedKeyedCollection<int, CostUnit>
    {
        public CostUnitBindingList()
            : base(Comparer<int>.Default, EqualityComparer<int>.Default)
        {
        }

        protected override int GetKeyForItem(CostUnit item) => item.Key;

        public static CostUnitBindingList CreateWithSorting()
        {
            CostUnitBindingList costUnits = new();
            try
            {
                SortDefaultView(costUnits);
            }
            catch (System.IO.FileNotFoundException)
            {
                // A host without WPF (a test host) shows no view to sort.
            }
            return costUnits;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SortDefaultView(CostUnitBindingList costUnits)
        {
            // Only the default view is sorted by Description; the collection stays ordered by Key.
            CollectionViewSource.GetDefaultView(costUnits).SortDescriptions.Add(new SortDescription(nameof(CostUnit.Description), ListSortDirection.Ascending));
        }

        /// <summary>
        /// A sorted list of the active cost units of the given ones.
        /// </summary>
        public static CostUnitBindingList CreateActiveWithSorting(KeyedCollection<int, CostUnit> costUnits)
        {
            var active = CreateWithSorting();
            foreach (var costUnit in costUnits.Where(x => !x.Inactive))
                active.Add(costUnit);
            return active;
        }
    }
}
