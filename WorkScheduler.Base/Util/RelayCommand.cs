/*
 * Commands that run a delegate when their predicate allows it or when there is no predicate. The
 * generic form converts the object parameter to T before both CanExecute and Execute, and its
 * Convert is shared with DelegateCommand<T>. Availability changes go through CommandRequery, which
 * re-queries WPF's CommandManager only after some view has subscribed.
 */
using System.Windows.Input;

namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// A command that runs an action; the optional predicate tells whether it can run. The
    /// actions are held strongly, so keepTargetAlive changes nothing.
    /// </summary>
    public class RelayCommand : IRelayCommand
    {
        private readonly Action execute_;
        private readonly Func<bool> canExecute_;

        public RelayCommand(Action execute, bool keepTargetAlive = false)
            : this(execute, null, keepTargetAlive)
        {
        }

        public RelayCommand(Action execute, Func<bool> canExecute, bool keepTargetAlive = false)
        {
            execute_ = execute ?? throw new ArgumentNullException(nameof(execute));
            canExecute_ = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandRequery.Add(value);
            remove => CommandRequery.Remove(value);
        }

        public void RaiseCanExecuteChanged() => CommandRequery.Invalidate();

        /// <summary>
        /// The parameter is ignored; a null predicate means the command is always available.
        /// </summary>
        public bool CanExecute(object parameter) => canExecute_ == null || canExecute_();

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute_();
        }
    }

    /// <summary>
    /// A command that runs an action with its parameter, converted to T.
    /// </summary>
    public class RelayCommand<T> : IRelayCommand
    {
        private readonly Action<T> execute_;
        private readonly Func<T, bool> canExecute_;

        public RelayCommand(Action<T> execute, bool keepTargetAlive = false)
            : this(execute, null, keepTargetAlive)
        {
        }

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute, bool keepTargetAlive = false)
        {
            execute_ = execute ?? throw new ArgumentNullException(nameof(execute));
            canExecute_ = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandRequery.Add(value);
            remove => CommandRequery.Remove(value);
        }

        public void RaiseCanExecuteChanged() => CommandRequery.Invalidate();

        public bool CanExecute(object parameter) => canExecute_ == null || canExecute_(Convert(parameter));

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
                execute_(Convert(parameter));
        }

        /// <summary>
        /// Converts in order. An instance of T is returned as is, and null gives default(T), e.g. 0
        /// for int. For Nullable&lt;T&gt; the underlying type is the target. Enums are parsed from
        /// ToString(), e.g. "Monday" to DayOfWeek.Monday. Anything else goes through
        /// Convert.ChangeType, e.g. the string "5" to 5 for int. A value that cannot be parsed or
        /// changed throws from those calls.
        /// </summary>
        internal static T Convert(object parameter)
        {
            if (parameter is T value) return value;
            if (parameter == null) return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return type.IsEnum ? (T)Enum.Parse(type, parameter.ToString()) : (T)System.Convert.ChangeType(parameter, type);
        }
    }
}
