/*
 * Forwards each logging call unchanged to the single ILogProvider given at construction. The
 * caller attributes fill in the member name, file path and line number at the call site, so the
 * provider records where the log call was made rather than this wrapper.
 */
using System.Runtime.CompilerServices;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// The older logging calls (WriteTrace, WriteDebug, WriteError), passed on to the current
    /// <see cref="ILogProvider"/>.
    /// </summary>
    public class LogProviderProxy
    {
        private readonly ILogProvider logProvider_;

        public LogProviderProxy(ILogProvider logProvider)
        {
            logProvider_ = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
        }

        public void WriteTrace(string message, [CallerMemberName] string memberName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0)
            => logProvider_.Trace(message, memberName, filePath, lineNumber);

        public void WriteDebug(string message, [CallerMemberName] string memberName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0)
            => logProvider_.Debug(message, memberName, filePath, lineNumber);

        /// <summary>
        /// Errors pass only the exception on, with no caller information.
        /// </summary>
        public void WriteError(Exception exc) => logProvider_.Error(exc);
    }
}
