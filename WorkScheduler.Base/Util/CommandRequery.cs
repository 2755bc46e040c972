using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// The commands' availability follows WPF's CommandManager once a view has subscribed to a
    /// command; without a view (a service or test host) nothing needs to be queried again.
    /// </summary>
    internal static class CommandRequery
    {
        private static bool subscribed_;

        public static void Add(EventHandler handler)
        {
            subscribed_ = true;
            CommandManager.RequerySuggested += handler;
        }

        public static void Remove(EventHandler handler) => CommandManager.RequerySuggested -= handler;

        public static void Invalidate()
        {
            if (subscribed_)
                InvalidateRequerySuggested();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvalidateRequerySuggested() => CommandManager.InvalidateRequerySuggested();
    }
}
