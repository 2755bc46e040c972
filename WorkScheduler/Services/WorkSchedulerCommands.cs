using System.Windows.Input;

namespace WorkScheduler.Services
{
    public static class WorkSchedulerCommands
    {
        /// <summary>
        /// Quits the program (the main window closes instead of hiding).
        /// </summary>
        public static RoutedUICommand QuitWindow { get; } = new("Quit", nameof(QuitWindow), typeof(WorkSchedulerCommands));
    }
}
