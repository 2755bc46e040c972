/*
 * Declares two overloads setting a nullable remaining effort, keyed by cost unit and task as
 * strings or as Guids.
 */
using System;

namespace WorkScheduler.Base.Interface
{
    public interface ICostUnitProviderRemainingEffort
    {
        void SetRemainingEffort(string costUnit, string task, long? remainingEffort);

        void SetRemainingEffort(Guid costUnitId, Guid taskId, long? remainingEffort);
    }
}
