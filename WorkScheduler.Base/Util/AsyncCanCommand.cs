/*
 * Adds a caller-supplied predicate to AsyncCommand, so the command can run only when both the
 * predicate and the base check allow it.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace WorkScheduler.Base.Util;

public class AsyncCanCommand : AsyncCommand
{
    #region Fields

    private readonly Func<bool> canCommand_;

    #endregion

    #region Constructors

    public AsyncCanCommand(Func<CancellationToken, Task> command, Func<bool> canCommand)
        : base(command)
    {
        // A null predicate fails at construction rather than at the first CanExecute call.
        canCommand_ = canCommand ?? throw new ArgumentNullException(nameof(canCommand));
    }

    #endregion

    #region Methods

    public override bool CanExecute(object? parameter)
    {
        // The predicate runs first, and when it is false the base check is skipped.
        return canCommand_.Invoke() && base.CanExecute(parameter);
    }

    #endregion
}
