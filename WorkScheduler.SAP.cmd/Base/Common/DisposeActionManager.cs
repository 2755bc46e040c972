/*
 * Wraps one action as an IDisposable and runs it on the first Dispose call; later calls do
 * nothing. The constructor rejects a null action.
 */
using System;

namespace WorkScheduler.Base.Common
{
    public sealed class DisposeActionManager : IDisposable
    {
        private readonly Action _disposeAction;
        private           bool   _disposed;

        public DisposeActionManager(Action disposeAction)
        {
            _disposeAction = disposeAction ?? throw new ArgumentNullException(nameof(disposeAction));
            _disposed = false;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // The flag is set only after the action returns, so if the action throws, the next
            // Dispose runs it again.
            _disposeAction.Invoke();
            _disposed = true;
        }
    }
}
