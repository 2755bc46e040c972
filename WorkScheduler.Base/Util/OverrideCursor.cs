using System.Windows.Input;
using System.Windows.Threading;
using WorkScheduler.Base.Common;

namespace WorkScheduler.Base.Util
{
    public static class OverrideCursor
    {
        /// <summary>
        /// Shows the wait cursor until the result is disposed. With forceUpdate the cursor is drawn
        /// at once, before the caller's work blocks the UI thread.
        /// </summary>
        public static IDisposable ShowWaitCursor(bool forceUpdate = true)
        {
            Cursor previous = null;
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                previous = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                if (forceUpdate)
                    Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
            });
            return new DisposeActionManager(() => DispatcherHelper.CheckInvokeOnUI(() => Mouse.OverrideCursor = previous));
        }
    }
}
