/*
 * Export provider that receives a data-supplying delegate and a start date for week and month, so
 * it can fetch current lists later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WorkScheduler.Base.Common.Auxiliary;

namespace WorkScheduler.Base.Interface
{
    public interface IExportProviderRefreshData : IExportProvider
    {
        void SetRefreshWeekFunction(Func<IList> getData, DateTime start);

        void SetRefreshMonthFunction(Func<IList> getData, DateTime start);
    }
}
