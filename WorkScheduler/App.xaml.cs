using System.Windows;
using WorkScheduler.Base.Common.Auxiliary;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Notification;
using WorkScheduler.Base.Service;

namespace WorkScheduler
{
    /// <summary>
    /// The application; a second start of the program hands its arguments to this one, which
    /// brings its window to the front.
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            return SimpleIoc.Default.GetInstance<IMessenger>().TrySend(new ActivateWindow());
        }
    }
}
