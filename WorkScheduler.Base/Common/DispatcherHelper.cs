using System.Threading.Tasks;
using System.Windows.Threading;

namespace WorkScheduler.Base.Common
{
    /// <summary>
    /// Runs actions on the UI thread, the one that called Initialize.
    /// </summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Scheduler of the UI thread, for continuations; set by InitializeScheduler.
        /// </summary>
        public static TaskScheduler UIScheduler { get; private set; }

        public static void Initialize()
        {
            UIDispatcher ??= Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Needs the synchronisation context of the running UI thread.
        /// </summary>
        public static void InitializeScheduler()
        {
            UIScheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        public static bool CheckOnDispatcherThread() => UIDispatcher == null || UIDispatcher.CheckAccess();

        /// <summary>
        /// Runs the action at once on the UI thread, else queues it there and returns.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (action == null) return;
            if (CheckOnDispatcherThread())
                action();
            else
                UIDispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void CheckInvokeOnUI(Action action)
        {
            if (action == null) return;
            if (CheckOnDispatcherThread())
                action();
            else
                UIDispatcher.Invoke(action);
        }
    }
}
