/*
 * Forwards log calls to an ILogProvider and tags each with caller text built from the
 * compiler-supplied member, file and line. While a scope from HistoryManager is open, every entry
 * is also recorded. Each Error then carries in its stack text the list of entries recorded before
 * it, newest first. Disposing the scope stops the recording and empties the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Common
{
    public class LogProxy
    {
        private class HistoryEntry
        {
            public LogLevel Level;
            public string Caller;
            public string Message;
            public DateTime DateTime;

            public HistoryEntry(LogLevel level, string caller, string message, DateTime dateTime)
            {
                Level = level;
                Caller = caller;
                Message = message;
                DateTime = dateTime;
            }
        }

        private LogLevel _minLogLevel;
        private bool historyEnabled_;
        /// <summary>
        /// A Stack is enumerated newest first, so the history printed with an error begins with the
        /// most recent entry.
        /// </summary>
        private readonly Stack<HistoryEntry> histories_ = new Stack<HistoryEntry>();


        public LogProxy(ILogProvider logProvider)
        {
            LogProvider = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
        }

        public ILogProvider LogProvider { get; }
        public LogLevel MinLogLevel
        {
            get { return _minLogLevel; }
            set
            {
                _minLogLevel = value;
            }
        }

        /// <summary>
        /// The caller attributes fill the optional parameters, so callers pass only the message.
        /// </summary>
        public void Trace(string message, [CallerMemberName]string memberName = null, [CallerFilePath]string filePath = null, [CallerLineNumber]int lineNumber = 0)
        {
            Write(LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Trace);
        }

        public void Debug(string message, [CallerMemberName]string memberName = null, [CallerFilePath]string filePath = null, [CallerLineNumber]int lineNumber = 0)
        {
            Write(LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Debug);
        }

        public void Warning(string message, [CallerMemberName]string memberName = null, [CallerFilePath]string filePath = null, [CallerLineNumber]int lineNumber = 0)
        {
            Write(LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Warning);
        }

        public void Error(string message, [CallerMemberName]string memberName = null, [CallerFilePath]string filePath = null, [CallerLineNumber]int lineNumber = 0)
        {
            Write(LogProxyFacade.CreateCaller(memberName, filePath, lineNumber), message, null, LogLevel.Error);
        }

        /// <summary>
        /// The caller text becomes the exception's Source, or "&lt;null&gt;" if it has none. The
        /// stack part is the full exception text plus its Data entries.
        /// </summary>
        public void Error(Exception exc)
        {
            Write(exc.Source ?? "<null>", exc.Message, LogProxyFacade.GetStackTraceAndData(exc), LogLevel.Error);
        }


        private void Write(string caller, string message, string stack, LogLevel logLevel)
        {
            if (historyEnabled_)
            {
                if (LogLevel.Error == logLevel)
                {
                    // Each entry is formatted as a timestamp, the first letter of its level, the
                    // caller padded to 30 characters, and the message. For example, a Warning
                    // gives "[W]". A "StackTrace:" section is appended only when the incoming
                    // stack is not blank.
                    stack = "  History:" + Environment.NewLine + string.Join(Environment.NewLine, histories_.Select(x => string.Format("   {0:yyyyMMdd HH:mm:ss} [{1}] {2} - {3}", x.DateTime, x.Level.ToString().Substring(0, 1).ToUpper(), x.Caller?.PadRight(30), x.Message))) + (string.IsNullOrWhiteSpace(stack) ? "" : Environment.NewLine + "  StackTrace:" + Environment.NewLine + stack);
                }
                // The entry is pushed after the text is built, so an error never lists itself.
                // Entries of every level are recorded.
                histories_.Push(new HistoryEntry(logLevel, caller, message, DateTime.Now));
            }
            LogProvider.Write(caller, message, stack, logLevel);
        }

        protected virtual void OnWrite(string caller, string message, string stack, LogLevel level, DateTime time)
        {
            // Uses the same layout as FileLogProvider. The caller is cut to its last 30
            // characters, so a 45-character caller keeps characters 15 to 44.
            Console.WriteLine(string.Format("{0:yyyyMMdd HH:mm:ss} [{1}] {2,-30} {3}", time, level.ToString().Substring(0, 1).ToUpper(), caller.Substring(Math.Max(0, caller.Length - 30)), message));
            if (string.IsNullOrEmpty(stack) == false)
                System.Console.WriteLine(stack);
        }

        /// <summary>
        /// Only one scope can be open at a time, and a second call throws until the first is
        /// disposed.
        /// </summary>
        public IDisposable HistoryManager()
        {
            if (historyEnabled_) throw new InvalidOperationException("Multiple activation not allowed");

            historyEnabled_ = true;
            return new DisposeActionManager(() => { historyEnabled_ = false; histories_.Clear(); });
        }
    }
}
