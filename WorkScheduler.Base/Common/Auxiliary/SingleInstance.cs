using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using WorkScheduler.Base.Common.InterprocessCommunication;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Service;
  
namespace WorkScheduler.Base.Common.Auxiliary
{
    // ReSharper disable once ClassNeverInstantiated.Global

    /// <summary>
    /// This class checks to make sure that only one instance of 
    /// this application is running at a time.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private const string Delimiter = ":";
        private const string ChannelName = "SingleInstanceCommunication";

        private static Mutex singleInstanceMutex_;
        private static NamedPipeServer namedPipeServer_;

        /// <summary>
        /// Checks if the instance of the application attempting to start is the first instance. 
        /// If not, activates the first instance.
        /// </summary>
        /// <returns>True if this is the first instance of the application.</returns>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // The user name scopes the mutex and pipe per user, e.g. "App" for user "u1" gives
            // "App:u1" and "App:u1:SingleInstanceCommunication".
            var identifier = uniqueName + Delimiter + Environment.UserName;
            var channelName = identifier + Delimiter + ChannelName;
            // The first element is the executable path, so the running instance receives it ahead
            // of the real arguments.
            var commandLineArgs = Environment.GetCommandLineArgs();

            // create mutex based on unique application Id to check if this is the first instance of the application. 
            singleInstanceMutex_ = new Mutex(true, identifier, out var firstInstance);
            Console.WriteLine($"firstInstance: {firstInstance}");
            // The mutex is requested as owned at creation; firstInstance is false when another
            // process of this user already holds the name. It stays in the field until Cleanup.
            if (firstInstance)
            {
                CreateRemoteService(channelName);
            }
            else
            {
                SignalFirstInstance(channelName, commandLineArgs);
            }

            return firstInstance;
        }

        public static void Cleanup()
        {
            if (singleInstanceMutex_ != null)
            {
                singleInstanceMutex_.Close();
                singleInstanceMutex_ = null;
            }

            if (namedPipeServer_ != null)
            {
                namedPipeServer_.Dispose();
            }
        }

        private static void CreateRemoteService(string channelName)
        {
            namedPipeServer_ = new NamedPipeServer(channelName);
            namedPipeServer_.NewRequest += (s, e) =>
            {
                try
                {
                    Console.WriteLine($"Request [{s}]: {e.Request}");

                    if (Application.Current is TApplication app)
                    {
                        // The separator is the literal backslash-r-backslash-n text, not a line
                        // break, and must match SignalFirstInstance; an argument containing that
                        // text splits in two.
                        var args = e.Request.Split("\\r\\n");
                        // Runs the callback on the app's dispatcher thread and waits, so the
                        // response is set only after it returns.
                        app.Dispatcher.Invoke(() => app.SignalExternalCommandLineArgs(args));
                        e.Response = "Ok";
                    }
                    else
                    {
                        e.Response = "Not Found";
                    }
                }
                catch (Exception exc)
                {
                    // track errors as needed. 
                    SimpleIoc.Default.GetInstance<ILogProvider>().Error(exc);
                    e.Response = exc.ToString().Replace(Environment.NewLine, "\\r\\n");
                }

                Console.WriteLine($"Response [{s}]: {e.Response}");
            };
        }

        private static void SignalFirstInstance(string channelName, IList<string> args)
        {
            var pipeClient = new NamedPipeClient(channelName);
            var message = string.Join("\\r\\n", args);
            pipeClient.SendRequest(message);

            Console.WriteLine("Sending request: " + message);
        }
    }
}
