/*
 * Read-only exportable time entry with its type, caption, From, Till and Duration, integer cost
 * unit and task values with captions, a home-office flag, and comment-free cloning.
 */
using System;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Base.Interface
{
    public interface IExportItem
    {
        TimeItemTypes Type { get; }
        string Caption { get; }
        DateTime From { get; }
        DateTime Till { get; }
        TimeSpan Duration { get; }
        int CostUnit { get; }
        string CostUnitCaption { get; }
        int Task { get; }
        string TaskCaption { get; }
        bool HomeOffice { get; }
        IExportItem CloneWithoutComment();
    }
}
