/*
 * Wraps an asynchronous delegate as a WPF command that blocks its own re-entry. Execute sets a
 * busy flag and asks the views to query CanExecute again, then awaits the delegate. Any exception
 * goes to ExcHandler.ShowException, and the flag is finally cleared with a second re-query. The
 * AsyncCommands factory adapts a parameterless Func<Task> by dropping the token.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// A command that runs an asynchronous action; it cannot run again while the action runs.
    /// </summary>
    public class AsyncCommand : IRelayCommand
    {
        private readonly Func<CancellationToken, Task> command_;
        private bool isExecuting_;

        public AsyncCommand(Func<CancellationToken, Task> command)
        {
            command_ = command ?? throw new ArgumentNullException(nameof(command));
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandRequery.Add(value);
            remove => CommandRequery.Remove(value);
        }

        public void RaiseCanExecuteChanged() => CommandRequery.Invalidate();

        public virtual bool CanExecute(object? parameter) => !isExecuting_;

        /// <summary>
        /// Returns to the caller at the first incomplete await. Failures of the action are shown
        /// through ExcHandler instead of escaping this async void method.
        /// </summary>
        public async void Execute(object parameter)
        {
            if (!CanExecute(parameter)) return;

            isExecuting_ = true;
            RaiseCanExecuteChanged();
            try
            {
                // The action always receives CancellationToken.None, so nothing in this class can
                // cancel it.
                await command_(CancellationToken.None);
            }
            catch (Exception exc)
            {
                ExcHandler.ShowException(exc);
            }
            finally
            {
                isExecuting_ = false;
                RaiseCanExecuteChanged();
            }
        }
    }

    public static class AsyncCommands
    {
        public static IRelayCommand Create(Func<Task> execute)
        {
            ArgumentNullException.ThrowIfNull(execute);
            return new AsyncCommand(_ => execute());
        }

        public static IRelayCommand Create(Func<Task> execute, Func<bool> canExecute)
        {
            ArgumentNullException.ThrowIfNull(execute);
            return new AsyncCanCommand(_ => execute(), canExecute);
        }
    }
}
