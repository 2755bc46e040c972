/*
 * Sends log messages to an ILogProvider and tags each one with a caller string built from the
 * member name, file path and line number that the compiler supplies. While a scope from
 * HistoryManager is open, every message is also pushed onto an in-memory stack. An Error written
 * inside that scope gets the recorded history placed in front of its stack text, newest entry
 * first, because a Stack enumerates from the top. Disposing the scope turns history off and clears
 * the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Common {
    /// <summary>Proxy for LogProvider</summary>
    public class LogProxy {
        /// <summary>Initializes by <paramref name="logProvider"/>.</summary>
        /// <remarks>Exception if argument is null</remarks>
        /// <param name="logProvider">The logProvider.</param>
        public LogProxy(ILogProvider logProvider) {
            // Rejects null here, so LogProvider is never null when Write forwards to it.
            LogProvider = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
        }

        /// <summary>Gets log provider. used <see cref="Write"/></summary>
        /// <value>The log provider.</value>
        public ILogProvider LogProvider { get; }

        /// <summary>Gets log level.</summary>
        /// <value>log level.</value>
        public LogLevel MinLogLevel { get => _minLogLevel; set => _minLogLevel = value; }

        private LogLevel _minLogLevel;

        /// <summary>
        /// The caller attributes are filled in at each call site, so callers pass only the message.
        /// CreateCaller turns them into a "[path:line] member" string.
        /// </summary>
        public void Trace(string message,
            [CallerMemberName] string memberName = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = 0) {
            Write(LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Trace);
        }

        public void Debug(string message,
            [CallerMemberName] string memberName = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = 0) {
            Write(LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Debug);
        }

        public void Warning(string message,
            [CallerMemberName] string memberName = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = 0) {
            Write(LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Warning);
        }

        public void Error(string message,
            [CallerMemberName] string memberName = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = 0) {
            Write(LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Error);
        }

        /// <summary>
        /// Uses the exception's Source, or "&lt;null&gt;", as the caller instead of the call site.
        /// The stack text is the exception's ToString plus one line for each Data entry.
        /// </summary>
        public void Error(Exception exc) {
            Write(
                exc.Source ?? "<null>",
                exc.Message,
                LogProxyFacade.GetStackTraceAndData(exc),
                LogLevel.Error);
        }

        /// <summary>
        /// Builds the final stack text and forwards it. Only Error entries get the history, and
        /// only while a history scope is active.
        /// </summary>
        private void Write(string caller, string message, string stack, LogLevel logLevel) {
            if (historyEnabled_) {
                if (LogLevel.Error == logLevel) {
                    // Each history line shows time, first letter of the level, and caller padded
                    // to 30. For example, a Warning becomes "   20240102 10:00:00 [W] caller... -
                    // msg". Any original stack is appended under a "StackTrace:" heading.
                    stack = "  History:" + Environment.NewLine + string.Join(Environment.NewLine, histories_.Select(x => $"   {x.DateTime:yyyyMMdd HH:mm:ss} [{x.Level.ToString().Substring(0, 1).ToUpper()}] {x.Caller?.PadRight(30)} - {x.Message}")) + (string.IsNullOrWhiteSpace(stack) ? "" : Environment.NewLine + "  StackTrace:" + Environment.NewLine + stack);
                }

                // Pushed after the history text is built, so an Error's history lists only earlier
                // messages, never the Error itself.
                histories_.Push(new HistoryEntry( logLevel, caller, message, DateTime.Now));

            }

            // Reached whether or not history is on, so the provider receives every message.
            LogProvider.Write(caller, message, stack, logLevel);
        }

        protected virtual void OnWrite(string caller, string message, string stack, LogLevel level, DateTime time) {
            // Keeps only the last 30 characters of caller and left-aligns them in 30 columns. A
            // 45-character caller, for example, is cut to characters 15 through 44.
            Console.WriteLine($"{time:yyyyMMdd HH:mm:ss} [{level.ToString().Substring(0, 1).ToUpper()}] {caller.Substring(Math.Max(0, caller.Length - 30)),-30} {message}");
            if (!string.IsNullOrEmpty(stack)) {
                Console.WriteLine(stack);
            }
        }

        private class HistoryEntry {
            public HistoryEntry(LogLevel level, string caller, string message, DateTime dateTime) {
                Level = level;
                Caller = caller;
                Message = message;
                DateTime = dateTime;
            }

            public LogLevel Level;
            public string Caller;
            public string Message;
            public DateTime DateTime;
        }

        private bool historyEnabled_ = false;
        /// <summary>
        /// Has no size limit: it grows with every message until the scope is disposed.
        /// </summary>
        private readonly Stack<HistoryEntry> histories_ = [];

        /// <summary>
        /// Only one scope can be open at a time. A second call throws until the first scope is
        /// disposed. The action passed to DisposeActionManager turns history off and drops all
        /// entries.
        /// </summary>
        public IDisposable HistoryManager() {
            if (historyEnabled_) {
                throw new InvalidOperationException("Multiple activation not allowed");
            }
            historyEnabled_ = true;
            return new DisposeActionManager(() => {
                historyEnabled_ = false;
                histories_.Clear();
            });
        }
    } // class
}
