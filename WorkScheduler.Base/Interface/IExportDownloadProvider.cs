using System;
using System.Collections.Generic;

namespace WorkScheduler.Base.Interface
{
    /// <summary>
    ///     Read priviously exported items to fill up week/month.
    /// </summary>
    public interface IExportDownloadProvider : IExportProvider
    {
        /// <summary>
        /// Gives back entries already exported around the date, so a week or month can be filled in
        /// from them.
        /// </summary>
        IEnumerable<EntryRef> GetExportedItems(DateTime date);
    }
}
