/*
 * Commands that carry a display name, returned by ToString, and pass their parameter to the
 * action. The generic form wraps typed delegates into object delegates that convert the parameter
 * with RelayCommand<T>.Convert, so CanExecute and Execute apply the same conversion. Re-queries go
 * through CommandRequery.
 */
using System.Windows.Input;

namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// A named command that runs an action with its parameter.
    /// </summary>
    public class DelegateCommand : IRelayCommand
    {
        private readonly Action<object> execute_;
        private readonly Func<object, bool> canExecute_;

        public DelegateCommand(string name, Action<object> execute)
            : this(name, execute, null)
        {
        }

        public DelegateCommand(string name, Action<object> execute, Func<object, bool> canExecute)
        {
            Name = name;
            execute_ = execute ?? throw new ArgumentNullException(nameof(execute));
            // A null predicate means the command can always run.
            canExecute_ = canExecute;
        }

        public string Name { get; }

        public event EventHandler CanExecuteChanged
        {
            add => CommandRequery.Add(value);
            remove => CommandRequery.Remove(value);
        }

        public void RaiseCanExecuteChanged() => CommandRequery.Invalidate();

        public bool CanExecute(object parameter) => canExecute_ == null || canExecute_(parameter);

        public void Execute(object parameter)
        {
            // Execute checks CanExecute itself, so a caller that skips the check still cannot run
            // a disabled command.
            if (CanExecute(parameter))
                execute_(parameter);
        }

        public override string ToString() => Name;
    }

    /// <summary>
    /// A named command that runs an action with its parameter, converted to T.
    /// </summary>
    public class DelegateCommand<T> : DelegateCommand
    {
        public DelegateCommand(string name, Action<T> execute)
            : this(name, execute, null)
        {
        }

        public DelegateCommand(string name, Action<T> execute, Func<T, bool> canExecute)
            : base(name, p => execute(RelayCommand<T>.Convert(p)), canExecute == null ? null : p => canExecute(RelayCommand<T>.Convert(p)))
        {
            // The base constructor only sees the non-null wrapper lambda, which captures execute
            // without testing it. This check supplies the null guard for the typed action.
            ArgumentNullException.ThrowIfNull(execute);
        }
    }
}
