using System.Windows;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Util
{
    public static class ExcHandler
    {
        /// <summary>
        /// Logs the exception and shows its message on the UI thread.
        /// </summary>
        public static void ShowException(this Exception exc)
        {
            if (exc == null) return;
            try
            {
                SimpleIoc.Default.GetInstance<ILogProvider>().Error(exc);
            }
            catch (InvalidOperationException)
            {
                // no log provider registered yet
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() => MessageBox.Show(exc.Message, "WorkScheduler", MessageBoxButton.OK, MessageBoxImage.Error));
        }
    }
}
