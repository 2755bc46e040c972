/*
 * Implements both the plugin and log-provider interfaces under the fixed plugin name FileLogger,
 * with a settable minimum log level; each Write method accepts its message or exception and
 * returns without acting on it.
 */
using System;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Plugin.Logging
{
    public class FileLogger : IPlugin, ILogProvider
    {
        public string PluginName { get; } = "FileLogger";

        #region ILogProvider members

        public LogLevel MinLogLevel { get; set; }

        public void WriteTrace(string message)
        {
        }

        public void WriteDebug(string message)
        {
        }

        public void WriteWarning(string message)
        {
        }

        public void WriteError(string message)
        {
        }

        public void WriteError(Exception exc)
        {
        }

        #endregion
    }
}
