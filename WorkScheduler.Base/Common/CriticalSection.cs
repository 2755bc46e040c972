namespace WorkScheduler.Base.Common
{
    /// <summary>
    /// A reader/writer lock whose locks are released by disposing them.
    /// </summary>
    public class CriticalSection
    {
        private readonly ReaderWriterLockSlim lock_ = new(LockRecursionPolicy.SupportsRecursion);

        public IDisposable GetReadLock()
        {
            lock_.EnterReadLock();
            return new DisposeActionManager(lock_.ExitReadLock);
        }

        public IDisposable GetWriteLock()
        {
            lock_.EnterWriteLock();
            return new DisposeActionManager(lock_.ExitWriteLock);
        }
    }
}
