using System;

namespace WorkScheduler.Base.Common.Auxiliary
{
    /// <summary>
    /// A class implements a more robust disposable pattern.
    /// This class is an implementation of disposable pattern. It's non-thread safe.
    /// </summary>
    public class Disposable : IDisposable
    {
        /// <summary>
        /// Runs only when Dispose was never called; it skips DisposingCore, so managed objects are
        /// left alone.
        /// </summary>
        ~Disposable()
        {
            Dispose(false);
        }

        /// <summary>executes the job define in DisposingCore</summary>
        public void Dispose()
        {
            Dispose(true);

            // take this object off the finalization queue
            // and prevent finalization code from executing a second time
            GC.SuppressFinalize(this);
        }

        private bool _disposed;

        /// <summary>This method is used for externally executing additional code during this.Disposed method call.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                // Only on an explicit Dispose, because other managed objects may already be
                // finalized during finalization.
                DisposingCore();
            }
            DisposeCore();

            _disposed = true;
        }

        /// <summary>This method is used for externally executing additional code during this.Disposed method call.</summary>
        protected virtual void DisposingCore()
        {
        }
        /// <summary>
        /// Runs on both Dispose and finalization; it is meant for unmanaged cleanup only.
        /// </summary>
        protected virtual void DisposeCore()
        {

        }
    }
}
