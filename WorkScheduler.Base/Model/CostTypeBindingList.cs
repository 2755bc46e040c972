/*
 * Stores CostType items keyed by their Guid, giving the base collection the default Guid ordering
 * and an equality comparer.
 */
using System;
using System.Collections.Generic;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Model
{
    public class CostTypeBindingList : ObservableSortedKeyedCollection<Guid, CostType>
    {
        public CostTypeBindingList() : this(EqualityComparer<Guid>.Default)
        {
        }

        /// <summary>
        /// A custom comparer changes only how keys are matched; ordering stays the default.
        /// </summary>
        public CostTypeBindingList(IEqualityComparer<Guid> comparer)
            : base(Comparer<Guid>.Default, comparer)
        {
        }

        protected override Guid GetKeyForItem(CostType item)
        {
            return item.Guid;
        }
    }
}
