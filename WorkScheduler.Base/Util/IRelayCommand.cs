using System.Windows.Input;

namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// A command whose availability can be queried again on request.
    /// </summary>
    public interface IRelayCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }
}
